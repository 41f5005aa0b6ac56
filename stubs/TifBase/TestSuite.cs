// Stand-in for the maker's device library TifBase (not served by any registry): runs the test case
// that a bundle names (for a firmware bundle, its update script) and keeps the result.
using TifBase.Bundle;
using TifBase.Interfaces;
using TifBase.Linking;
using TifBase.TifDevice;
using TifBase.TifScripting;
using TifBase.Zip;

namespace TifBase.TestSuite;

public class TestCaseResult
{
    public string Name { get; init; } = string.Empty;

    /// <summary>Null until the test case has run.</summary>
    public bool? Pass { get; init; }
}

public class TestCaseStatisticsCollector
{
    private readonly List<TestCaseResult> _results = new();

    public IReadOnlyList<TestCaseResult> Results => _results;

    public void Add(TestCaseResult result) => _results.Add(result);
}

/// <summary>Handed to scripts as tifTestRunner, next to the device it runs against.</summary>
public class TestRunner
{
    public TestRunner(Device device, TestCaseStatisticsCollector collector, IConsoleBuffer? consoleBuffer)
    {
        Device = device;
    }

    public Device Device { get; }
}

public class TestSuite
{
    private readonly ZipBundle _zipBundle;
    private readonly Device _device;
    private readonly TestCaseStatisticsCollector _collector;
    private readonly string _workingFolder;
    private PythonScriptHandler? _scriptHandler;

    public TestSuite(ZipBundle zipBundle, IConsoleBuffer? consoleBuffer, Device device, TestCaseStatisticsCollector collector,
        ITestDialogs? testDialogs, ILoginHandler? loginHandler, string workingFolder, IFirmwareUpdate? firmwareUpdate)
    {
        _zipBundle = zipBundle;
        _device = device;
        _collector = collector;
        _workingFolder = workingFolder;
    }

    public TifBundle? TifBundle { get; private set; }

    public TestCaseResult LatestTestResult { get; private set; } = new();

    public void InitScriptHandler(PythonScriptHandler scriptHandler, Device device, IConsoleBuffer consoleBuffer,
        ITestDialogs? testDialogs, IFirmwareUpdate? firmwareUpdate, ITifUtils? tifUtils, ILoginHandler? loginHandler,
        object? serialComPort, object? serialIo, object? samplers, LinkHost linkHost, object? statistics)
    {
        _scriptHandler = scriptHandler;
        scriptHandler.Init(new List<string>(), new Dictionary<string, object>(), device, consoleBuffer, testDialogs,
            firmwareUpdate, new TestRunner(device, _collector, consoleBuffer), tifUtils, loginHandler, serialComPort,
            serialIo, samplers, statistics, linkHost);
    }

    /// <summary>Extracts the bundle into the working folder.</summary>
    public void Load(string bundlePath)
    {
        TifBundle?.CleanUp();
        LatestTestResult = new TestCaseResult();
        TifBundle = new TifBundle(_zipBundle, _workingFolder);
        TifBundle.ExtractAndOpen(bundlePath);
    }

    /// <summary>
    /// Runs the bundle's test case, or the one named; it passes when its method returns True.
    /// With dryRun the script is loaded but its method is not called.
    /// </summary>
    public Task Execute(bool dryRun, string? testCaseName, CancellationToken cancellationToken)
    {
        var bundle = TifBundle ?? throw new InvalidOperationException("No bundle loaded");
        var handler = _scriptHandler ?? throw new InvalidOperationException("No script handler");
        var testCase = bundle.Metadata.TestCase;
        var method = testCaseName ?? testCase.Method;
        return Task.Run(() =>
        {
            handler.WorkingDirectory = bundle.ArchiveFolder;
            var run = handler.LoadScriptFile(testCase.File);
            if (run.Result == ScriptResult.Success && !dryRun)
            {
                cancellationToken.ThrowIfCancellationRequested();
                run = handler.ExecuteMethod(method.EndsWith(')') ? method : method + "()");
            }

            LatestTestResult = new TestCaseResult
            {
                Name = method,
                Pass = run.Result == ScriptResult.Success && (dryRun || run.ReturnValue is true)
            };
            _collector.Add(LatestTestResult);
        }, cancellationToken);
    }

    public void Close()
    {
        TifBundle?.CleanUp();
    }
}
