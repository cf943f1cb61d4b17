/*
 * Stand-in for Solteto.Logging, another library of the same maker that can't be had here. It holds
 * only what the backend calls: a Logger named after its class that writes each line to the console
 * with its level and name, filling each "{}" of a message with the next argument.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Solteto.Logging;

public class Logger(string name)
{
    private static readonly Regex Placeholder = new(@"\{\}");

    public string Name { get; } = name;

    public void Trace(string message) => Write("TRACE", message);

    public void Debug(string message, params object[] args)
    {
        var next = 0;
        Write("DEBUG", Placeholder.Replace(message, match => next < args.Length ? $"{args[next++]}" : match.Value));
    }

    private void Write(string level, string message) => Console.WriteLine($"[{level}] {Name}: {message}");
}

public static class LoggerFactory
{
    /// <summary>
    /// Names the logger after the class whose code calls this, usually from a static field.
    /// </summary>
    public static Logger GetLogger()
        => new(new StackFrame(1).GetMethod()?.DeclaringType?.Name ?? "Unknown");
}
