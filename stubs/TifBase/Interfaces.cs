// Stand-in for the maker's device library TifBase (not served by any registry): the interfaces
// that the app implements and hands to the scripts.
using TifBase.FirmwareUpdate;

namespace TifBase.Interfaces;

public enum ElementType
{
    Info,
    Warning,
    Error
}

public class BufferElement
{
    public string ReceivedMessage { get; set; } = string.Empty;
}

/// <summary>Where scripts and the library write their console output.</summary>
public interface IConsoleBuffer
{
    void Log(string text);

    void LogWarning(string text);

    void LogError(string text);
}

public enum Condition
{
    Equal,
    NotEqual,
    GreaterThan,
    LessThan
}

public enum ProgressType
{
    None,
    Indeterminate
}

/// <summary>Instructions that a script shows the user.</summary>
public interface ITestDialogs
{
    void ShowInstruction(string title, string description);
}

public interface ITifUtils
{
    void SetWorkingDirectory(string path);
}

/// <summary>What an update script calls to send a firmware image to the device.</summary>
public interface IFirmwareUpdate
{
    bool SoftwareUpdate(string fileName, SoftwareType softwareType);

    void SoftwareUpdateCompleted();
}
