/*
 * Runs a test-suite bundle against the connected device and reports whether it passed to the
 * statistics service. The constructor builds one TestSuite bound to the device returned at that
 * moment and wires a Python script handler into it, so every ExecuteAsync call reuses that suite.
 * During a run, connection auto-detection is off, IsExecuting is true, and start and end messages
 * are broadcast. MowerConnectionService handles the start message by unsubscribing itself.
 */
using CommunityToolkit.Mvvm.Messaging;
using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Messages;
using Robotics.ConsumerProgramming.Mock;
using Robotics.ConsumerProgramming.Models;
using TifBase.Interfaces;
using TifBase.Statistics;
using TifBase.TestSuite;
using TifBase.TifDevice;
using TifBase.TifScripting;
using TifBase.Zip;
using ILogger = NLog.ILogger;
using LogManager = NLog.LogManager;

namespace Robotics.ConsumerProgramming.Managers;

public class TestSuiteService
{
    private readonly TestSuite _testSuite;
    private readonly TifDeviceService _tifDeviceService;
    private readonly StatisticService _statisticService;
    public bool IsExecuting { get; private set; }
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public TestSuiteService(TifDeviceService tifDeviceService, FirmwareUpdateService firmwareUpdateService, StatisticService statisticService, ISettings settings)
    {
        _tifDeviceService = tifDeviceService;
        _statisticService = statisticService;
        var device = _tifDeviceService.GetTifDevice();
        _testSuite = new TestSuite(new ZipBundle(), null, device, _statisticService.TestCaseStatisticsCollector,
            null, null, settings.GetFirmwareDirectoryPath(), null);
        var scriptHandler = new PythonScriptHandler();
        _testSuite.InitScriptHandler(scriptHandler, device,
            new ConsoleBuffer(), new TestDialogs(), firmwareUpdateService,
            new DefaultTifUtils(), new LoginHandlerMock(), null, null, 
            null, device.LinkHost, null);
        // The Python library path is optional. When the setting returns null, no extra search path
        // is added.
        if (settings.GetPythonLibDirectoryPath() != null)
        {
            scriptHandler.AddSearchPath(settings.GetPythonLibDirectoryPath());
            _logger.Trace("TestSuiteService: Added " + settings.GetPythonLibDirectoryPath() +
                   " as a search path in PythonScriptHandler");
        }
    }

    public async Task<TestCaseResult> ExecuteAsync(string bundlePath, CancellationToken cancellationToken)
    {
        try
        {
            // Load runs before auto-detection is disabled or the start message is sent. If the
            // bundle path is bad, control goes to catch and finally, and the finally block still
            // re-enables auto-detection and sends the end message.
            _testSuite.Load(bundlePath);
            _tifDeviceService.DisableAutoDetectConnected();
            IsExecuting = true;
            WeakReferenceMessenger.Default.Send(new FirmwareUpdateStartedMessage());
            await _testSuite.Execute(false, null, cancellationToken);
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error when updating mower firmware");
        }
        finally
        {
            await _statisticService.SummarizeTestResult(_testSuite.TifBundle.Metadata.UniqueDescriptiveName, _testSuite.LatestTestResult.Pass);
            _tifDeviceService.EnableAutoDetectConnected();
            _testSuite.Close();
            IsExecuting = false;
            WeakReferenceMessenger.Default.Send(new FirmwareUpdateEndedMessage());
        }
        return _testSuite.LatestTestResult;
    }
}
