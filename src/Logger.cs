/*
 * Writes timestamped log lines to the console, to a UTF-8 file opened in append mode under the
 * user's roaming application data folder, and, for the Log overloads, also to the Windows debugger
 * output. One lazily created instance is shared through Instance, and each write and Dispose take
 * the same static lock, so entries from different threads don't interleave. If the file can't be
 * opened, or a later write to it fails, the writer is dropped and logging goes on to the console
 * and debugger only. Each public method catches its own exceptions, so logging never throws into
 * callers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

public sealed class Logger : IDisposable
{
    public enum ErrorLogType
    {
        SUCCESS,
        INFO,
        WARNING,
        ERROR
    }

    /// <summary>
    /// Lazy&lt;T&gt; in its default thread-safe mode runs the private constructor at most once, on
    /// first access to Instance.
    /// </summary>
    private static readonly Lazy<Logger> _instance = new Lazy<Logger>(() => new Logger());
    /// <summary>
    /// Static, so instances built through the internal constructor share it too; it guards
    /// _logWriter in WriteEntry and Dispose.
    /// </summary>
    private static readonly object _lock = new object();
    private const string logFileName = "peecmh.log";
    private readonly string _logFilePath;
    /// <summary>
    /// Set once in the constructor: true when a debugger is attached or the CONFIG environment
    /// variable equals DEBUG, ignoring case. Only DebugLog reads it.
    /// </summary>
    private readonly bool _isDebug;
    /// <summary>
    /// Null whenever file logging is off; WriteEntry's null-conditional write depends on that.
    /// </summary>
    private StreamWriter _logWriter;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern void OutputDebugString(string lpOutputString);

    // Singleton pattern with lazy initialization
    private Logger() : this(null)
    {
    }

    /// <summary>
    /// A null directory falls back to a folder under roaming application data.
    /// </summary>
    internal Logger(string logDirectory)
    {
        FileStream fileStream = null;

        try
        {
            _isDebug = Debugger.IsAttached ||
                       string.Equals(Environment.GetEnvironmentVariable("CONFIG"), "DEBUG", StringComparison.OrdinalIgnoreCase);

            if (logDirectory == null)
            {
                logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PEE_Logs");
            }

            Directory.CreateDirectory(logDirectory);
            _logFilePath = Path.Combine(logDirectory, logFileName);

            // Append keeps earlier entries. FileShare.ReadWrite lets other processes, or another
            // Logger, open the same file while this one holds it.
            fileStream = new FileStream(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            _logWriter = new StreamWriter(fileStream, Encoding.UTF8);
            // The writer now owns the stream, so clearing the local stops the finally block from
            // disposing a stream still in use. If the StreamWriter constructor throws first, the
            // local is still set and finally closes it.
            fileStream = null;
            // Each line reaches the file at once, so entries are kept even if the process ends
            // without Dispose.
            _logWriter.AutoFlush = true;
        }
        catch (Exception)
        {
            CloseWriter();
            WriteDebugger("[PEE] File logging is unavailable.");
        }
        finally
        {
            try
            {
                fileStream?.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }

    private string CurrentTimestamp()
    {
        return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }

    // Thread-safe singleton instance
    public static Logger Instance => _instance.Value;

    public void Log(string message)
    {
        WriteEntry(message, null, true);
    }

    // Overload for logging with ErrorLogType
    public void Log(string message, ErrorLogType errorLogType)
    {
        WriteEntry(message, errorLogType, true);
    }

    // Overload for logging exceptions with message
    public void Log(string message, Exception ex)
    {
        WriteEntry(message, ex, true);
    }

    /// <summary>
    /// Writes only when _isDebug is set, and unlike Log it skips the debugger output.
    /// </summary>
    public void DebugLog(string message)
    {
        // Log only if in debug mode
        if (_isDebug)
        {
            WriteEntry(message, null, false);
        }
    }

    /// <summary>
    /// After this call _logWriter is null, so later calls still reach the console and the debugger.
    /// </summary>
    public void Dispose()
    {
        try
        {
            lock (_lock)
            {
                CloseWriter();
            }
        }
        catch (Exception)
        {
        }
    }

    private void WriteEntry(string message, object detail, bool writeDebugger)
    {
        try
        {
            lock (_lock)
            {
                // An exception adds only its Message, with no type or stack trace. Other details
                // use ToString, so Log("x", ErrorLogType.ERROR) writes "[timestamp] x ERROR". A
                // null detail adds nothing.
                var detailText = detail is Exception ex ? ex.Message : detail?.ToString();
                var logEntry = "[" + CurrentTimestamp() + "] " + message;

                if (detailText != null)
                {
                    logEntry += " " + detailText;
                }

                try
                {
                    Console.WriteLine(logEntry);
                }
                catch (Exception)
                {
                }

                try
                {
                    _logWriter?.WriteLine(logEntry);
                }
                catch (Exception)
                {
                    // A failed file write turns file logging off for the rest of the instance's
                    // life; it is not retried on each call.
                    CloseWriter();
                }

                if (writeDebugger)
                {
                    // Only the message goes to the debugger, with no timestamp or detail.
                    WriteDebugger("[PEE] " + message);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    private void CloseWriter()
    {
        // The field is cleared before disposing, so even a failing Dispose leaves the logger in
        // the no-file state.
        var writer = _logWriter;
        _logWriter = null;

        try
        {
            writer?.Dispose();
        }
        catch (Exception)
        {
        }
    }

    private static void WriteDebugger(string message)
    {
        try
        {
            OutputDebugString(message);
        }
        catch (Exception)
        {
        }
    }
}
