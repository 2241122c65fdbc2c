/*
 * Starts the WebAssembly client: mounts App, gives the shared client services an HttpClient on the
 * host's address, and loads the session before running.
 */
using Client;
using Common.Client;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.Services.AddCommonClient(new HttpClient { BaseAddress = new Uri(builder.HostEnvironment.BaseAddress) });

var host = builder.Build();
await host.Services.GetRequiredService<IAuthService>().LoadSession();
await host.RunAsync();
