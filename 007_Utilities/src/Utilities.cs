/*
 * Two helpers live here. BritetecAssembly turns an assembly's name, current version, location and
 * last-update time into XML and reads them back, using XmlUtils for element access. Log is a
 * lazily created singleton: its first use makes sure the log directory exists, attaches a
 * size-rolling file appender to the log4net root, and fixes the session id. After that, every
 * WriteLog overload funnels into one method that builds a tab-separated line with a timestamp, the
 * session id, the message and up to five stack frames.
 */
#region

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;

#endregion

namespace Utilities {
    public class BritetecAssembly {
        #region Constructors

        public BritetecAssembly(){}

        public BritetecAssembly(string xmlData) {
            // With XmlResolver set to null, loading resolves no external entities or DTDs named in
            // the input.
            var pDoc = new XmlDocument {XmlResolver = null};
            pDoc.LoadXml(xmlData);

            var assemblyElement = XmlUtils.GetElement(pDoc.DocumentElement, "Assembly");

            Name = XmlUtils.GetElementValue(assemblyElement, "name");
            CurrentVersion = XmlUtils.GetElementValue(assemblyElement, "currentVersion");
            Location = XmlUtils.GetElementValue(assemblyElement, "location");

            // Strips a leading "file:\" so Location holds a plain path, e.g. "file:\C:\App"
            // becomes "C:\App".
            if(Location.StartsWith(@"file:\")) Location = Location.Remove(0,@"file:\".Length);

            LastUpdate = XmlUtils.GetElementTime(assemblyElement, "lastUpdate", "11:30");
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        public string CurrentVersion { get; set; }

        public string NextVersion { get; set; }

        public string Location { get; set; }

        public DateTime LastUpdate { get; set; }

        #endregion

        public string Serialize() {
            var doc = new XmlDocument();

            XmlElement element = doc.CreateElement("Assembly");

            // The declaration is appended before the root element so it comes first in OuterXml.
            doc.AppendChild(doc.CreateXmlDeclaration("1.0", null, null));
            doc.AppendChild(element);

            XmlUtils.AddElement(doc, element, "name", Name);
            XmlUtils.AddElement(doc, element, "currentVersion", CurrentVersion);
            XmlUtils.AddElement(doc, element, "location", Location);
            // DateTime.ToString() with no format uses the current culture's pattern.
            XmlUtils.AddElement(doc, element, "lastUpdate", LastUpdate.ToString());

            return doc.OuterXml;
        }
    }

    #region Log

    public class Log {
        private static ILog _logger;
        private readonly string _path;

        private readonly int _sessionId;

        private static Log _instance;

        #region Constructors

        private Log() {
            _path = Strings.LogPath;
            var info = new DirectoryInfo(_path);
            // A root path such as "C:\" has no parent, so it is rejected before anything is
            // created.
            if(info.Parent == null) {
                throw new Exception("Invalid install. Log path is invalid");
            }

            //If the path doesn't exist, create it to prevent logger from throwing
            if(!Directory.Exists(_path)) {
                Directory.CreateDirectory(_path);
            }

            // The session id goes into both the file name and every line, so processes in
            // different sessions write to separate files.
            _sessionId = Process.GetCurrentProcess().SessionId;

            Setup();

            _logger = LogManager.GetLogger("MivoNoUpdater2");
        }

        #endregion

        public static Log Instance {
            // The first access runs the constructor, which creates the directory and configures
            // log4net.
            get { return _instance ?? (_instance = new Log()); }
        }

        public string LastException { get; set; }

        private void Setup() {
            var hierarchy = (Hierarchy)LogManager.GetRepository();

            var patternLayout = new PatternLayout {ConversionPattern = "%-5level %logger - %message%newline"};

            patternLayout.ActivateOptions();

            var roller = new RollingFileAppender {
                AppendToFile = true,
                File = string.Format(@"{0}\Britetec{1}-{2}Updater.log", _path, _sessionId, DateTime.Now.Day),
                Layout = patternLayout,
                MaxSizeRollBackups = 1,
                MaximumFileSize = "50MB",
                RollingStyle = RollingFileAppender.RollingMode.Size,
                StaticLogFileName = true,
                ImmediateFlush = true,
                LockingModel = new FileAppender.MinimalLock()
            };

            roller.ActivateOptions();
            hierarchy.Root.AddAppender(roller);

            // At Info, Debug calls fall below the threshold and are discarded.
            hierarchy.Root.Level = log4net.Core.Level.Info;
            hierarchy.Configured = true;
        }

        #region Utility

        public static void WriteLog(string st) {
            Instance.WriteLog(st, Verbosity.Info);
        }

        public void WriteLog(string st, Verbosity verbosity = Verbosity.Info) {
            // Depth counts frames from the innermost WriteLog. A value of 2 skips that frame and
            // this overload, so the trace starts at the caller.
            WriteLog(st, 2, verbosity);
        }

        public void WriteLog(Exception ex, Verbosity verbosity = Verbosity.Info) {
            WriteLog(string.Format("Exception: {0}", ex.Message), 3, verbosity);
        }

        public void WriteLog(string st, int depth, Verbosity verbosity) {
            try {
                // Holds the last message written, whether or not it came from an exception.
                LastException = st;

                var frames = new StackTrace().GetFrames();

                // the callstack can be too deep or not deep enough sometimes
                // causing the index to go outside the frame array
                var frameName = "";

                if(depth >= 0 && frames.Length > depth) {
                    var method = frames[depth].GetMethod();

                    frameName += '\t' + "Trace (";
                    frameName += Thread.CurrentThread.ManagedThreadId + "): ";
                    var cnt = 0;
                    // Appends at most five frames, each written as the declaring type's full name,
                    // a tab, the method signature and a tab.
                    for(int x = depth; x < frames.Length && cnt < 5; x++) {
                        method = frames[x].GetMethod();

                        frameName += method.DeclaringType.FullName + '\t' + method + '\t';
                        cnt++;
                    }
                } else {
                    frameName = "";

                    // fill in blank
                    for(int x = 0; x < 5; x++) frameName += '\t' + "\t";
                }

                // Produces e.g. "2024-01-05 09:03:07.123\t1\t1\tStarted\tTrace (4): …".
                var log = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + '\t'
                             + (_sessionId) + '\t'
                             + "1" + '\t'
                             + st
                             + frameName;

                switch(verbosity) {
                    case Verbosity.Warn:
                        _logger.Warn(log);
                        break;
                    case Verbosity.Debug:
                        _logger.Debug(log);
                        break;
                    case Verbosity.Error:
                        _logger.Error(log);
                        break;
                    case Verbosity.Fatal:
                        _logger.Fatal(log);
                        break;
                    // Any verbosity without its own case is logged at Info.
                    default:
                        _logger.Info(log);
                        break;
                }
            } catch{}
        }
        #endregion
    }
    #endregion
}
