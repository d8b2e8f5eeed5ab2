using System;
using System.Timers;
using System.IO;
using System.Diagnostics;
using System.Web;
using System.Web.Services;

namespace RentaLia
{
    public class Updater
    {
        private const string UPDATER2 = "MivoNoUpdater2";
        private const string EXE = ".exe";

        private readonly string _path;

        public Updater(string path)
        {
            _path = path;
        }
        /**
         * There are different ways to find processes by name. We have to be carefull of sessionID's as Win Srv 2003
         * and anything else after Win XP SP2 have processes with same name running on different sessions. This is mainly
         * due to security. We want to make sure we look for processes with the same ProcessName and the same Session ID
         * since our Updater only updates things on current session.
         */
        private static bool isProcessRunning(string processName)
        {
            try
            {
                Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = "See if process " + processName + " is running"}); 
                // Processes with the same name in other user sessions are ignored by comparing
                // session IDs.
                int sessionID = Process.GetCurrentProcess().SessionId;
                var processes = Process.GetProcessesByName(processName);
                foreach (Process p in processes)
                {
					Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = processName + " Process Running on Session " + p.SessionId});
                    if (p.SessionId != sessionID)
                        continue;
					Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = "Process Running on Same Session ID: " + sessionID.ToString() + " and has the same process ID: " + p.Id.ToString()});
                    return true;
                }
            }
            catch (Exception e)
            {
                // On any lookup error the method falls through and reports the process as not
                // running.
                Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = "Error while looking for process: " + processName + ": " + e.Message}); 
            }
            Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = "Process " + processName + " is not running"});
            return false;
        }

        internal void executeUpdater()
        {
            try
            {
                
                // _path is joined by plain concatenation, so it must end with a directory
                // separator.
                string location = _path + UPDATER2 + EXE;
                
                // A location that is not rooted is logged and never started.
                if (!Path.IsPathRooted(location))
                {
                    Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = location + " is not a relative path."}); 
                    return;
                }

                Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = "Execute " + location}); 

                // The updater is started only when no process of that name runs in this session; a
                // copy running in another session does not block it.
                if(!isProcessRunning(UPDATER2))
                {
                    // The executable is launched only after its code signature check passes;
                    // otherwise only a log entry is written.
                    if (CheckAuthentiCode.isExeSignedByZENDENIA(location))
                    {
                        Process.Start(location);
                    }
                    else
                        Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = location + " NOT authenticated"}); 
                }
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so callers never see an exception.
                Messaging.MessageBus.Send(new Messaging.Messages.LogMessage{Text = "Error: " + e.Message}); 
            }
        }
    }
}
