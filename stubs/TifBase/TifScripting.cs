// Stand-in for the maker's device library TifBase (not served by any registry): runs a bundle's
// Python scripts on IronPython, with the device and the app's handlers bound as variables.
using IronPython.Hosting;
using Microsoft.Scripting.Hosting;
using TifBase.Interfaces;
using TifBase.Linking;
using TifBase.TestSuite;
using TifBase.TifDevice;

namespace TifBase.TifScripting;

public enum ScriptResult
{
    Success,
    Exception
}

public class ScriptRunResult
{
    public ScriptResult Result { get; init; }

    public object? ReturnValue { get; init; }
}

public class DefaultTifUtils : ITifUtils
{
    public void SetWorkingDirectory(string path) => Directory.SetCurrentDirectory(path);
}

public class PythonScriptHandler
{
    private readonly ScriptEngine _engine = Python.CreateEngine();
    private readonly ScriptScope _scope;
    private IConsoleBuffer? _console;

    public PythonScriptHandler()
    {
        _engine.Runtime.LoadAssembly(typeof(PythonScriptHandler).Assembly);
        _scope = _engine.CreateScope();
    }

    /// <summary>Scripts are found here, and see it as tifWorkingDirectory.</summary>
    public string WorkingDirectory { get; set; } = string.Empty;

    public void Init(List<string> searchPaths, Dictionary<string, object> bindings, Device device,
        IConsoleBuffer consoleBuffer, ITestDialogs? testDialogs, IFirmwareUpdate? firmwareUpdate, TestRunner testRunner,
        ITifUtils? tifUtils, ILoginHandler? loginHandler, object? serialComPort, object? serialIo, object? samplers,
        object? statistics, LinkHost linkHost)
    {
        _console = consoleBuffer;
        searchPaths.ForEach(AddSearchPath);
        var variables = new Dictionary<string, object?>
        {
            ["tifDevice"] = device,
            ["tifConsole"] = consoleBuffer,
            ["tifDialogs"] = testDialogs,
            ["tifFirmwareUpdate"] = firmwareUpdate,
            ["tifTestRunner"] = testRunner,
            ["tifUtils"] = tifUtils,
            ["tifLogin"] = loginHandler,
            ["tifSerialComPort"] = serialComPort,
            ["tifSerialIo"] = serialIo,
            ["tifSamplers"] = samplers,
            ["tifStatistics"] = statistics,
            ["tifLinkHost"] = linkHost
        };
        foreach (var variable in variables.Concat(bindings))
        {
            _scope.SetVariable(variable.Key, variable.Value);
        }
    }

    public void AddSearchPath(string path)
    {
        var paths = _engine.GetSearchPaths();
        paths.Add(path);
        _engine.SetSearchPaths(paths);
    }

    /// <summary>Runs a script file, relative to WorkingDirectory, so that its functions can be called.</summary>
    public ScriptRunResult LoadScriptFile(string file)
    {
        _scope.SetVariable("tifWorkingDirectory", WorkingDirectory);
        return Run(() => _engine.ExecuteFile(Path.Combine(WorkingDirectory, file), _scope));
    }

    /// <summary>Evaluates a call such as "check_firmware()" in the loaded scripts.</summary>
    public ScriptRunResult ExecuteMethod(string method) => Run(() => _engine.Execute(method, _scope));

    /// <summary>Ends the engine: nothing more runs on this handler.</summary>
    public void Terminate(string reason)
    {
        _console?.LogWarning($"Script terminated: {reason}");
        _engine.Runtime.Shutdown();
    }

    private ScriptRunResult Run(Func<object?> script)
    {
        try
        {
            return new ScriptRunResult { Result = ScriptResult.Success, ReturnValue = script() };
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            _console?.LogError(_engine.GetService<ExceptionOperations>().FormatException(e));
            return new ScriptRunResult { Result = ScriptResult.Exception };
        }
    }
}
