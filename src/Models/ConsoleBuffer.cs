/*
 * Meets the console buffer contract mainly by writing text to an NLog logger rather than storing
 * it. Log and Log with a bold flag write at Info level, while LogWarning, LogError and all AddText
 * and AddBoldText overloads funnel into AddTextWithMore, which writes at Debug level with the
 * element type appended. Protocol log events are mapped to the matching NLog level. Buffer is only
 * read, enumerated or cleared here; none of these methods add to it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using NLog;
using TifBase.Interfaces;
using TifBase.TifParser;

namespace Robotics.ConsumerProgramming.Models;

public class ConsoleBuffer : IConsoleBuffer
{
    #region Fields
    /// <summary>
    /// Static, so every instance shares one logger named after this class.
    /// </summary>
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    #endregion
    #region IConsoleBuffer implementation
    public event EventHandler<BufferElement> ElementAdded;

    public ObservableCollection<BufferElement> Buffer { get; } = new();

    public int Length { get; }

    public void AddLog(ProtocolLogEventArgs log, IParser parser)
    {
    }

    public List<string> StringBuffer()
    {
        // Builds a new list each call, holding each element's ReceivedMessage in buffer order; an
        // empty buffer yields an empty list.
        return Buffer.Select(i => i.ReceivedMessage).ToList();
    }

    public void Clear()
    {
        Buffer.Clear();
    }

    public BufferElement ElementAt(int index)
    {
        // Indexes into the collection, which throws ArgumentOutOfRangeException for any index
        // below 0 or at or above the element count.
        return Buffer[index];
    }

    public void AddTextWithMore(string text, ElementType elementType, byte[] sentBytes, byte[] receivedBytes, int responseDelay, bool bold)
    {
        // Only text and element type reach the log; for "Motor stalled" as Warning the entry is
        // "ConsoleBuffer: Motor stalled Warning". Byte arrays, delay and bold are not written.
        var logEntry = $"ConsoleBuffer: {text} {elementType}";
        _logger.Debug(logEntry);
    }
    #endregion

    #region IBaseConsoleBuffer implementation
    public void Log(string text)
    {
        _logger.Info(text);
    }

    public void Log(string text, bool bold)
    {
        _logger.Info(text);
    }

    public void LogWarning(string text)
    {
        AddTextWithMore(text, ElementType.Warning, null, null, 0, false);
    }

    public void LogError(string text)
    {
        AddTextWithMore(text, ElementType.Error, null, null, 0, false);
    }

    public void AddText(string text, ElementType elementType)
    {
        AddTextWithMore(text, elementType, null, null, 0, false);
    }

    public void AddText(string text, ElementType elementType, bool bold)
    {
        AddTextWithMore(text, elementType, null, null, 0, false);
    }

    public void AddBoldText(string text, ElementType elementType)
    {
        AddTextWithMore(text, elementType, null, null, 0, false);
    }

    public void AddElement(BufferElement bufferElement, ElementType elementType)
    {
    }

    public void AddElement(JObject element, ElementType elementType)
    {
    }

    public void AddLog(ProtocolLogEventArgs log)
    {
        // An entry reads as timestamp, message, source, then the line number in parentheses,
        // separated by " - ".
        var logEntry = $"{log.TimeStamp} - {log.Message} - {log.Source} ({log.Line})";
        switch (log.Type)
        {
            case ProtocolLogType.Info:
                _logger.Info(logEntry);
                break;

            case ProtocolLogType.Warning:
                _logger.Warn(logEntry);
                break;

            case ProtocolLogType.Error:
                _logger.Error(logEntry);
                break;

            case ProtocolLogType.Debug:
                _logger.Debug(logEntry);
                break;

            case ProtocolLogType.Trace:
                _logger.Trace(logEntry);
                break;

            default:
                // Any value outside the five handled levels throws.
                throw new ArgumentOutOfRangeException();
        }
    }
    
    private string ByteArrayToString(byte[] bytes)
    {
        if (bytes == null)
        {
            return "<Empty>";
        }

        // The capacity is only a starting size; each byte adds two hex digits plus a space, so {
        // 0x0A, 0xFF } gives "0A FF " with a trailing space.
        var hex = new StringBuilder(bytes.Length * 2);
        foreach (var b in bytes)
        {
            hex.AppendFormat("{0:X2} ", b);
        }

        return hex.ToString();
    }
    #endregion
}
