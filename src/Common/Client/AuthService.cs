/*
 * Keeps the client's current session and announces each change. Session load, sign in and
 * magic-link sign in take the Session the server returns; sign out and delete reset to the empty
 * default, each only after its server call succeeds. ClientServices turns SessionChanged into a
 * cascading value, so pages get each new session.
 */
using Common.Shared.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace Common.Client;

public interface IAuthService
{
    ISession Session { get; }
    event Action<ISession>? SessionChanged;
    Task LoadSession();
    Task SignIn(string email, string pwd, bool rememberMe);
    Task SignOut();
    Task Register(string email, string pwd);
    Task MagicLinkSignIn(string email, string code, bool rememberMe);
    Task Delete(CancellationToken ct);
}

public class AuthService(IApi api) : IAuthService
{
    public ISession Session { get; private set; } = Shared.Auth.Session.CommonDefault();
    public event Action<ISession>? SessionChanged;

    /// <summary>
    /// Every change goes through here, so the event and the cascading value never lag behind
    /// Session.
    /// </summary>
    void Set(ISession session)
    {
        Session = session;
        SessionChanged?.Invoke(session);
    }

    public async Task LoadSession() => Set(await api.Auth.GetSession());

    public async Task SignIn(string email, string pwd, bool rememberMe) =>
        Set(await api.Auth.SignIn(new(email, pwd, rememberMe)));

    public async Task SignOut()
    {
        // If the server call throws, Set is not reached and the local session stays as it was.
        await api.Auth.SignOut();
        Set(Shared.Auth.Session.CommonDefault());
    }

    /// <summary>
    /// Registering doesn't sign in; the session is left unchanged.
    /// </summary>
    public Task Register(string email, string pwd) => api.Auth.Register(new(email, pwd));

    public async Task MagicLinkSignIn(string email, string code, bool rememberMe) =>
        Set(await api.Auth.MagicLinkSignIn(new(email, code, rememberMe)));

    public async Task Delete(CancellationToken ct)
    {
        await api.Auth.Delete(ct);
        Set(Shared.Auth.Session.CommonDefault());
    }
}

public static class ClientServices
{
    // joins the pages' services and cascades the current ISession to every page
    public static IServiceCollection AddCommonClient(this IServiceCollection services, HttpClient http) => services
        .AddSingleton<L>()
        .AddScoped<IApi>(_ => new Api(http))
        .AddScoped<IAuthService, AuthService>()
        .AddCascadingValue(sp =>
        {
            var auth = sp.GetRequiredService<IAuthService>();
            // isFixed false lets the source push later values; it starts from the session held
            // when it is resolved.
            var source = new CascadingValueSource<ISession>(auth.Session, isFixed: false);
            auth.SessionChanged += session => source.NotifyChangedAsync(session);
            return source;
        });
}
