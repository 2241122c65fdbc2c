/*
 * Code-behind for a sign-in form. On initialization it redirects sessions that are already
 * authenticated. Otherwise it passes the email, password and remember-me choice to the auth
 * service, then navigates to OnSignInGoTo.
 */
using Common.Shared;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace Common.Client.Auth;

public partial class SignIn : ComponentBase
{
    [Inject] L L { get; set; }
    [Inject] IAuthService Auth { get; set; }
    [Inject] NavigationManager Nav { get; set; }
    /// <summary>
    /// The default session is used when no cascading value is supplied. This lets OnInitialized
    /// read IsAuthed directly.
    /// </summary>
    [CascadingParameter] public Shared.Auth.ISession Session { get; set; } = Shared.Auth.Session.CommonDefault();
    [Parameter] public string OnSignInGoTo { get; set; } = "/";

    #region fields
    class Model
    {
        public string Email { get; set; } = "";
        public string Pwd { get; set; } = "";
        public bool RememberMe { get; set; }
    }

    Model _model = new();

    bool _doing = false;
    #endregion

    protected override void OnInitialized()
    {
        if (Session.IsAuthed)
        {
            Nav.NavigateTo(OnSignInGoTo, forceLoad: false);
        }
    }

    async Task Do()
    {
        _doing = true;

        try
        {
            await Auth.SignIn(_model.Email, _model.Pwd, _model.RememberMe);

            // Navigation runs only if SignIn returns without throwing. On any exception the user
            // stays on the form, and _doing is cleared below.
            Nav.NavigateTo(OnSignInGoTo, forceLoad: false);
        }
        catch (Exception)
        {

        }

        _doing = false;
    }
}
