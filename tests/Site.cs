using System.Collections.Concurrent;
using Bunit;
using Common.Client;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Server;

namespace Tests;

// the server in-process, its emails caught by address
public class TestServer : WebApplicationFactory<Accounts>, IMailSender
{
    /// <summary>
    /// Keyed by address, so a later email replaces an earlier one to the same address.
    /// </summary>
    public readonly ConcurrentDictionary<string, string> Mails = new();

    public Task Send(string to, string subject, string body)
    {
        Mails[to] = body;
        return Task.CompletedTask;
    }

    // the link in the last email to the address
    public string LinkTo(string email) => Mails[email].Split(' ').Last();

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("SiteUrl", "http://localhost").ConfigureServices(services => services.AddSingleton<IMailSender>(this));
}

// a browser on the site: the pages with the client services joined as the app joins them
public abstract class Site : BunitContext
{
    protected static readonly TestServer Server = new();
    // started once here, as the test classes run side by side
    static Site() => Server.StartServer();
    static int _accounts;

    /// <summary>
    /// Each test gets a new instance and so a new address, so tests sharing one server don't clash.
    /// </summary>
    protected readonly string Email = $"user{Interlocked.Increment(ref _accounts)}@example.com";
    protected const string Pwd = "password1";

    protected Site()
    {
        // Loose mode gives default results for JS calls not set up, instead of throwing.
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Client calls go to the in-process server.
        Services.AddCommonClient(Server.CreateClient());
    }

    protected IAuthService Auth => Services.GetRequiredService<IAuthService>();
}
