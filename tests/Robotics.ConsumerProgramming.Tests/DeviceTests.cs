/*
 * Drives the device side of the app through a demo mower connected by
 * TestApp.ConnectDemoMowerAsync, optionally wrapped in RecordingLink so that a test can see every
 * request and pull the cable. The tests follow the connection status from the link up through
 * TifDeviceService, the messages on WeakReferenceMessenger.Default and navigation, and they check
 * the background battery and keep-alive services. Because the default messenger is shared by the
 * whole process, tests that register on it unregister in finally. Timed checks use the 20 second
 * wait or fixed delays.
 */
using System.Collections.Concurrent;
using Bunit;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Robotics.ConsumerProgramming.Components.Layout;
using Robotics.ConsumerProgramming.Components.Pages;
using Robotics.ConsumerProgramming.Managers;
using Robotics.ConsumerProgramming.Messages;
using TifBase.Linking;
using TifBase.TifDevice;

namespace Robotics.ConsumerProgramming.Tests;

public class DeviceTests
{
    /// <summary>
    /// Twice the ten seconds used by the other test classes, since these waits also cover
    /// connecting to the demo mower.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    [Fact]
    public async Task A_mower_that_connects_after_the_start_opens_the_connected_page()
    {
        await using var context = TestApp.CreateContext(await TestApp.DefaultBackendUrlAsync());
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();
        var home = context.Render<Home>();
        var statusBar = context.Render<StatusBarComponent>();
        home.WaitForAssertion(() => Assert.Contains("Choose your brand", home.Markup), Wait);
        // The mower is connected only once the service reports Disconnected, so this covers a
        // mower arriving after startup rather than one already present.
        await TestApp.WaitUntilAsync(() =>
            context.Services.GetRequiredService<TifDeviceService>().ConnectionStatus == TifDeviceConnectionStatus.Disconnected);

        await TestApp.ConnectDemoMowerAsync(context, "P005");

        await TestApp.WaitUntilAsync(() => navigationManager.Uri.EndsWith("/connected"));
        // "Not Connected" contains "Connected", so its absence is checked first and the plain word
        // after.
        statusBar.WaitForAssertion(() => Assert.DoesNotContain("Not Connected", statusBar.Markup), Wait);
        Assert.Contains("Connected", statusBar.Markup);
    }

    [Fact]
    public async Task Home_opens_the_connected_page_for_a_mower_connected_before_it_and_a_left_home_page_stays_quiet()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();
        var tifDeviceService = context.Services.GetRequiredService<TifDeviceService>();
        var link = new RecordingLink();
        // wrapLink puts the RecordingLink between the app and the demo mower's serial link, so the
        // cable can be pulled later.
        await TestApp.ConnectDemoMowerAsync(context, "P005", wrapLink: serialIo => link.Wrap(serialIo));

        context.Render<Home>();
        await TestApp.WaitUntilAsync(() => navigationManager.Uri.EndsWith("/connected"));

        // The router disposes Home when it opens the connected page; then the mower is plugged in again.
        await context.DisposeComponentsAsync();
        // While unplugged, every request throws IOException, which must drive the status to
        // Disconnected.
        link.Unplugged = true;
        await TestApp.WaitUntilAsync(() => tifDeviceService.ConnectionStatus == TifDeviceConnectionStatus.Disconnected);
        link.Unplugged = false;
        // Losing the mower brings the app back to the base URI; the half-second pause then gives
        // the disposed Home time to react to the reconnection, which it must not do.
        await TestApp.WaitUntilAsync(() => navigationManager.Uri == navigationManager.BaseUri);
        await Task.Delay(500);
        Assert.Equal(navigationManager.BaseUri, navigationManager.Uri);

