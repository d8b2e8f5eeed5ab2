using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Messaging;
using Messaging.Messages;
using ZalraVex.Interface;

namespace HardwareLibrary
{
    /// <summary>
    /// The EI server's log: one file a day in the log folder. A line is written when its verbosity
    /// is at or below the log's level: Exceptions, or Info (everything) while ConfigFields.LogActive
    /// is set. The LogMessage lines the parts send are written at Normal. AdhocLog appends to a file
    /// of its own in the same folder (transaction payloads, retry files, start-up errors).
    /// </summary>
    public class Log : ILog
    {
        private static readonly object FileLock = new object();

        private IEasyIntegrator _easyIntegrator;

        /// <summary>The log folder, %ProgramData%\GalriNex\Log\EIServer.</summary>
        public static string LogPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GalriNex", "Log", "EIServer"); }
        }

        public Log()
        {
            MessageBus.Receive<LogMessage>(this, message => log(message.Text, Verbosity.Normal));
        }

        public void setEI(IEasyIntegrator easyIntegrator)
        {
            _easyIntegrator = easyIntegrator;
        }

        private Verbosity Level
        {
            get { return _easyIntegrator?.ConfigFields != null && _easyIntegrator.ConfigFields.LogActive ? Verbosity.Info : Verbosity.Exceptions; }
        }

        public void log(string text)
        {
            log(text, Verbosity.Normal);
        }

        public void log(string text, Verbosity verbosity)
        {
            if (verbosity > Level) return;
            Write(verbosity, text);
        }

        public void log(string text, int depth, Verbosity verbosity, bool withCaller)
        {
            if (verbosity > Level) return;
            if (withCaller)
            {
                var method = new StackFrame(depth).GetMethod();
                if (method != null) text = method.DeclaringType?.Name + "." + method.Name + ": " + text;
            }
            Write(verbosity, text);
        }

        private static void Write(Verbosity verbosity, string text)
        {
            AdhocLog("EIServer" + DateTime.Now.ToString("yyyy-MM-dd") + ".log",
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + verbosity + "] " + text + Environment.NewLine);
        }

        /// <summary>Appends text as given to fileName in the log folder.</summary>
        public static void AdhocLog(string fileName, string text)
        {
            lock (FileLock)
            {
                Directory.CreateDirectory(LogPath);
                File.AppendAllText(Path.Combine(LogPath, fileName), text);
            }
        }

        /// <summary>The paths of the log folder's files whose names end with namePart, oldest name first.</summary>
        public static IEnumerable<string> GetMissingTransactionLogs(string namePart)
        {
            lock (FileLock)
            {
                if (!Directory.Exists(LogPath)) return Enumerable.Empty<string>();
                return Directory.GetFiles(LogPath, "*" + namePart).OrderBy(f => f, StringComparer.Ordinal).ToList();
            }
        }
    }
}
