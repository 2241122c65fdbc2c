/*
 * Renders a password reset page that a visitor reaches from a link carrying an email and a code in
 * its URL. Visitors who are already signed in are sent to the root when the component initializes.
 * The form collects a new password and its confirmation, and each field is checked by its own
 * validator. A submit that passes validation sends the email, the code and the new password
 * through the API. The _doing and _success flags drive the view: while a request runs, the inputs
 * are disabled and the button shows busy text, and after success the form is replaced by a message
 * and a sign-in button.
 */
namespace Common.Client.Auth;
using Microsoft.AspNetCore.Components;
using Common.Shared.Auth;
using Radzen;
using Common.Shared;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Radzen.Blazor;

/// <summary>
/// The two route segments bind to the Email and Code parameters, and both are passed unchanged into
/// the reset request.
/// </summary>
[Route("/cmn/auth/reset_pwd/{Email}/{Code}")]
public class ResetPwd:ComponentBase
{
    
    [CascadingParameter]
    public ISession  Session { get; set; } = Shared.Auth.Session.CommonDefault();
    [Inject]
    IApi Api { get;set; }=null!;
    [Parameter]
    public string  Email { get; set; } = "";
    [Parameter]
    public string  Code { get; set; } = "";
    [Inject]
    L L { get;set; }=null!;
    [Inject]
    NavigationManager  Nav { get;set; }=null!;
    /// <summary>
    /// Holds the form values. The same instance is the form's Data and is written by the inputs'
    /// ValueChanged callbacks, so Do sends whatever was typed last.
    /// </summary>
    private Model _model = new();
    private class Model
    {
        public string NewPwd { get; set; } = "";
        public string ConfirmNewPwd { get; set; } = "";
    }
    bool _doing=false;
    bool _success=false;
    /// <summary>
    /// True only when no request is running and none has succeeded. It gates both inputs and the
    /// submit button, so after a success nothing can be submitted again.
    /// </summary>
    bool CanDo=>!_doing&&!_success;
    protected override void OnInitialized()
    {
        if(Session.IsAuthed)Nav.NavigateTo("/");
    }
    async Task Do()
    {
        // Set before the await, so the render that happens while the request is pending shows the
        // busy button and the disabled fields.
        _doing=true;
        try
        {
            await Api.Auth.ResetPwd(new (Email,Code,_model.NewPwd));
            _success=true;
        }
        catch { }
        // Reached on both paths. Because the submit callback was created with this component as
        // receiver, the component re-renders when the task completes and shows either the success
        // panel or the re-enabled form.
        _doing=false;
    }
    void SignIn()=>Nav.NavigateTo("cmn/auth/sign_in");
    
    /// <summary>
    /// Compares the confirmation field with the current _model.NewPwd and treats a null value as
    /// empty. For example, a new password of abc with a confirmation of abd gives a result flagged
    /// invalid with the cmn_pwds_dont_match key.
    /// </summary>
    ValidationResult ConfirmPasswordValidator(IRadzenFormComponent component)
    {
        var result=ValidationResult.New("cmn_pwds_dont_match");
        result.InvalidIf(((component.GetValue()as string)??"")!=_model.NewPwd);
        return result;
    }

