/*
 * Drives the firmware screen end to end against a simulated P005 mower connected over the demo
 * serial link, using backends whose bundle data some tests edit first. Each test renders
 * MowerConnected and waits for the page to settle on a status message. It then checks the markup,
 * the mower model's node software, the update service's step list or the navigation target. The
 * last test calls CheckFirmwareService.RunBundle directly, once on a missing zip and once on a
 * broken one.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Robotics.ConsumerProgramming.Components.Pages;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Managers;

namespace Robotics.ConsumerProgramming.Tests;

public class FirmwareTests
{
    /// <summary>
    /// Thirty seconds, longer than the start tests allow, because a full update pushes every image
    /// through the simulated link before the page reports its outcome.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    [Fact]
    public async Task An_outdated_mower_is_updated_step_by_step_and_reports_its_new_software()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var demoMower = await TestApp.ConnectDemoMowerAsync(context, "P005");

        var page = context.Render<MowerConnected>();
        // The first i element holds the mower's software version: 73.2 before the update and 74.0
        // after, matching the _74.0 suffix of both image names.
        page.WaitForAssertion(() => Assert.Contains("Update available!", page.Markup), Wait);
        Assert.Contains("P0.05", page.Find(".model-name-title").TextContent);
        Assert.Contains("73.2", page.Find("i").TextContent);

        page.FindAll("button").Single(b => b.TextContent == "Update firmware").Click();
        page.WaitForAssertion(() => Assert.Contains("Successfully updated firmware", page.Markup), Wait);
        Assert.Equal("74.0", page.Find("i").TextContent);
        // Each node's software string equals its image file name without .bin, so the mower now
        // runs exactly the two images the bundle held.
        Assert.Equal(["40.13_Main-App-P005_74.0", "51.2_Wifi-BLE-App_74.0"], demoMower.MowerModel.Nodes.Select(n => n.Software));
        // Progress is read after the page reports success, when both steps must stand at 100: Step
        // 1 for the main app image and Step 2 for the Wifi-BLE image.
        var steps = context.Services.GetRequiredService<FirmwareUpdateService>().GetProgress()!;
        Assert.Equal(["Step 1", "Step 2"], steps.Select(s => s.Name));
        Assert.Equal(["40.13_Main-App-P005_74.0.bin", "51.2_Wifi-BLE-App_74.0.bin"], steps.Select(s => s.StepName));
        Assert.All(steps, s => Assert.Equal(100, s.Progress));

        // Dismissing the result sends the app to the disconnect instructions for this model.
        page.FindAll("button").Single(b => b.TextContent == "OK").Click();
        Assert.EndsWith("/instructions/Disconnect/8/1?modelname=P0.05", context.Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task A_mower_with_the_bundles_software_is_up_to_date()
    {
        // Renaming both images to the 73.2 names gives the bundle the same versions the mower
        // reports, so the check finds nothing newer.
        await using var backend = await TestApp.StartBackendAsync(data =>
        {
            var images = Path.Combine(data, "bundles", "29.4", "images");
            File.Move(Path.Combine(images, "40.13_Main-App-P005_74.0.bin"), Path.Combine(images, "40.12_Main-App-P005_73.2.bin"));
            File.Move(Path.Combine(images, "51.2_Wifi-BLE-App_74.0.bin"), Path.Combine(images, "51.1_Wifi-BLE-App_73.2.bin"));
        });
        await using var context = await TestApp.CreateContextWithCatalogAsync(backend.Urls.First());
        await TestApp.ConnectDemoMowerAsync(context, "P005");

        var page = context.Render<MowerConnected>();

        page.WaitForAssertion(() => Assert.Contains("Firmware is up to date!", page.Markup), Wait);
        Assert.Equal("73.2", page.Find("i").TextContent);
    }

    [Fact]
    public async Task A_mower_without_a_bundle_fails_to_download_firmware()
    {
        // Removing the whole bundles tree leaves the backend with nothing to serve for this model.
        await using var backend = await TestApp.StartBackendAsync(data => Directory.Delete(Path.Combine(data, "bundles"), true));
        await using var context = await TestApp.CreateContextWithCatalogAsync(backend.Urls.First());
        await TestApp.ConnectDemoMowerAsync(context, "P005");

        var page = context.Render<MowerConnected>();

        page.WaitForAssertion(() => Assert.Contains("Failed to download firmware", page.Markup), Wait);
        // The firmware directory must be empty afterwards, so a failed download leaves no partial
        // file behind.
        Assert.Empty(Directory.GetFiles(context.Services.GetRequiredService<ISettings>().GetFirmwareDirectoryPath()));
    }

    [Fact]
    public async Task An_image_that_the_mower_refuses_fails_the_update_and_offers_a_retry()
    {
        // Adds a third image for an app the simulated mower does not have, and the 700 zero bytes
        // only give it a size.
        await using var backend = await TestApp.StartBackendAsync(data =>
            File.WriteAllBytes(Path.Combine(data, "bundles", "29.4", "images", "99.1_Unknown-App_74.0.bin"), new byte[700]));
        await using var context = await TestApp.CreateContextWithCatalogAsync(backend.Urls.First());
        await TestApp.ConnectDemoMowerAsync(context, "P005");
        var page = context.Render<MowerConnected>();
        page.WaitForAssertion(() => Assert.Contains("Update available!", page.Markup), Wait);

        page.FindAll("button").Single(b => b.TextContent == "Update firmware").Click();

        page.WaitForAssertion(() => Assert.Contains("Failed to update firmware", page.Markup), Wait);
        Assert.Contains("Retry update", page.Markup);
        // After the failure, the test suite service must not be left running.
        Assert.False(context.Services.GetRequiredService<TestSuiteService>().IsExecuting);
    }

    [Fact]
    public async Task A_mower_that_stops_answering_after_its_update_shows_the_failure()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var link = new DeviceTests.RecordingLink();
        await TestApp.ConnectDemoMowerAsync(context, "P005", wrapLink: serialIo => link.Wrap(serialIo));
        var page = context.Render<MowerConnected>();
        page.WaitForAssertion(() => Assert.Contains("Update available!", page.Markup), Wait);
        // The handler runs on every progress update and marks the link unplugged once the mower
        // has received two SwUpdate.End requests, that is after the second image, so the failure
        // comes after flashing rather than during it.
        context.Services.GetRequiredService<FirmwareUpdateService>().UpdateProgress +=
            () => link.Unplugged = link.Requests.Count(r => r == "SwUpdate.End") == 2;

        page.FindAll("button").Single(b => b.TextContent == "Update firmware").Click();

        page.WaitForAssertion(() => Assert.Contains("Failed to update firmware", page.Markup), Wait);
    }

    [Fact]
    public async Task Firmware_check_fails_without_asking_for_an_update_when_the_bundle_is_missing_or_its_script_breaks()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        await TestApp.ConnectDemoMowerAsync(context, "P005");
        var checkFirmwareService = context.Services.GetRequiredService<CheckFirmwareService>();

        // A path with no file behind it must give a failed result, not a request to update.
        var missing = checkFirmwareService.RunBundle(Path.Combine(Path.GetTempPath(), "no-such-bundle.zip"))!;
        Assert.True(missing.Failed);
        Assert.False(missing.FirmwareNeedUpdate);

        var folder = Path.Combine(Path.GetTempPath(), $"broken-bundle-{Guid.NewGuid():N}");
        Directory.CreateDirectory(folder);
        var bundleSource = Path.Combine(AppContext.BaseDirectory, "data", "bundles", "29.4");
        File.Copy(Path.Combine(bundleSource, "bundle.json"), Path.Combine(folder, "bundle.json"));
        // The copied bundle.json keeps the bundle well formed, while the script holds a Python
        // syntax error, so only running it can fail.
        File.WriteAllText(Path.Combine(folder, "check_firmware.py"), "def check_firmware(:\n");
        var broken = checkFirmwareService.RunBundle(TestApp.ZipBundle(folder))!;
        Assert.True(broken.Failed);
        Assert.False(broken.FirmwareNeedUpdate);
    }
}
