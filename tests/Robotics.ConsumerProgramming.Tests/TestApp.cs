/*
 * Test helpers that start the real backend program on loopback over a temporary copy of the test
 * data. They build a bUnit context with the app's own service registration pointed at that
 * backend, and attach a demo mower simulator through the app's device service. StartBackendAsync
 * serves tests that edit data, while the other tests share one lazily started default backend.
 * Connecting a mower needs a context first, and the firmware tests load the catalog through
 * CreateContextWithCatalogAsync.
 */
using System.IO.Compression;
using Bunit;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Robotics.ConsumerBackend;
using Robotics.ConsumerProgramming;
using Robotics.ConsumerProgramming.DemoMower;
using Robotics.ConsumerProgramming.Managers;
using TifBase.Linking;
using TifBase.TifDevice;
using DemoMowerSimulator = Robotics.DemoMower.DemoMower;

// The messenger that the app's services share is process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Robotics.ConsumerProgramming.Tests;

/// <summary>
/// Starts the backend stand-in on loopback and builds the app's services the way Program does.
/// </summary>
internal static class TestApp
{
    /// <summary>
    /// The .invalid top-level domain is reserved and never resolves, so requests to it fail at name
    /// lookup.
    /// </summary>
    public const string UnreachableBackendUrl = "http://backend.invalid";
    /// <summary>
    /// Started on first use and kept for the test run, shared by every test that does not need
    /// edited data.
    /// </summary>
    private static readonly Lazy<Task<WebApplication>> DefaultBackend = new(() => StartBackendAsync());

    public static async Task<string> DefaultBackendUrlAsync() => (await DefaultBackend.Value).Urls.First();

    /// <summary>Starts a backend on a copy of the stand-in's data, edited first by editData.</summary>
    public static async Task<WebApplication> StartBackendAsync(Action<string>? editData = null)
    {
        // A fresh folder per backend, so one test's edits never reach another's data.
        var data = Path.Combine(Path.GetTempPath(), $"backend-data-{Guid.NewGuid():N}");
        CopyDirectory(Path.Combine(AppContext.BaseDirectory, "data"), data);
        editData?.Invoke(data);
        // Port 0 lets the system choose a free port, and the bound address is only known after
        // StartAsync, read from Urls.
        var backend = BackendProgram.Build(["--urls", "http://127.0.0.1:0", "--data", data, "--Logging:LogLevel:Default", "Warning"]);
        await backend.StartAsync();
        return backend;
    }

    public static BunitContext CreateContext(string backendUrl)
    {
        var context = new BunitContext();
        // Loose mode answers unplanned JavaScript calls with default values instead of failing the
        // render.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        Program.AddServices(context.Services, backendUrl);
        return context;
    }

    public static async Task<BunitContext> CreateContextWithCatalogAsync(string? backendUrl = null)
    {
        var context = CreateContext(backendUrl ?? await DefaultBackendUrlAsync());
        // The load must report success before any test relies on catalog data.
        Assert.True(await context.Services.GetRequiredService<CatalogService>().LoadCatalogAsync(CancellationToken.None));
        return context;
    }

    /// <summary>Connects a demo mower, as --useDemoMower does, and waits until the app sees it connected.</summary>
    public static async Task<DemoMowerSimulator> ConnectDemoMowerAsync(BunitContext context, string model,
        Action<DemoMowerSimulator>? prepare = null, Func<ILink, ILink>? wrapLink = null)
    {
        Assert.True(ModelMapper.TryMapModel(model, out var mowerModel));
        var demoMower = new DemoMowerSimulator(mowerModel, TimeSpan.FromMilliseconds(2), null);
        // prepare runs before the definitions are preloaded and before the app opens the link, so
        // a test can set the simulator's state first.
        prepare?.Invoke(demoMower);
        await demoMower.PreloadTifDefinitionsAsync();
        var tifDeviceService = context.Services.GetRequiredService<TifDeviceService>();
        // wrapLink can put a wrapper between the app and the simulator's serial link, such as one
        // that records requests; without it the app talks to the link directly.
        await tifDeviceService.OpenTifDeviceAsync(wrapLink?.Invoke(demoMower.SerialIo) ?? demoMower.SerialIo);
        await WaitUntilAsync(() => tifDeviceService.ConnectionStatus == TifDeviceConnectionStatus.Connected);
        return demoMower;
    }

    public static async Task WaitUntilAsync(Func<bool> condition, int seconds = 10)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        // The condition is checked before each pause, so a true condition returns at once; with
        // the default 10 seconds and 50 ms pauses it is polled about 200 times before the assert
        // fails.
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "The condition did not come true in time");
            await Task.Delay(50);
        }
    }

    /// <summary>Zips a folder, as the backend does, and returns the zip's path.</summary>
    public static string ZipBundle(string folder)
    {
        // The zip goes next to the folder under the same name, and CreateFromDirectory throws if
        // that file already exists.
        var zip = folder + ".zip";
        ZipFile.CreateFromDirectory(folder, zip);
        return zip;
    }

    private static void CopyDirectory(string source, string target)
    {
        // Only files are copied, with their folders created on demand, so empty folders in the
        // source are not reproduced.
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var copy = Path.Combine(target, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy)!);
            File.Copy(file, copy);
        }
    }
}
