/*
 * Renders a form that asks for an email address and a remember-me choice and requests a sign-in
 * link by email through the API. Visitors who are already signed in are redirected to the root
 * when the component initializes. A submit that passes validation runs Do, which raises _doing
 * around the call and sets _success only when the call completes without throwing. The flags
 * disable the inputs and the send button while busy or after a success, and a success message then
 * appears above the button. The sign-in and register links stay active throughout.
 */
namespace Common.Client.Auth;
using Microsoft.AspNetCore.Components;
using Common.Shared.Auth;
using Common.Shared;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;

[Route("/cmn/auth/send_magic_link_email")]
public class SendMagicLinkEmail: ComponentBase
{
    [CascadingParameter]
    public ISession  Session { get; set; } = Shared.Auth.Session.CommonDefault();
    [Inject]
    NavigationManager  Nav { get; set; } = null!;
    [Inject]
    IApi Api { get; set; } = null!;
    [Inject]
    L L { get;set; }=null!;
    /// <summary>
    /// The form's Data object, which is updated by the ValueChanged callbacks of the text box and
    /// the checkbox. Do reads both values from it.
    /// </summary>
    private Model _model = new();
    private class Model
    {
        public bool RememberMe { get; set; }
        public string Email { get; set; } = "";
    }
    bool _doing=false;
    bool _success=false;
    /// <summary>
    /// False while a request is in flight and after any success. Every input and the send button
    /// use it, so a successful send locks the form.
    /// </summary>
    bool CanDo=>!_doing&&!_success;
    protected override void OnInitialized()
    {
        if(Session.IsAuthed)Nav.NavigateTo("/");
    }
    async Task Do()
    {
        _doing=true;
        // Reset at the start so that the success message reflects only the current attempt.
        _success=false;
        try
        {
            // Sends the email exactly as typed together with the remember-me flag.
            await Api.Auth.SendMagicLinkEmail(new (_model.Email,_model.RememberMe));
            _success=true;
        }
        catch { _success=false; }
        // Cleared on both paths. The component re-renders after Do completes, which ends the busy
        // state of the button.
        _doing=false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "root jc-c ai-c");
        builder.AddAttribute(2, "b-s9suafgrwx");
        builder.OpenComponent<RadzenCard>(3);
        builder.AddComponentParameter(4, "class", "p-3 w-25");
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<RadzenText>(6);
            card.AddComponentParameter(7, "TextStyle", TextStyle.H4);
            card.AddComponentParameter(8, "TagName", TagName.H2);
            card.AddComponentParameter(9, "class", "m-t-0");
            card.AddAttribute(10, "ChildContent", (RenderFragment)(title => title.AddContent(11, L.S("cmn_send_magic_link"))));
            card.CloseComponent();
            card.AddMarkupContent(12, "\r\n        ");
            card.OpenComponent<RadzenTemplateForm<Model>>(13);
            card.AddComponentParameter(14, "Data", _model);
            // Do runs on a submit that passes the form's validators. Passing this component makes
            // it re-render after the task, so the busy and success state show up.
            card.AddComponentParameter(15, "Submit", EventCallback.Factory.Create<Model>(this, Do));
            card.AddComponentParameter(16, "class", "flx col ai-stretch g-1");
            card.AddAttribute(17, "ChildContent", (RenderFragment<EditContext>)(context => form =>
            {
                form.OpenElement(18, "div");
                form.AddAttribute(19, "class", "flx col ai-stretch");
                form.AddAttribute(20, "b-s9suafgrwx");
                form.OpenComponent<RadzenLabel>(21);
                form.AddComponentParameter(22, "class", "m-b-0q");
                form.AddComponentParameter(23, "Component", "Email");
                form.AddComponentParameter(24, "Text", L.S("cmn_email"));
                form.CloseComponent();
                form.AddMarkupContent(25, "\r\n                ");
                form.OpenComponent<RadzenTextBox>(26);
                form.AddComponentParameter(27, "Name", "Email");
                form.AddComponentParameter(28, "Disabled", !CanDo);
                form.AddComponentParameter(29, "Value", _model.Email);
                form.AddComponentParameter(30, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Email = value));
                form.AddComponentParameter(31, "ValueExpression", (Expression<Func<string>>)(() => _model.Email));
                form.CloseComponent();
                form.AddMarkupContent(32, "\r\n                ");
                form.OpenComponent<CommonCustomValidator>(33);
                // Attached by name to the Email input. The shared email rule decides validity, and
                // failures are shown as a popup.
                form.AddComponentParameter(34, "Validator", (Func<IRadzenFormComponent, ValidationResult>)AuthValidator.EmailValidator);
                form.AddComponentParameter(35, "Component", "Email");
                form.AddComponentParameter(36, "Popup", true);
                form.CloseComponent();
                form.CloseElement();
                form.AddMarkupContent(37, "\r\n            ");
                form.OpenElement(38, "div");
                form.AddAttribute(39, "class", "flx g-0h");
                form.AddAttribute(40, "b-s9suafgrwx");
                form.OpenComponent<RadzenCheckBox<bool>>(41);
                form.AddComponentParameter(42, "Name", "RememberMe");
                form.AddComponentParameter(43, "Disabled", !CanDo);
                form.AddComponentParameter(44, "Value", _model.RememberMe);
                form.AddComponentParameter(45, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => _model.RememberMe = value));
                form.AddComponentParameter(46, "ValueExpression", (Expression<Func<bool>>)(() => _model.RememberMe));
                form.CloseComponent();
                form.AddMarkupContent(47, "\r\n                ");
                form.OpenComponent<RadzenLabel>(48);
                form.AddComponentParameter(49, "class", "m-b-0q");
                form.AddComponentParameter(50, "Component", "RememberMe");
                form.AddComponentParameter(51, "Text", L.S("cmn_remember_me"));
                form.CloseComponent();
                form.CloseElement();
                // The message sits between the remember-me row and the send button. Once it is
                // shown, CanDo stays false, so the fields and the button remain disabled.
                if (_success)
                {
                    form.OpenComponent<RadzenText>(52);
                    form.AddComponentParameter(53, "TextStyle", TextStyle.Body1);
                    form.AddComponentParameter(54, "TagName", TagName.P);
                    form.AddComponentParameter(55, "class", "m-t-0 f-b rz-color-success-light");
                    form.AddAttribute(56, "ChildContent", (RenderFragment)(text => text.AddContent(57, L.S("cmn_send_magic_link_success"))));
                    form.CloseComponent();
                }
                form.OpenComponent<RadzenButton>(58);
                form.AddComponentParameter(59, "ButtonType", ButtonType.Submit);
                form.AddComponentParameter(60, "BusyText", L.S("cmn_processing"));
                // IsBusy tracks _doing, so the processing text replaces the send label only while
                // the API call is pending.
                form.AddComponentParameter(61, "IsBusy", _doing);
                form.AddComponentParameter(62, "Text", L.S("cmn_send"));
                form.AddComponentParameter(63, "Disabled", !CanDo);
                form.CloseComponent();
                form.AddMarkupContent(64, "\r\n            ");
                form.OpenElement(65, "div");
                form.AddAttribute(66, "class", "flx jc-sb");
                form.AddAttribute(67, "b-s9suafgrwx");
                form.OpenComponent<RadzenLink>(68);
                // These links use relative paths and are never disabled, so the user can go to
                // sign-in or registration even mid-request or after a success.
                form.AddComponentParameter(69, "Path", "cmn/auth/sign_in");
                form.AddComponentParameter(70, "Text", L.S("cmn_sign_in"));
                form.CloseComponent();
                form.AddMarkupContent(71, "\r\n                ");
                form.OpenComponent<RadzenLink>(72);
                form.AddComponentParameter(73, "Path", "cmn/auth/register");
                form.AddComponentParameter(74, "Text", L.S("cmn_register"));
                form.CloseComponent();
                form.CloseElement();
            }));
            card.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
