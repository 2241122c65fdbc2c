/*
 * Confirms account deletion: unauthenticated sessions are sent home, Yes calls the auth service's
 * Delete, and No navigates home.
 */
using Common.Shared.Auth;
using Microsoft.AspNetCore.Components;

namespace Common.Client.Auth;

public partial class DeleteAuth : ComponentBase
{
    [Inject] L L { get; set; } = default!;
    [Inject] IAuthService Auth { get; set; } = default!;
    [Inject] NavigationManager Nav { get; set; } = default!;
    [CascadingParameter] public ISession Session { get; set; } = Common.Shared.Auth.Session.CommonDefault();
    private bool _doing, _success;

    protected override void OnInitialized()
    {
        if (!Session.IsAuthed) Nav.NavigateTo("/");
    }

    private async Task Yes()
    {
        // _doing marks the request as in progress; if Delete throws, _success is never set and
        // stays false, and _doing is cleared in either case.
        _doing = true;
        try
        {
            await Auth.Delete(CancellationToken.None);
            _success = true;
        }
        catch { }
        _doing = false;
    }

    private void No() => Nav.NavigateTo("/");
}
