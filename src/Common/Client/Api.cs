/*
 * Implements both client API interfaces over one HttpClient, posting each argument as JSON to
 * api/auth/{path}; AuthService reaches it through IApi.Auth, which returns this same object.
 */
using System.Net.Http.Json;
using Common.Shared.Auth;

namespace Common.Client;

// calls the server's endpoints; an error status becomes an HttpRequestException
public class Api(HttpClient http) : IApi, IAuthApi
{
    public IAuthApi Auth => this;

    async Task<HttpResponseMessage> Post(string path, object? arg, CancellationToken ct = default)
    {
        // The path is relative, so the HttpClient's BaseAddress supplies the host.
        var res = await http.PostAsJsonAsync($"api/auth/{path}", arg, ct);
        // A 401, 404 or 409 from the server throws here, so callers see each refusal as an
        // exception.
        return res.EnsureSuccessStatusCode();
    }

    async Task<Session> PostForSession(string path, object arg) =>
        (await (await Post(path, arg)).Content.ReadFromJsonAsync<Session>())!;

    /// <summary>
    /// GetFromJsonAsync also throws on an error status.
    /// </summary>
    public async Task<Session> GetSession() => (await http.GetFromJsonAsync<Session>("api/auth/session"))!;

    public Task Register(Register arg) => Post("register", arg);

    public Task<Session> SignIn(SignIn arg) => PostForSession("sign_in", arg);

    public Task SignOut() => Post("sign_out", null);

    public Task SendResetPwdEmail(SendResetPwdEmail arg) => Post("send_reset_pwd_email", arg);

    public Task ResetPwd(ResetPwd arg) => Post("reset_pwd", arg);

    public Task SendMagicLinkEmail(SendMagicLinkEmail arg) => Post("send_magic_link_email", arg);

    public Task<Session> MagicLinkSignIn(MagicLinkSignIn arg) => PostForSession("magic_link_sign_in", arg);

    public Task Delete(CancellationToken ct) => Post("delete", null, ct);
}
