/*
 * Code-behind for a form that posts an email address to the auth API to request a password reset,
 * tracking whether a request is in progress and whether one succeeded.
 */
using Common.Shared;
using Microsoft.AspNetCore.Components;
using Radzen;

namespace Common.Client.Auth;

public partial class SendResetPwdEmail : ComponentBase
{
    [Inject] Shared.Auth.IApi Api { get; set; }
    [Inject] L L { get; set; }

    #region fields
    class Model
    {
        public string Email { get; set; } = "";
    }

    Model _model = new();

    bool _doing;
    bool _success;

    /// <summary>
    /// CanDo stays false after one success, because nothing here resets _success to false except
    /// the start of another Do call.
    /// </summary>
    bool CanDo => !_doing && !_success;

    async Task Do()
    {
        _doing = true;
        _success = false;

        try
        {
            await Api.Auth.SendResetPwdEmail(
                new Shared.Auth.SendResetPwdEmail(_model.Email));

            _success = true;
        }
        catch (Exception)
        {
            _success = false;
        }

        _doing = false;
    }
    #endregion
}
