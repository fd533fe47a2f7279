/*
 * Writes log lines to Dravario.log in the program's startup folder. Every public method, instance
 * or static, picks a level and message and passes them to the single Write method. Write stamps
 * the local time, flattens any exception onto the same line, and appends under one lock that all
 * callers share.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace DravaRio.Logging
{
    /// <summary>
    /// Appends one line a call (time, level, text, and the exception when one is given) to
    /// Dravario.log beside the program. No configuration and no level filter.
    /// </summary>
    public class Logger
    {
        private static readonly object sync = new object();

        public void Debug(string message)
        {
            Write("DEBUG", message, null);
        }

        public void DebugFormat(string format, params object[] args)
        {
            // string.Format throws FormatException when the format refers to an argument that is
            // missing, so a bad format fails the caller and no line is written.
            Write("DEBUG", string.Format(format, args), null);
        }

        public void Error(string message)
        {
            Write("ERROR", message, null);
        }

        public void Error(Exception ex)
        {
            Write("ERROR", ex.Message, ex);
        }

        public void Error(string message, Exception ex)
        {
            Write("ERROR", message, ex);
        }

        public void ErrorFormat(string format, params object[] args)
        {
            Write("ERROR", string.Format(format, args), null);
        }

        public static void S_Debug(string message)
        {
            Write("DEBUG", message, null);
        }

        public static void S_DebugFormat(string format, params object[] args)
        {
            Write("DEBUG", string.Format(format, args), null);
        }

        public static void S_Error(Exception ex)
        {
            Write("ERROR", ex.Message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}", DateTime.Now, level, message);
            if (ex != null)
            {
                // Replacing newlines keeps the exception's stack trace on the same line as its
                // message.
                line += " " + ex.ToString().Replace(System.Environment.NewLine, " | ");
            }
            // The lock object is static, so appends from every Logger instance and from the static
            // methods are serialised within this process; other processes are not covered.
            lock (sync)
            {
                File.AppendAllText(Path.Combine(Application.StartupPath, "Dravario.log"), line + System.Environment.NewLine);
            }
        }
    }
}
