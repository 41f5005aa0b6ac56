/*
 * Checks the application update check against a backend started for the test: a newer Windows
 * version sends the home page to the update page before the catalog loads, an equal version or an
 * unreachable backend gives no update, and on macOS the installer is saved in the Downloads folder
 * under HOME. Each test builds its own context and disposes it with await using.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Robotics.ConsumerProgramming.Components.Pages;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Managers.Mac;
using Robotics.ConsumerProgramming.Models;

namespace Robotics.ConsumerProgramming.Tests;

public class ApplicationUpdateTests
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task A_newer_application_version_opens_the_windows_update_page_instead_of_the_brand_choice()
    {
        // The app reports version 1.0.0 (see the theory below), so the 1.1.0 written into the
        // backend's Windows version file is newer.
        await using var backend = await TestApp.StartBackendAsync(data =>
            File.WriteAllText(Path.Combine(data, "appupdate", "windows", "version.txt"), "1.1.0"));
        await using var context = TestApp.CreateContext(backend.Urls.First());

        var home = context.Render<Home>();

        await TestApp.WaitUntilAsync(() =>
            context.Services.GetRequiredService<NavigationManager>().Uri.EndsWith("/windows-update-available"));
        // The catalog is still unloaded, so the update page opened before the brand choice could
        // load it.
        Assert.False(context.Services.GetRequiredService<CatalogService>().IsCatalogLoaded);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task The_same_version_or_an_unreachable_backend_is_no_update(bool unreachable)
    {
        // Neither an equal version nor an address with no backend behind it may throw; both must
        // answer false, and the local version stays 1.0.0.
        await using var context = TestApp.CreateContext(unreachable ? TestApp.UnreachableBackendUrl : await TestApp.DefaultBackendUrlAsync());

        Assert.False(await context.Services.GetRequiredService<IApplicationUpdateManager>().CheckForUpdate());
        Assert.Equal("1.0.0", context.Services.GetRequiredService<IApplicationUpdateManager>().GetApplicationVersion());
    }

    [Fact]
    public async Task Mac_update_is_reported_and_its_installer_downloaded_into_the_downloads_folder()
    {
        await using var backend = await TestApp.StartBackendAsync(data =>
            File.WriteAllText(Path.Combine(data, "appupdate", "mac", "version.txt"), "1.0.1"));
        await using var context = TestApp.CreateContext(backend.Urls.First());
        var home = Environment.GetEnvironmentVariable("HOME");
        var testHome = Path.Combine(Path.GetTempPath(), $"home-{Guid.NewGuid():N}");
        Directory.CreateDirectory(Path.Combine(testHome, "Downloads"));
        // HOME is process-wide, so it is swapped for a fresh temp folder and put back in finally;
        // the installer must land in that folder's Downloads.
        Environment.SetEnvironmentVariable("HOME", testHome);
        try
        {
            var updateManager = new MacUpdateManager(new HttpClient(), new SettingsMac(backend.Urls.First()),
                context.Services.GetRequiredService<NavigationService>());

            Assert.True(await updateManager.CheckForUpdate());
            Assert.EndsWith("/mac-update-available", context.Services.GetRequiredService<NavigationManager>().Uri);
            Assert.True(await updateManager.DownloadUpdateFileAsync());
            // The saved file must match, byte for byte, what the backend serves at
            // /appupdate/mac/installer, fetched here a second time for the comparison.
            Assert.Equal(
                await new HttpClient().GetByteArrayAsync($"{backend.Urls.First()}/appupdate/mac/installer"),
                await File.ReadAllBytesAsync(Path.Combine(testHome, "Downloads", "Robotics Mower Upgrade.pkg")));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }
}
