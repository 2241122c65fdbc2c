/*
 * The client's view of the auth endpoints, one call per endpoint, with a record for each request
 * body; the server's handlers bind the same records from JSON, so their property names are the
 * wire format.
 */
namespace Common.Shared.Auth;

public interface IApi
{
    IAuthApi Auth { get; }
}

public interface IAuthApi
{
    Task<Session> GetSession();
    Task Register(Register arg);
    Task<Session> SignIn(SignIn arg);
    Task SignOut();
    Task SendResetPwdEmail(SendResetPwdEmail arg);
    Task ResetPwd(ResetPwd arg);
    Task SendMagicLinkEmail(SendMagicLinkEmail arg);
    Task<Session> MagicLinkSignIn(MagicLinkSignIn arg);
    Task Delete(CancellationToken ct);
}

public record Register(string Email, string Pwd);

public record SignIn(string Email, string Pwd, bool RememberMe);

public record SendResetPwdEmail(string Email);

public record ResetPwd(string Email, string Code, string NewPwd);

public record SendMagicLinkEmail(string Email, bool RememberMe);

public record MagicLinkSignIn(string Email, string Code, bool RememberMe);
