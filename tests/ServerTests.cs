/*
 * Checks the server's rules through the client API and raw requests: duplicate registration, wrong
 * passwords, codes that are wrong, spent or for the other purpose, links built from SiteUrl,
 * deletion while signed out, the remember-me cookie and the fallback page. Refusals arrive as
 * HttpRequestException.
 */
using System.Net;
using System.Net.Http.Json;
using Common.Shared.Auth;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

// the server's refusals, its cookie and its serving of the app
public class ServerTests : Site
{
    /// <summary>
    /// The same scoped Api that AuthService uses, for calls AuthService lacks, such as the email
    /// and reset requests.
    /// </summary>
    IAuthApi Api => Services.GetRequiredService<IApi>().Auth;

    // the code in the last emailed link: reset_pwd/{email}/{code} or magic_link_sign_in/{email}/{code}/{remember me}
    string EmailedCode(int fromEnd) => Server.LinkTo(Email).Split('/').Reverse().ElementAt(fromEnd);

    [Fact]
    public async Task Register_and_sign_in_refuse_what_does_not_match()
    {
        await Auth.Register(Email, Pwd);

        // The upper-case email is the same account, so registering it again gets 409.
        await Assert.ThrowsAsync<HttpRequestException>(() => Auth.Register(Email.ToUpperInvariant(), "other password"));
        await Assert.ThrowsAsync<HttpRequestException>(() => Auth.SignIn(Email, "wrong password", false));
        await Assert.ThrowsAsync<HttpRequestException>(() => Auth.SignIn("nobody@example.com", Pwd, false));
        Assert.True(Auth.Session.IsAnon);
    }

    [Fact]
    public async Task Codes_are_refused_when_wrong_spent_or_for_the_other_link()
    {
        await Auth.Register(Email, Pwd);
        await Api.SendResetPwdEmail(new(Email));
        var code = EmailedCode(0);

        await Assert.ThrowsAsync<HttpRequestException>(() => Api.ResetPwd(new(Email, "wrong code", "new password")));
        // The reset code finds no match under the magic_link purpose, and stays unspent for the
        // next step.
        await Assert.ThrowsAsync<HttpRequestException>(() => Auth.MagicLinkSignIn(Email, code, false));
        await Api.ResetPwd(new(Email, code, "new password"));
        // A spent code is gone, so a second use fails.
        await Assert.ThrowsAsync<HttpRequestException>(() => Api.ResetPwd(new(Email, code, "newer password")));

        await Api.SendMagicLinkEmail(new(Email, false));
        // The magic link ends with remember me, so its code is one step from the end.
        code = EmailedCode(1);
        await Auth.MagicLinkSignIn(Email, code, false);
        await Assert.ThrowsAsync<HttpRequestException>(() => Auth.MagicLinkSignIn(Email, code, false));
        // An unknown email gets 404 and no mail.
        await Assert.ThrowsAsync<HttpRequestException>(() => Api.SendMagicLinkEmail(new("nobody@example.com", false)));
    }

    [Fact]
    public async Task Emailed_links_point_at_the_site_whatever_host_was_asked()
    {
        await Auth.Register(Email, Pwd);
        // Requests from this client name another host, yet the link must still start with SiteUrl.
        var http = Server.CreateClient(new() { BaseAddress = new Uri("http://other.example/") });

        await http.PostAsJsonAsync("api/auth/send_reset_pwd_email", new SendResetPwdEmail(Email));

        Assert.StartsWith("http://localhost/cmn/auth/reset_pwd/", Server.LinkTo(Email));
    }

    [Fact]
    public async Task Delete_is_refused_when_signed_out()
    {
        await Auth.Register(Email, Pwd);

        // Without a cookie the session email is empty, no account here has it, and the server
        // returns 401; signing in afterwards shows the account survived.
        await Assert.ThrowsAsync<HttpRequestException>(() => Auth.Delete(default));
        await Auth.SignIn(Email, Pwd, false);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Remember_me_gives_a_persistent_cookie(bool rememberMe)
    {
        await Auth.Register(Email, Pwd);
        var http = Server.CreateClient();

        var res = await http.PostAsJsonAsync("api/auth/sign_in", new SignIn(Email, Pwd, rememberMe));

        // Only a persistent cookie carries an expires attribute.
        Assert.Equal(rememberMe, res.Headers.GetValues("Set-Cookie").Single().Contains("expires="));
    }

    [Fact]
    public async Task Server_serves_the_app_for_a_page_route()
    {
        // A client page path, with the @ escaped as %40, must come back as index.html with the
        // WebAssembly script.
        var res = await Server.CreateClient().GetAsync("cmn/auth/reset_pwd/a%40example.com/0123");

        Assert.Equal(HttpStatusCode.OK, res.StatusCode);
        Assert.Contains("_framework/blazor.webassembly.js", await res.Content.ReadAsStringAsync());
    }
}
