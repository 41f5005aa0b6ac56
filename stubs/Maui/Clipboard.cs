// Stand-in for .NET MAUI Essentials' Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard, which has
// no Linux implementation. A server has no system clipboard, so this stand-in only keeps the text in
// process memory; nothing reaches the user's real clipboard (the browser side does the visible part).

namespace Microsoft.Maui.ApplicationModel.DataTransfer;

/// <summary>In-memory clipboard holding a single text value for the whole process.</summary>
public static class Clipboard
{
    private static readonly object Gate = new();
    private static string? _text;

    public static bool HasText
    {
        get
        {
            lock (Gate)
                return !string.IsNullOrEmpty(_text);
        }
    }

    public static Task SetTextAsync(string? text)
    {
        lock (Gate)
            _text = text;
        return Task.CompletedTask;
    }

    public static Task<string?> GetTextAsync()
    {
        lock (Gate)
            return Task.FromResult(_text);
    }
}
