/*
 * Starts the Blazor web host with interactive server rendering. The backend URL comes from the
 * ConsumerBackendUrl setting, or the live URL when that is missing. After registering the
 * services, it serves static files and maps App as the root component with antiforgery on.
 */
using Robotics.ConsumerProgramming.Components;
using Robotics.ConsumerProgramming.DemoMower;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Managers.Mac;
using Robotics.ConsumerProgramming.Managers.Windows;
using Robotics.ConsumerProgramming.Models;
using TifBase.Statistics;

namespace Robotics.ConsumerProgramming;

public static class Program
{
    public static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // Serves static web assets from referenced projects and packages outside the Development
        // environment too.
        builder.WebHost.UseStaticWebAssets();
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();
        AddServices(builder.Services, builder.Configuration["ConsumerBackendUrl"] ?? ConsumerBackendApiBase.LiveUrl);

        var app = builder.Build();
        app.UseStaticFiles();
        app.UseAntiforgery();
        app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
        app.Run();
    }

    /// <summary>
    /// One browser connection is one running app, so the services are scoped to it; the settings
    /// are shared, as their constructor clears the firmware folder.
    /// </summary>
    public static void AddServices(IServiceCollection services, string consumerBackendUrl)
    {
        // The platform is picked once at startup: on macOS the settings are built here with the
        // backend URL, elsewhere the container builds SettingsWindows.
        if (OperatingSystem.IsMacOS())
        {
            services.AddSingleton<ISettings>(new SettingsMac(consumerBackendUrl));
            // The interface resolves to the concrete manager registered below, so within one scope
            // the interface and the class give the same instance.
            services.AddScoped<IApplicationUpdateManager>(sp => sp.GetRequiredService<MacUpdateManager>());
        }
        else
        {
            services.AddSingleton<ISettings, SettingsWindows>();
            services.AddScoped<IApplicationUpdateManager>(sp => sp.GetRequiredService<WindowsUpdateManger>());
        }

        // Each scope gets its own HttpClient, which all of that connection's backend services
        // share.
        services.AddScoped(_ => new HttpClient());
        services.AddScoped(sp => new CatalogService(sp.GetRequiredService<HttpClient>(), consumerBackendUrl));
        services.AddScoped(sp => new MediaService(sp.GetRequiredService<HttpClient>(),
            sp.GetRequiredService<ISettings>(), sp.GetRequiredService<CatalogService>(), consumerBackendUrl));
        services.AddScoped(sp => new BundleService(sp.GetRequiredService<HttpClient>(),
            sp.GetRequiredService<ISettings>(), consumerBackendUrl));
        // Both platform managers are registered on every platform; only the one picked above is
        // reached through IApplicationUpdateManager.
        services.AddScoped(sp => new WindowsUpdateManger(sp.GetRequiredService<HttpClient>(),
            sp.GetRequiredService<ISettings>(), sp.GetRequiredService<NavigationService>(), consumerBackendUrl));
        // The Mac manager takes its URLs from ISettings rather than from consumerBackendUrl.
        services.AddScoped(sp => new MacUpdateManager(sp.GetRequiredService<HttpClient>(),
            sp.GetRequiredService<ISettings>(), sp.GetRequiredService<NavigationService>()));
        services.AddScoped(_ => new PingService(consumerBackendUrl));
        services.AddScoped<NavigationService>();
        services.AddScoped<InternetAccessService>();
        // Scoped, so each browser connection has its own device and detection loop, and
        // BatteryWatchService in that scope gets the same instance.
        services.AddScoped<TifDeviceService>();
        services.AddScoped<DemoMowerService>();
        services.AddScoped<MowerConnectionService>();
        services.AddScoped<KeepAliveService>();
        services.AddScoped<BatteryWatchService>();
        services.AddScoped<CheckFirmwareService>();
        services.AddScoped<FirmwareUpdateService>();
        services.AddScoped<StatisticService>();
        services.AddScoped<TestSuiteService>();
    }
}