        // A freshly rendered Home still finds the connected mower and opens the connected page.
        context.Render<Home>();
        await TestApp.WaitUntilAsync(() => navigationManager.Uri.EndsWith("/connected"));
    }

    [Fact]
    public async Task A_mower_missing_from_the_catalog_is_not_supported()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        // "P16" connects like any demo mower but has no catalog entry, so the connected page must
        // report it as not supported.
        await TestApp.ConnectDemoMowerAsync(context, "P16");

        var page = context.Render<MowerConnected>();

        page.WaitForAssertion(() => Assert.Contains("Device not supported", page.Markup), Wait);
    }

    [Fact]
    public async Task Pin_page_shows_the_mowers_serial_number_and_security_code_and_copies_them()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var demoMower = await TestApp.ConnectDemoMowerAsync(context, "P005");
        var mowerInfo = await context.Services.GetRequiredService<TifDeviceService>().GetMowerInfoAsync();

        var page = context.Render<RetrievePinCodePage>(p => p.Add(c => c.SerialNumber, mowerInfo.SerialNumber));

        // The PIN field shows the demo mower's security code, and the serial field shows the
        // serial number read from the mower.
        page.WaitForAssertion(() => Assert.Equal(demoMower.MowerModel.System.SecurityCode, page.Find("#pin-code-field").TextContent), Wait);
        Assert.Equal("777702904", page.Find("#serial-number-field").TextContent);
        // The first button copies the serial number and the second the security code; each click
        // also calls the JavaScript function onCopyToClipboardButtonPressed, hence the two
        // invocations expected at the end.
        var copyButtons = page.FindAll("button");
        copyButtons[1].Click();
        Assert.Equal(demoMower.MowerModel.System.SecurityCode, await Clipboard.GetTextAsync());
        copyButtons[0].Click();
        Assert.Equal("777702904", await Clipboard.GetTextAsync());
        Assert.Equal(2, context.JSInterop.VerifyInvoke("onCopyToClipboardButtonPressed", 2).Count);
    }

    [Fact]
    public async Task Low_battery_opens_the_low_battery_page_whose_ok_opens_the_disconnect_instructions()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var navigationManager = context.Services.GetRequiredService<NavigationManager>();
        // A battery level of 45 makes the connected page navigate to
        // /lowbattery/{type}.{variant}/battery={level}, here 29.4 for the P0.05.
        await TestApp.ConnectDemoMowerAsync(context, "P005", demoMower => demoMower.MowerModel.Battery.BatteryLevel = 45);

        var connectedPage = context.Render<MowerConnected>();
        await TestApp.WaitUntilAsync(() => navigationManager.Uri.EndsWith("/lowbattery/29.4/battery=45"));

        var lowBatteryPage = context.Render<LowBatteryPage>(p => p
            .Add(c => c.DeviceType, 29).Add(c => c.DeviceVariant, 4).Add(c => c.BatteryLevel, 45));
        // Type 29 with variant 4 resolves to media index 8, and the OK button opens that model's
        // disconnect instructions at step 1 with its name in the modelname query.
        lowBatteryPage.WaitForAssertion(() => Assert.EndsWith("/media/8/product.png", lowBatteryPage.Find("img").GetAttribute("src")), Wait);
        Assert.Contains("Current battery level at 45%", lowBatteryPage.Markup);
        lowBatteryPage.Find("button").Click();
        Assert.EndsWith("/instructions/Disconnect/8/1?modelname=P0.05", navigationManager.Uri);
    }

    /// <summary>
    /// 50 is the boundary: at 50 no LowBatteryMessage may arrive within 2.5 seconds, while at 49
    /// exactly one arrives, carrying 49.
    /// </summary>
    [Theory]
    [InlineData(50, false)]
    [InlineData(49, true)]
    public async Task Battery_watch_warns_only_below_fifty_percent(byte batteryLevel, bool warns)
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        await TestApp.ConnectDemoMowerAsync(context, "P005", demoMower => demoMower.MowerModel.Battery.BatteryLevel = batteryLevel);
        var warnings = new ConcurrentQueue<byte>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<object, LowBatteryMessage>(recipient, (_, m) => warnings.Enqueue(m.BatteryLevel));
        try
        {
            context.Services.GetRequiredService<BatteryWatchService>().Start();
            await Task.Delay(2500);
            Assert.Equal(warns ? [batteryLevel] : [], warnings);
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
    }

    [Fact]
    public async Task Keep_alive_reaches_the_mower_except_during_a_firmware_update()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var link = new RecordingLink();
        await TestApp.ConnectDemoMowerAsync(context, "P005", wrapLink: serialIo => link.Wrap(serialIo));
        var keepAliveService = context.Services.GetRequiredService<KeepAliveService>();

        // Sending FirmwareUpdateStartedMessage before Start must keep KeepAlive off the link for
        // 1.5 seconds; after FirmwareUpdateEndedMessage and a second Start, a KeepAlive request
        // must cross it.
        WeakReferenceMessenger.Default.Send(new FirmwareUpdateStartedMessage());
        keepAliveService.Start();
        await Task.Delay(1500);
        Assert.DoesNotContain("KeepAlive", link.Requests);

        WeakReferenceMessenger.Default.Send(new FirmwareUpdateEndedMessage());
        keepAliveService.Start();
        await TestApp.WaitUntilAsync(() => link.Requests.Contains("KeepAlive"));
    }

    [Fact]
    public async Task Device_status_follows_the_mower_answering_but_not_while_it_reboots_for_an_update()
    {
        await using var context = await TestApp.CreateContextWithCatalogAsync();
        var statuses = new ConcurrentQueue<TifDeviceConnectionStatus>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<object, TifDeviceConnectionStatusMessage>(recipient, (_, m) => statuses.Enqueue(m.Status));
        try
        {
            var link = new RecordingLink();
            await TestApp.ConnectDemoMowerAsync(context, "P005", wrapLink: serialIo => link.Wrap(serialIo));
            var tifDeviceService = context.Services.GetRequiredService<TifDeviceService>();
            // Connecting publishes Opened and then Connected, in that order, by the time
            // ConnectDemoMowerAsync returns.
            Assert.Equal([TifDeviceConnectionStatus.Opened, TifDeviceConnectionStatus.Connected], statuses);

            // Between FirmwareUpdateWillBegin and FirmwareUpdateDidEnd an unplugged link must
            // leave the status at Connected, since the mower may be rebooting; only after the
            // update ends does it fall to Disconnected, which is also the last status published.
            tifDeviceService.FirmwareUpdateWillBegin();
            link.Unplugged = true;
            await Task.Delay(2500);
            Assert.Equal(TifDeviceConnectionStatus.Connected, tifDeviceService.ConnectionStatus);

            tifDeviceService.FirmwareUpdateDidEnd();
            await TestApp.WaitUntilAsync(() => tifDeviceService.ConnectionStatus == TifDeviceConnectionStatus.Disconnected);
            Assert.Equal(TifDeviceConnectionStatus.Disconnected, statuses.Last());
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
    }

    /// <summary>A cable that records what crosses it and can be pulled out.</summary>
    internal class RecordingLink : ILink
    {
        private ILink _cable = null!;

        public ConcurrentQueue<string> Requests { get; } = new();

        public bool Unplugged { get; set; }

        /// <summary>
        /// Returns itself, so it can be handed back from wrapLink in place of the cable it wraps.
        /// </summary>
        public ILink Wrap(ILink cable)
        {
            _cable = cable;
            return this;
        }

        public string Transceive(string request)
        {
            // An unplugged link throws IOException before recording anything, which is how ILink
            // signals a device that does not answer, so Requests holds only the requests that
            // reached the mower.
            if (Unplugged)
            {
                throw new IOException("The cable is out");
            }

            // Requests is a ConcurrentQueue, so the test thread can read it while the app's
            // services add to it.
            Requests.Enqueue(request);
            return _cable.Transceive(request);
        }
    }
}
