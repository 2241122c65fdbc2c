/*
 * Serves the client's files and the auth API under api/auth, with a cookie holding the signed-in
 * email as the session. Password sign in and a spent magic-link code both set that cookie through
 * SignInAs. Reset and magic-link requests get a fresh code from Accounts and email a link to a
 * client path carrying it; unmatched paths fall back to index.html so those links open the app.
 */
using System.Security.Claims;
using Common.Shared.Auth;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Server;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
// Cookie is the default scheme, so UseAuthentication fills ctx.User from it on each request.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
builder.Services.AddSingleton<Accounts>();
builder.Services.AddSingleton<IMailSender, ConsoleMailSender>();

var app = builder.Build();
app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
app.UseAuthentication();

var auth = app.MapGroup("api/auth");

// Reads the cookie only; signed out, it gives an empty email rather than an error status.
auth.MapGet("session", (HttpContext ctx) => SessionOf(ctx.User));

// 409 Conflict when the email, in any case, is already taken.
auth.MapPost("register", (Register arg, Accounts accounts) =>
    accounts.Register(arg.Email, arg.Pwd) ? Results.Ok() : Results.Conflict());

auth.MapPost("sign_in", async (SignIn arg, Accounts accounts, HttpContext ctx) =>
    accounts.PwdMatches(arg.Email, arg.Pwd) ? await SignInAs(ctx, arg.Email, arg.RememberMe) : Results.Unauthorized());

auth.MapPost("sign_out", async (HttpContext ctx) =>
{
    await ctx.SignOutAsync();
    return Results.Ok();
});

// NewCode gives null for an unknown email, which SendLink turns into 404 before any mail. The link
// carries the escaped email, the code and remember me, so all three can be posted back to
// magic_link_sign_in.
auth.MapPost("send_magic_link_email", (SendMagicLinkEmail arg, Accounts accounts, IMailSender mail, HttpContext ctx) =>
    SendLink(mail, arg.Email, "Magic link sign in", accounts.NewCode(arg.Email, "magic_link"), code =>
        $"{SiteOf(ctx)}/cmn/auth/magic_link_sign_in/{Uri.EscapeDataString(arg.Email)}/{code}/{(arg.RememberMe ? "true" : "false")}"));

auth.MapPost("magic_link_sign_in", async (MagicLinkSignIn arg, Accounts accounts, HttpContext ctx) =>
    accounts.SpendCode(arg.Email, "magic_link", arg.Code) ? await SignInAs(ctx, arg.Email, arg.RememberMe) : Results.Unauthorized());

auth.MapPost("send_reset_pwd_email", (SendResetPwdEmail arg, Accounts accounts, IMailSender mail, HttpContext ctx) =>
    SendLink(mail, arg.Email, "Reset password", accounts.NewCode(arg.Email, "reset_pwd"), code =>
        $"{SiteOf(ctx)}/cmn/auth/reset_pwd/{Uri.EscapeDataString(arg.Email)}/{code}"));

// The code is spent before the password changes, so a wrong or reused code leaves the password as
// it was.
auth.MapPost("reset_pwd", (ResetPwd arg, Accounts accounts) =>
{
    if (!accounts.SpendCode(arg.Email, "reset_pwd", arg.Code))
        return Results.Unauthorized();
    accounts.SetPwd(arg.Email, arg.NewPwd);
    return Results.Ok();
});

// Deletes the account named by the cookie, not by the request; with no matching account it returns
// 401 and keeps the cookie.
auth.MapPost("delete", async (Accounts accounts, HttpContext ctx) =>
{
    if (!accounts.Delete(SessionOf(ctx.User).Email))
        return Results.Unauthorized();
    await ctx.SignOutAsync();
    return Results.Ok();
});

app.MapFallbackToFile("index.html");
app.Run();

static Session SessionOf(ClaimsPrincipal user) => new(user.FindFirstValue(ClaimTypes.Email) ?? "");

// the site's address from the SiteUrl setting, not from the request's Host, which the sender chooses
static string SiteOf(HttpContext ctx) => ctx.RequestServices.GetRequiredService<IConfiguration>()["SiteUrl"]!;

// a persistent cookie with remember me, else one for the browser's session
static async Task<IResult> SignInAs(HttpContext ctx, string email, bool rememberMe)
{
    // The authentication type marks the identity as authenticated, and the email claim is what
    // SessionOf reads back.
    var identity = new ClaimsIdentity([new Claim(ClaimTypes.Email, email)], CookieAuthenticationDefaults.AuthenticationScheme);
    await ctx.SignInAsync(new ClaimsPrincipal(identity), new AuthenticationProperties { IsPersistent = rememberMe });
    return Results.Ok(new Session(email));
}

// emails the link made with the code; refused for an unknown email
static async Task<IResult> SendLink(IMailSender mail, string to, string subject, string? code, Func<string, string> link)
{
    if (code == null)
        return Results.NotFound();
    await mail.Send(to, subject, $"Open this link: {link(code)}");
    return Results.Ok();
}
