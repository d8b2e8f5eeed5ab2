/*
 * Detects a second launch of the same executable through a named mutex whose name is the executing
 * assembly's file name. Run returns true only when this process created the mutex, and the
 * instance overload turns any exception into false.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace RentaLia
{
    public class SingleApplication
    {
        /// <summary>
        /// Static, so the mutex object stays referenced while the class is loaded.
        /// </summary>
        private static Mutex mutex;

        private const int SW_RESTORE = 9;

        /// <summary>
        /// Returns the main window of another process with the same name and executable path,
        /// skipping this process and any process without a window; returns zero if none matches.
        /// </summary>
        private static nint GetCurrentInstanceWindowHandle()
        {
            var hWnd = System.IntPtr.Zero;
            var currentProcess = Process.GetCurrentProcess();
            var processes = Process.GetProcessesByName(currentProcess.ProcessName);

            foreach (var process in processes)
            {
                if (process.Id == currentProcess.Id || process.MainModule.FileName != currentProcess.MainModule.FileName ||
                    process.MainWindowHandle == System.IntPtr.Zero) continue;

                hWnd = process.MainWindowHandle;
                break;
            }

            return hWnd;
        }

        public bool Run(Window window)
        {
            try
            {
                return !IsAlreadyRunning();
            }
            catch
            {
                return false;
            }
        }

        public static bool Run()
        {
            return !IsAlreadyRunning();
        }

        private static bool IsAlreadyRunning()
        {
            var location = Assembly.GetExecutingAssembly().Location;
            FileSystemInfo fileInfo = new FileInfo(location);
            var mutexName = fileInfo.Name;
            bool mutexIsNew;
            // With a name, the out flag tells whether this call created the mutex; on a second
            // launch it already exists, so mutexIsNew is false and IsAlreadyRunning returns true.
            mutex = new Mutex(true, mutexName, out mutexIsNew);
            if (mutexIsNew) mutex.ReleaseMutex();

            return !mutexIsNew;
        }
    }
}
