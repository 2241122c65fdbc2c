/*
 * Renders a registration card whose form fields bind two-way to a private Model instance, each
 * paired with a popup validator by component name. Submitting calls Do, which sends the email and
 * password to the auth service and drives the _doing and _success flags. CanDo combines those
 * flags with the cascaded session to disable every input and the button. After a successful
 * registration the form is replaced by a success message, and a session that is already
 * authenticated is sent to the root on initialization.
 */
using System.Linq.Expressions;
using Common.Shared;
using Common.Shared.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen;
using Radzen.Blazor;

namespace Common.Client.Auth;

[Route("/cmn/auth/register")]
public class Register : ComponentBase
{
	/// <summary>
	/// Holds the form's values for the page's lifetime; ConfirmPwd is only compared by
	/// ConfirmPasswordValidator and is never passed to the auth service.
	/// </summary>
	class Model
	{
		public string Email { get; set; } = "";
		public string Pwd { get; set; } = "";
		public string ConfirmPwd { get; set; } = "";
	}

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "root jc-c ai-c");
		builder.AddAttribute(2, "b-owj55rnmy3");
		builder.OpenComponent<RadzenCard>(3);
		builder.AddComponentParameter(4, "class", "p-3 w-25");
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
		{
			card.OpenComponent<RadzenText>(6);
			card.AddComponentParameter(7, "TextStyle", TextStyle.H4);
			card.AddComponentParameter(8, "TagName", TagName.H2);
			card.AddComponentParameter(9, "class", "m-t-0");
			card.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, L.S("cmn_register"))));
			card.CloseComponent();

			// After registration succeeds, only the message is rendered; the return leaves the
			// card fragment early, so neither the form nor the sign-in link appears.
			if (_success)
			{
				card.OpenComponent<RadzenText>(12);
				card.AddComponentParameter(13, "TextStyle", TextStyle.Body1);
				card.AddComponentParameter(14, "TagName", TagName.P);
				card.AddComponentParameter(15, "class", "m-b-1 f-b rz-color-success-light");
				card.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddContent(17, L.S("cmn_register_success"))));
				card.CloseComponent();
				return;
			}

			// Radzen invokes Submit only after the form's validators pass, so Do never runs with
			// an invalid field.
			card.OpenComponent<RadzenTemplateForm<Model>>(18);
			card.AddComponentParameter(19, "Data", _model);
			card.AddComponentParameter(20, "Submit", EventCallback.Factory.Create<Model>(this, Do));
			card.AddComponentParameter(21, "class", "flx col ai-stretch g-1");
			card.AddAttribute(22, "ChildContent", (RenderFragment<EditContext>)(context => form =>
			{
				form.OpenElement(23, "div");
				form.AddAttribute(24, "class", "flx col ai-stretch");
				form.AddAttribute(25, "b-owj55rnmy3");
				form.OpenComponent<RadzenLabel>(26);
				form.AddComponentParameter(27, "class", "m-b-0q");
				// The Component string ties this label and the validator below to the input whose
				// Name is "Email"; the three strings must stay equal, and likewise "Password" and
				// "ConfirmPassword".
				form.AddComponentParameter(28, "Component", "Email");
				form.AddComponentParameter(29, "Text", L.S("cmn_email"));
				form.CloseComponent();
				form.AddMarkupContent(30, "\r\n                    ");
				form.OpenComponent<RadzenTextBox>(31);
				form.AddComponentParameter(32, "Name", "Email");
				form.AddComponentParameter(33, "Disabled", !CanDo);
				form.AddComponentParameter(34, "Value", _model.Email);
				// ValueChanged writes each edit back into _model, and ValueExpression gives the
				// edit context the field identity it needs to track and validate it.
				form.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Email = value));
				form.AddComponentParameter(36, "ValueExpression", (Expression<Func<string>>)(() => _model.Email));
				form.CloseComponent();
				form.AddMarkupContent(37, "\r\n                    ");
				form.OpenComponent<CommonCustomValidator>(38);
				form.AddComponentParameter(39, "Validator", new Func<IRadzenFormComponent, ValidationResult>(AuthValidator.EmailValidator));
				form.AddComponentParameter(40, "Component", "Email");
				form.AddComponentParameter(41, "Popup", true);
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(42, "\r\n                ");

				form.OpenElement(43, "div");
				form.AddAttribute(44, "class", "flx col ai-stretch");
				form.AddAttribute(45, "b-owj55rnmy3");
				form.OpenComponent<RadzenLabel>(46);
				form.AddComponentParameter(47, "class", "m-b-0q");
				form.AddComponentParameter(48, "Component", "Password");
				form.AddComponentParameter(49, "Text", L.S("cmn_pwd"));
				form.CloseComponent();
				form.AddMarkupContent(50, "\r\n                    ");
				form.OpenComponent<RadzenPassword>(51);
				form.AddComponentParameter(52, "Name", "Password");
				form.AddComponentParameter(53, "Disabled", !CanDo);
				form.AddComponentParameter(54, "Value", _model.Pwd);
				form.AddComponentParameter(55, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.Pwd = value));
				form.AddComponentParameter(56, "ValueExpression", (Expression<Func<string>>)(() => _model.Pwd));
				form.CloseComponent();
				form.AddMarkupContent(57, "\r\n                    ");
				form.OpenComponent<CommonCustomValidator>(58);
				form.AddComponentParameter(59, "Validator", new Func<IRadzenFormComponent, ValidationResult>(AuthValidator.PwdValidator));
				form.AddComponentParameter(60, "Component", "Password");
				form.AddComponentParameter(61, "Popup", true);
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(62, "\r\n                ");

				form.OpenElement(63, "div");
				form.AddAttribute(64, "class", "flx col ai-stretch");
				form.AddAttribute(65, "b-owj55rnmy3");
				form.OpenComponent<RadzenLabel>(66);
				form.AddComponentParameter(67, "class", "m-b-0q");
				form.AddComponentParameter(68, "Component", "ConfirmPassword");
				form.AddComponentParameter(69, "Text", L.S("cmn_confirm_pwd"));
				form.CloseComponent();
				form.AddMarkupContent(70, "\r\n                    ");
				form.OpenComponent<RadzenPassword>(71);
				form.AddComponentParameter(72, "Name", "ConfirmPassword");
				form.AddComponentParameter(73, "Disabled", !CanDo);
				form.AddComponentParameter(74, "Value", _model.ConfirmPwd);
				form.AddComponentParameter(75, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.ConfirmPwd = value));
				form.AddComponentParameter(76, "ValueExpression", (Expression<Func<string>>)(() => _model.ConfirmPwd));
				form.CloseComponent();
				form.AddMarkupContent(77, "\r\n                    ");
				form.OpenComponent<CommonCustomValidator>(78);
				// An instance method rather than a static one, because the check reads the current
				// _model.Pwd.
				form.AddComponentParameter(79, "Validator", new Func<IRadzenFormComponent, ValidationResult>(ConfirmPasswordValidator));
				form.AddComponentParameter(80, "Component", "ConfirmPassword");
				form.AddComponentParameter(81, "Popup", true);
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(82, "\r\n                ");

				form.OpenComponent<RadzenButton>(83);
				form.AddComponentParameter(84, "ButtonType", ButtonType.Submit);
				form.AddComponentParameter(85, "BusyText", L.S("cmn_registering"));
				// While Do awaits the auth call, _doing is true, so the button shows BusyText and
				// is also disabled through CanDo.
				form.AddComponentParameter(86, "IsBusy", _doing);
				form.AddComponentParameter(87, "Text", L.S("cmn_register"));
				form.AddComponentParameter(88, "Disabled", !CanDo);
				form.CloseComponent();
				form.AddMarkupContent(89, "\r\n                ");

				form.OpenComponent<RadzenLink>(90);
				form.AddComponentParameter(91, "Path", "cmn/auth/sign_in");
				form.AddComponentParameter(92, "Text", L.S("cmn_sign_in"));
				form.CloseComponent();
			}));
			card.CloseComponent();
		}));
		builder.CloseComponent();
		builder.CloseElement();
	}

	//Service
	[Inject] NavigationManager Nav { get; set; }
	[Inject] L L { get; set; }
	[Inject] IAuthService Auth { get; set; }

	/// <summary>
	/// Used only when no cascading ISession replaces it; CanDo and OnInitialized both read it.
	/// </summary>
	[CascadingParameter]
	public ISession Session { get; set; } = Common.Shared.Auth.Session.CommonDefault();

	/// <summary>
	/// With an anonymous session, no request in flight and no prior success, the result is true; a
	/// signed-in session, a pending registration or a completed one each disable all inputs and the
	/// button.
	/// </summary>
	bool CanDo => Session.IsAnon && !_doing && !_success;

	protected override void OnInitialized()
	{
		// An authenticated visitor has no use for this page, so it redirects before the user can
		// interact with the form.
		if (Session.IsAuthed)
			Nav.NavigateTo("/");
	}

	async Task Do()
	{
		// Set before the await so the render during the pending call shows the busy button and
		// disabled fields.
		_doing = true;
		try
		{
			await Auth.Register(_model.Email, _model.Pwd);
			// Reached only if Register returns without throwing; otherwise the form stays, with
			// its values, for another attempt.
			_success = true;
		}
		catch
		{
		}
		// Cleared on both paths; after success, the next render takes the early-return branch and
		// shows the message instead of the form.
		_doing = false;
	}

	ValidationResult ConfirmPasswordValidator(IRadzenFormComponent component)
	{
		// Builds a result with that key, then marks it invalid when the confirmation differs from
		// the password: Pwd "abc" with confirmation "abd" fails. A null value is treated as "", so
		// an empty confirmation matches an empty password.
		var res = ValidationResult.New("cmn_pwds_dont_match");
		res.InvalidIf((component.GetValue() as string ?? "") != _model.Pwd);
		return res;
	}

	/// <summary>
	/// A single instance is shared by the form's Data, every binding and both validators, so all of
	/// them read and write the same values.
	/// </summary>
	Model _model = new();

	bool _doing;
	bool _success;
}
