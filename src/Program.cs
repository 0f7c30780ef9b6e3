// Stands in for the MAUI window with its BlazorWebView, which cannot run here: an ASP.NET Core host
// serving the same components (interactive server, never prerendered), opened in a browser.
using EsirDriver;
using FiskalniPrevoditelj.Components;
using FiskalniPrevoditelj.Servisi;
using Microsoft.FluentUI.AspNetCore.Components;
using Velopack;

VelopackApp.Build().Run();

var builder = WebApplication.CreateBuilder(args);
// Serves blazor.web.js and Fluent UI's files from the build output in any environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddFluentUIComponents();
builder.Services.AddSingleton<StateServis>();
builder.Services.AddSingleton(new ConfigSaveServis(Path.Combine(
    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FiskalniPrevoditelj")));
builder.Services.AddSingleton<StartupServis>();
builder.Services.AddSingleton<IPrinterService, PrinterService>();
builder.Services.AddSingleton<FiskalPrevoditeljToEsir>();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
