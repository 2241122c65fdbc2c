/*
 * Renders a card that signs the user in from values carried in the link's route. On initialization
 * it passes Email, Code and RememberMe to the auth service, and two flags select which message the
 * card shows: signing in, success or error. A completed sign-in also navigates to the site root.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Radzen.Blazor;

namespace Common.Client.Auth;

/// <summary>
/// The :bool constraint means this page matches only when the last segment parses as a boolean,
/// such as .../true; any other value does not route here.
/// </summary>
[Route("/cmn/auth/magic_link_sign_in/{Email}/{Code}/{RememberMe:bool}")]
public class MagicLinkSignIn : ComponentBase
{
	/// <summary>
	/// True only while the sign-in call is pending; rendering checks it before _success, so the
	/// in-progress text takes precedence.
	/// </summary>
	bool _doing;
	/// <summary>
	/// Set only after the sign-in call returns without throwing; when both flags are false the card
	/// shows the error text, which is also the state left by a failed call.
	/// </summary>
	bool _success;

	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "root jc-c ai-c");
		builder.AddAttribute(2, "b-pjw06i94nj");
		builder.OpenComponent<RadzenCard>(3);
		builder.AddComponentParameter(4, "class", "flx col jc-c ai-c p-3 w-25");
		builder.AddAttribute(5, "ChildContent", (RenderFragment)(card =>
		{
			card.OpenComponent<RadzenText>(6);
			card.AddComponentParameter(7, "TextStyle", TextStyle.H4);
			card.AddComponentParameter(8, "TagName", TagName.H2);
			card.AddComponentParameter(9, "class", "m-t-0");
			card.AddAttribute(10, "ChildContent", (RenderFragment)(text => text.AddContent(11, L.S("cmn_magic_link_sign_in"))));
			card.CloseComponent();

			if (_doing)
			{
				card.OpenComponent<RadzenText>(12);
				card.AddComponentParameter(13, "TextStyle", TextStyle.Body1);
				card.AddComponentParameter(14, "TagName", TagName.P);
				card.AddComponentParameter(15, "class", "m-b-1");
				card.AddAttribute(16, "ChildContent", (RenderFragment)(text => text.AddContent(17, L.S("cmn_signing_in"))));
				card.CloseComponent();
			}
			else if (_success)
			{
				card.OpenComponent<RadzenText>(18);
				card.AddComponentParameter(19, "TextStyle", TextStyle.Body1);
				card.AddComponentParameter(20, "TagName", TagName.P);
				card.AddComponentParameter(21, "class", "m-b-1 rz-color-success");
				card.AddAttribute(22, "ChildContent", (RenderFragment)(text => text.AddContent(23, L.S("cmn_success"))));
				card.CloseComponent();
			}
			else
			{
				card.OpenComponent<RadzenText>(24);
				card.AddComponentParameter(25, "TextStyle", TextStyle.Body1);
				card.AddComponentParameter(26, "TagName", TagName.P);
				card.AddComponentParameter(27, "class", "m-b-1 rz-color-danger");
				card.AddAttribute(28, "ChildContent", (RenderFragment)(text => text.AddContent(29, L.S("cmn_error"))));
				card.CloseComponent();
			}
		}));
		builder.CloseComponent();
		builder.CloseElement();
	}

	[Parameter]
	public bool RememberMe { get; set; }

	protected override async Task OnInitializedAsync()
	{
		// Set before the await so that the render Blazor performs when OnInitializedAsync first
		// yields shows the signing-in text.
		_doing = true;
		try
		{
			await Auth.MagicLinkSignIn(Email, Code, RememberMe);
			_success = true;
			Nav.NavigateTo("/");
		}
		catch
		{
		}
		// Cleared after either outcome so the final render falls through to the success or error
		// branch.
		_doing = false;
	}

	//Service
	[Inject] NavigationManager Nav { get; set; }
	[Inject] private IAuthService Auth { get; set; }

	[Inject] L L { get; set; }

	[Parameter]
	public string Email { get; set; } = "";

	[Parameter]
	public string Code { get; set; } = "";
}