    /// <summary>
    /// Each sequence number is fixed to its position in this method so the renderer can diff output
    /// between renders; an edit must keep them unique and in source order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "root jc-c ai-c");
        builder.AddAttribute(2, "b-98azp5h9k4");
        builder.OpenComponent<RadzenCard>(3);
        builder.AddComponentParameter(4, "class", "p-3 w-25");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(6);
            card.AddComponentParameter(7, "TextStyle", TextStyle.H4);
            card.AddComponentParameter(8, "TagName", TagName.H2);
            card.AddComponentParameter(9, "class", "m-t-0");
            card.AddAttribute(10, "ChildContent", (RenderFragment)(title => title.AddContent(11, L.S("cmn_reset_pwd"))));
            card.CloseComponent();
            // After a success the title still renders, but the return skips the form entirely and
            // leaves only the message and a button that navigates to sign-in.
            if (_success)
            {
                card.OpenElement(12, "div");
                card.AddAttribute(13, "class", "flx col ai-stretch");
                card.AddAttribute(14, "b-98azp5h9k4");
                card.OpenComponent<RadzenText>(15);
                card.AddComponentParameter(16, "TextStyle", TextStyle.Body1);
                card.AddComponentParameter(17, "TagName", TagName.P);
                card.AddComponentParameter(18, "class", "m-b-1 f-b rz-color-success-light");
                card.AddAttribute(19, "ChildContent", (RenderFragment)(text => text.AddContent(20, L.S("cmn_reset_pwd_success"))));
                card.CloseComponent();
                card.AddMarkupContent(21, "\r\n                    ");
                card.OpenComponent<RadzenButton>(22);
                card.AddComponentParameter(23, "ButtonType", ButtonType.Button);
                card.AddComponentParameter(24, "Text", L.S("cmn_sign_in"));
                card.AddComponentParameter(25, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
                card.CloseComponent();
                card.CloseElement();
                return;
            }
            card.OpenComponent<RadzenTemplateForm<Model>>(26);
            card.AddComponentParameter(27, "Data", _model);
            // The form invokes Do on a submit that passes validation, and it receives the shared
            // _model instance.
            card.AddComponentParameter(28, "Submit", EventCallback.Factory.Create<Model>(this, Do));
            card.AddComponentParameter(29, "class", "flx col ai-stretch g-1");
            card.AddAttribute(30, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(31, "div");
                form.AddAttribute(32, "class", "flx col ai-stretch");
                form.AddAttribute(33, "b-98azp5h9k4");
                form.OpenComponent<RadzenLabel>(34);
                form.AddComponentParameter(35, "class", "m-b-0q");
                form.AddComponentParameter(36, "Component", "Password");
                form.AddComponentParameter(37, "Text", L.S("cmn_pwd"));
                form.CloseComponent();
                form.AddMarkupContent(38, "\r\n                        ");
                form.OpenComponent<RadzenPassword>(39);
                form.AddComponentParameter(40, "Name", "Password");
                form.AddComponentParameter(41, "Disabled", !CanDo);
                form.AddComponentParameter(42, "Value", _model.NewPwd);
                form.AddComponentParameter(43, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.NewPwd = value));
                form.AddComponentParameter(44, "ValueExpression", (Expression<Func<string>>)(() => _model.NewPwd));
                form.CloseComponent();
                form.AddMarkupContent(45, "\r\n                        ");
                form.OpenComponent<CommonCustomValidator>(46);
                // The Component value ties this validator to the input named Password, and the
                // shared password rule decides which values are accepted.
                form.AddComponentParameter(47, "Validator", (Func<IRadzenFormComponent, ValidationResult>)AuthValidator.PwdValidator);
                form.AddComponentParameter(48, "Component", "Password");
                form.AddComponentParameter(49, "Popup", true);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(50, "\r\n                    ");
                form.OpenElement(51, "div");
                form.AddAttribute(52, "class", "flx col ai-stretch");
                form.AddAttribute(53, "b-98azp5h9k4");
                form.OpenComponent<RadzenLabel>(54);
                form.AddComponentParameter(55, "class", "m-b-0q");
                form.AddComponentParameter(56, "Component", "ConfirmPassword");
                form.AddComponentParameter(57, "Text", L.S("cmn_confirm_pwd"));
                form.CloseComponent();
                form.AddMarkupContent(58, "\r\n                        ");
                form.OpenComponent<RadzenPassword>(59);
                form.AddComponentParameter(60, "Name", "ConfirmPassword");
                form.AddComponentParameter(61, "Disabled", !CanDo);
                form.AddComponentParameter(62, "Value", _model.ConfirmNewPwd);
                form.AddComponentParameter(63, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.ConfirmNewPwd = value));
                form.AddComponentParameter(64, "ValueExpression", (Expression<Func<string>>)(() => _model.ConfirmNewPwd));
                form.CloseComponent();
                form.AddMarkupContent(65, "\r\n                        ");
                form.OpenComponent<CommonCustomValidator>(66);
                // Bound to the instance method so that each check reads the live value of
                // _model.NewPwd rather than a copy taken at render time.
                form.AddComponentParameter(67, "Validator", new Func<IRadzenFormComponent, ValidationResult>(ConfirmPasswordValidator));
                form.AddComponentParameter(68, "Component", "ConfirmPassword");
                form.AddComponentParameter(69, "Popup", true);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(70, "\r\n                    ");
                form.OpenComponent<RadzenButton>(71);
                form.AddComponentParameter(72, "ButtonType", ButtonType.Submit);
                form.AddComponentParameter(73, "BusyText", L.S("cmn_resetting"));
                // IsBusy follows _doing, so the button shows the resetting text for as long as the
                // request is being awaited.
                form.AddComponentParameter(74, "IsBusy", _doing);
                form.AddComponentParameter(75, "Text", L.S("cmn_reset_pwd"));
                form.AddComponentParameter(76, "Disabled", !CanDo);
                form.CloseComponent();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
