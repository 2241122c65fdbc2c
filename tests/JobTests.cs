/*
 * Runs each auth job end to end: a bUnit page fills and submits its form against the in-process
 * server, then the test checks the client's session, the server's cookie session and, for emailed
 * links, what the link's page does. Each test gets its own email from Site, so accounts don't
 * collide.
 */
using Bunit;
using Common.Client.Auth;
using IApi = Common.Shared.Auth.IApi;
using Session = Common.Shared.Auth.Session;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Tests;

// each job through its page, as a person in a browser does it
public class JobTests : Site
{
    /// <summary>
    /// Sets each input found by name in turn, then submits the first form in the markup.
    /// </summary>
    static void Submit<T>(IRenderedComponent<T> page, params (string Name, string Value)[] fields) where T : IComponent
    {
        foreach (var (name, value) in fields)
            page.Find($"input[name={name}]").Change(value);
        page.Find("form").Submit();
    }

    // asks the page for the email, then opens its link
    void OpenLinkEmailedBy<TPage>(string sent) where TPage : IComponent
    {
        // Waits for the sent message, since the mail is caught before the request returns; then
        // navigates to the last link mailed to this test's address.
        var page = Render<TPage>();
        Submit(page, ("Email", Email));
        page.WaitForAssertion(() => Assert.Contains(sent, page.Markup));
        Services.GetRequiredService<NavigationManager>().NavigateTo(Server.LinkTo(Email));
    }

    /// <summary>
    /// Reads the session from the server, so it checks the cookie rather than what AuthService
    /// holds.
    /// </summary>
    Task<Session> ServerSession() => Services.GetRequiredService<IApi>().Auth.GetSession();

    [Fact]
    public async Task Register_creates_an_account()
    {
        var page = Render<Register>();
        Submit(page, ("Email", Email), ("Password", Pwd), ("ConfirmPassword", Pwd));

        page.WaitForAssertion(() => Assert.Contains("Your account has been registered.", page.Markup));
        // Signing in throws unless the account now exists, so this call is the check.
        await Auth.SignIn(Email, Pwd, false);
    }

    [Fact]
    public async Task Sign_in_signs_in_and_goes_home()
    {
        await Auth.Register(Email, Pwd);
        var page = Render<SignIn>();
        Submit(page, ("Email", Email), ("Password", Pwd));

        page.WaitForAssertion(() => Assert.Equal(Email, Auth.Session.Email));
        Assert.Equal(Email, (await ServerSession()).Email);
        Assert.Equal("http://localhost/", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task Sign_out_ends_the_session()
    {
        await Auth.Register(Email, Pwd);
        await Auth.SignIn(Email, Pwd, false);

        var page = Render<SignOut>();

        page.WaitForAssertion(() => Assert.Contains("Success", page.Markup));
        Assert.True(Auth.Session.IsAnon);
        Assert.True((await ServerSession()).IsAnon);
    }

    [Fact]
    public async Task Reset_password_from_the_emailed_link()
    {
        await Auth.Register(Email, Pwd);
        OpenLinkEmailedBy<SendResetPwdEmail>("A reset password link has been sent");
        // Rendering App after the navigation shows the page for the link's route.
        var page = Render<Client.App>();
        Submit(page, ("Password", "new password"), ("ConfirmPassword", "new password"));

        page.WaitForAssertion(() => Assert.Contains("Your password has been reset.", page.Markup));
        await Auth.SignIn(Email, "new password", false);
    }

    [Fact]
    public async Task Magic_link_signs_in_from_the_emailed_link()
    {
        await Auth.Register(Email, Pwd);
        OpenLinkEmailedBy<SendMagicLinkEmail>("A sign in link has been sent");
        // The magic-link page signs in by itself; waiting for the session's email shows it did.
        Render<Client.App>().WaitForAssertion(() => Assert.Equal(Email, Auth.Session.Email));
        Assert.Equal(Email, (await ServerSession()).Email);
    }

    [Fact]
    public async Task Delete_deletes_the_signed_in_account()
    {
        await Auth.Register(Email, Pwd);
        await Auth.SignIn(Email, Pwd, false);

        var page = Render<DeleteAuth>();
        // Confirms deletion by clicking the one button whose text has Yes.
        page.FindAll("button").Single(button => button.TextContent.Contains("Yes")).Click();

        page.WaitForAssertion(() => Assert.Contains("Your account has been deleted.", page.Markup));
        Assert.True(Auth.Session.IsAnon);
        // Signing in afterwards is refused, so the account is gone on the server.
        await Assert.ThrowsAsync<HttpRequestException>(() => Auth.SignIn(Email, Pwd, false));
    }
}
