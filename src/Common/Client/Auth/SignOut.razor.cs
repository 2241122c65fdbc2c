/*
 * Code-behind for a sign-out page that calls the auth service's sign-out as soon as it initializes
 * and records whether the call finished without an exception.
 */
using Common.Shared;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace Common.Client.Auth;

public partial class SignOut : ComponentBase
{
    [Inject] NavigationManager Nav { get; set; }
    [Inject] L L { get; set; }
    [Inject] IAuthService Auth { get; set; }

    #region fields
    bool _doing = false;
    bool _success = false;
    #endregion

    protected override async Task OnInitializedAsync()
    {
        _doing = true;

        try
        {
            await Auth.SignOut();

            _success = true;
        }
        catch (Exception)
        {

        }

        _doing = false;
    }

    void SignIn()
    {
        // This does nothing while sign-out is pending or after it failed. It navigates to the
        // sign-in page only after a successful sign-out.
        if (_doing)
        {
            return;
        }

        if (_success)
        {
            Nav.NavigateTo("cmn/auth/sign_in");
        }
    }
}
