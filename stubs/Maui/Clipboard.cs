// Stand-in for .NET MAUI Essentials' Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard, which has
// no Linux implementation. A server has no system clipboard, so this stand-in only keeps the text in
// process memory; nothing reaches the user's real clipboard (the browser side does the visible part).
namespace Microsoft.Maui.ApplicationModel.DataTransfer;

public static class Clipboard
{
    private static volatile string? _text;

    public static Task SetTextAsync(string? text)
    {
        _text = text;
        return Task.CompletedTask;
    }

    public static Task<string?> GetTextAsync() => Task.FromResult(_text);
}
