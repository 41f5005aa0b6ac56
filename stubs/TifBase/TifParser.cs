// Stand-in for the maker's device library TifBase (not served by any registry): protocol log types.
namespace TifBase.TifParser;

public enum ProtocolLogType
{
    Info,
    Warning,
    Error,
    Debug,
    Trace
}

public class ProtocolLogEventArgs : EventArgs
{
    public DateTime TimeStamp { get; set; }

    public string Message { get; set; } = string.Empty;

    public string Source { get; set; } = string.Empty;

    public int Line { get; set; }

    public ProtocolLogType Type { get; set; }
}

public interface IParser
{
}
