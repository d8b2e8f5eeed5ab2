// Stand-in for the PAX POSLink SDK: connection settings, exchange results and log settings, as
// the MT30-S driver uses them.
using System;
using System.IO;

namespace POSLink
{
    /// <summary>Where the terminal is: CommType "UART" (SerialPort, BaudRate) or "TCP"/"SSL" (DestIP, DestPort).</summary>
    public class CommSetting
    {
        public string CommType { get; set; } = string.Empty;
        public string SerialPort { get; set; } = string.Empty;
        public string BaudRate { get; set; } = string.Empty;
        public string DestIP { get; set; } = string.Empty;
        public string DestPort { get; set; } = string.Empty;
        public string TimeOut { get; set; } = string.Empty;
    }

    public enum ProcessTransResultCode
    {
        OK,
        ERROR
    }

    /// <summary>Whether an exchange with the terminal went through; what the terminal said is in the response.</summary>
    public class ProcessTransResult
    {
        public ProcessTransResultCode Code { get; set; }
        public string Msg { get; set; } = string.Empty;
    }

    /// <summary>Log settings. saveFile() writes them to LogSetting.ini in LogFilePath; PosLink then logs each exchange when LogLevel > 0.</summary>
    public class LogManagement
    {
        public int LogLevel { get; set; }
        public bool LogSwitchMode { get; set; }
        public string LogFilePath { get; set; } = string.Empty;
        public string LogFileName { get; set; } = string.Empty;

        public void saveFile()
        {
            File.WriteAllText(Path.Combine(LogFilePath, "LogSetting.ini"),
                "[Log]" + Environment.NewLine +
                "LogLevel=" + LogLevel + Environment.NewLine +
                "LogSwitchMode=" + (LogSwitchMode ? 1 : 0) + Environment.NewLine +
                "LogFilePath=" + LogFilePath + Environment.NewLine +
                "LogFileName=" + LogFileName + Environment.NewLine);
        }

        /// <summary>Appends one line to the log file; with LogSwitchMode the file name gets the day before its extension.</summary>
        internal void Write(string line)
        {
            if (LogLevel <= 0 || string.IsNullOrWhiteSpace(LogFilePath) || string.IsNullOrWhiteSpace(LogFileName)) return;
            var name = LogFileName;
            if (LogSwitchMode)
                name = Path.GetFileNameWithoutExtension(name) + DateTime.Now.ToString("yyyyMMdd") + Path.GetExtension(name);
            try
            {
                File.AppendAllText(Path.Combine(LogFilePath, name), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
