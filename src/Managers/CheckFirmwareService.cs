/*
 * Runs a firmware check script, taken from a bundle or given directly, and reports whether the
 * device firmware needs updating. The constructor sets up one Python script handler for the device
 * and binds a single result object under the name tifCheckFirmwareResult, which the script fills
 * in while it runs. RunBundle unpacks a bundle, points the working directory at it and passes the
 * bundle's script file and method to Run. Run resets the shared result, loads the script and calls
 * the method. The same result instance is reused and cleared on each Run, so a result returned
 * earlier changes when Run is called again.
 */
using NLog;

using Robotics.ConsumerProgramming.Interfaces;
using Robotics.ConsumerProgramming.Models;

using TifBase.Bundle;
using TifBase.Interfaces;
using TifBase.TestSuite;
using TifBase.TifDevice;
using TifBase.TifScripting;
using TifBase.Zip;

namespace Robotics.ConsumerProgramming.Managers;

public class CheckFirmwareService
{
    private readonly ISettings _settings;
    private readonly ITifUtils? _tifUtils;
    private readonly PythonScriptHandler _scriptHandler;
    /// <summary>
    /// Shared with the Python side through the script binding; Run returns this very instance after
    /// the script has written into it.
    /// </summary>
    private readonly CheckFirmwareResult _checkFirmwareResult = new();
    private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

    public CheckFirmwareService(TifDeviceService tifDeviceService, BundleService bundleService, ISettings settings)
    {
        _settings = settings;
        var tifDevice = tifDeviceService.GetTifDevice();
        _tifUtils = new DefaultTifUtils();

        _scriptHandler = new PythonScriptHandler();
        Dictionary<string, object> scriptBindings = new Dictionary<string, object>
        {
            {"tifCheckFirmwareResult", _checkFirmwareResult}
        };

        _scriptHandler.Init(new List<string>(),
            scriptBindings,
            tifDevice,
            new ConsoleBuffer(),
            null, //TestDialogs = null
            null, //SwUpdate = null,
            new TestRunner(tifDevice, new TestCaseStatisticsCollector(), null),
            _tifUtils,
            null, //LoginHandler = null
            null, //SerialComPort = null
            null, //SerialIO = null
            null, //Samplers = null
            null, //Statistics = null
            tifDevice.LinkHost);
        
        // The library search path is only added when the settings provide one.
        if (_settings.GetPythonLibDirectoryPath() != null)
        {
            _scriptHandler.AddSearchPath(_settings.GetPythonLibDirectoryPath()!);
            _logger.Trace($"CheckFirmwareService: Added {_settings.GetPythonLibDirectoryPath()} as a search path in PythonScriptHandler");
        }
    }

    public CheckFirmwareResult? RunBundle(string bundleFile, CancellationToken cancellationToken = default)
    {
        if (!File.Exists(bundleFile))
        {
            _logger.Error($"Failed to check firmware, file: {bundleFile} does not exist.");
            return new CheckFirmwareResult
            {
                Failed = true,
                FirmwareNeedUpdate = false
            };
        }

        var tifBundle = new TifBundle(new ZipBundle(), _settings.GetFirmwareDirectoryPath());
        tifBundle.ExtractAndOpen(bundleFile);
        _scriptHandler.WorkingDirectory = tifBundle.ArchiveFolder;

        // The process's current directory at this point is what the tif utilities are set back to
        // when the check ends, and the extracted bundle is cleaned up even when Run throws.
        var curPath = Directory.GetCurrentDirectory();
        try
        {
            _tifUtils?.SetWorkingDirectory(tifBundle.ArchiveFolder);

            return Run(tifBundle.CheckFirmwareInfo.File, tifBundle.CheckFirmwareInfo.Method, cancellationToken);
        }
        finally
        {
            _tifUtils?.SetWorkingDirectory(curPath);
            tifBundle.CleanUp();
        }
    }

    public CheckFirmwareResult? Run(string scriptFile, string methodName, CancellationToken cancellationToken = default)
    {
        string methodWithArgument;
        // Check if method ends with " ) " and add arguments
        if (methodName.EndsWith(")"))
        {
            methodWithArgument = methodName;
        }
        else
        {
            methodWithArgument = methodName + "()";
        }

        // Cleared before each run so values from an earlier check do not carry into this one; the
        // failed and needs-update defaults stay unless the script overwrites them.
        _checkFirmwareResult.Clear();
        // Failed until proven otherwise
        _checkFirmwareResult.Failed = true;
        _checkFirmwareResult.FirmwareNeedUpdate = true;
        try
        {
            cancellationToken.ThrowIfCancellationRequested();

            var loadResult = _scriptHandler.LoadScriptFile(scriptFile);

            cancellationToken.ThrowIfCancellationRequested();

            // A script that fails to load gives a new result, separate from the shared instance,
            // that is marked failed but not needing an update.
            if (loadResult.Result == ScriptResult.Exception)
            {
                return new CheckFirmwareResult
                {
                    Failed = true,
                    FirmwareNeedUpdate = false
                };
            }

            _scriptHandler.ExecuteMethod(methodWithArgument);
        }
        catch (OperationCanceledException)
        {
            // On cancellation the script is stopped, any SystemExitException raised by stopping it
            // is swallowed, and the shared result is returned with whatever state it holds.
            try
            {
                _scriptHandler?.Terminate("Cancellation requested for firmware check");
            }
            catch (IronPython.Runtime.Exceptions.SystemExitException)
            {
            }
        }

        return _checkFirmwareResult;
    }
}
