/*
 * Copies a DLL and an executable from an application's base directory to each target directory
 * listed, one per line, in text files beside them. Main needs exactly one argument, the base path.
 * ProcessFile builds the source and list paths under the EIServer and CIPCMD subfolders and runs
 * the DLL copy before the executable copy. Errors are appended to a log file, and a failed target
 * does not stop the remaining targets.
 */
using System;
using System.IO;

namespace ProxyMover
{
    class Program
    {
        private const string LogFileName = "ProxyMoveFileError.txt";
        static void Main(string[] args)
        {
            // This is the same as args.Length != 1. It does not return; the next check simply
            // skips processing.
            if (args.Length == 0 || args.Length > 1)
            {
                Console.WriteLine("*****Invalid arugment******");
                Console.WriteLine("Please enter the base path of the Mivono application directory");
                // With no base path, appPath is empty, so the log path is the separator followed
                // by the file name. That is a rooted path, not one inside the application
                // directory.
                LogError(string.Format("*****Invalid arugment****** Argument count {0}", args.Length), string.Empty);
            }

            if (args.Length == 1)
            {
                try
                {
                    ProcessFile(args[0]);
                }
                catch (Exception ex)
                {
                    // This catches failures outside the per-target loops, such as a list file that
                    // cannot be read. The empty appPath sends them to the same rooted log as
                    // above.
                    LogError(ex.ToString(), string.Empty);
                }
            }
        }
        
        private static void ProcessFile(string appPath)
        {
            string eiProxyFilePath = appPath + Path.DirectorySeparatorChar + "EIServer" + Path.DirectorySeparatorChar + "ProxyLocation.txt";
            string eiProxyDllPath = appPath + Path.DirectorySeparatorChar + "EIServer" + Path.DirectorySeparatorChar + "cipeinet.dll";

            string britetecCmdFilePath = appPath + Path.DirectorySeparatorChar + "CIPCMD" + Path.DirectorySeparatorChar + "CIPCMDLocation.txt";
            string britetecCmdPath = appPath + Path.DirectorySeparatorChar + "CIPCMD" + Path.DirectorySeparatorChar + "CIPCMD.exe"; ;

            MoveDLL(eiProxyFilePath, eiProxyDllPath, appPath);
            MoveBritetecCmd(britetecCmdFilePath, britetecCmdPath, appPath);

        }

        private static void MoveBritetecCmd(string locationsPath, string filePath, string appPath)
        {
            if (File.Exists(locationsPath))
            {
                //Get the list of one or more locations for CIPCMD.exe and overwrite with latest CIPCMD.exe file
                string[] locations = File.ReadAllLines(locationsPath);
                foreach (string location in locations)
                {
                    try
                    {
                        // The overwrite flag replaces an existing copy. A missing source exe is
                        // not checked beforehand, so it shows up here as one logged exception per
                        // location.
                        File.Copy(filePath, location + @"\CIPCMD.exe", true);
                    }
                    catch (Exception ex)
                    {
                        LogError(string.Format("Exception in Copying CIPCMD at location {0}: {1}", location, ex), appPath);
                    }
                }
            }
            else
            {
                // Without the list file, nothing is copied for CIPCMD.
                LogError("Unable to find CIPCMDLocations.txt at " + locationsPath + ".", appPath);
            }
        }

        private static void MoveDLL(string locationPath, string filePath, string appPath)
        {
             
            // Both the list and the DLL must exist. If either is missing, the only output is a
            // console message and nothing is logged.
            if (!File.Exists(locationPath) || !File.Exists(filePath))
            {
                if (!File.Exists(locationPath))
                    Console.WriteLine("{0} Not found", locationPath);

                if (!File.Exists(filePath))
                    Console.WriteLine("{0} Not found", filePath);
                return;
            }
            string[] locations = File.ReadAllLines(locationPath);
            foreach (string location in locations)
            {
                // A missing directory is logged unless its lowercased path contains "eiport"; such
                // entries are skipped silently.
                if (Directory.Exists(location))
                {
                    try
                    {
                        File.Copy(filePath, location + @"\cipeinet.dll", true);
                    }
                    catch (Exception ex)
                    {
                        LogError(string.Format("Exception in Copying {0} File: {1}", location, ex), appPath);
                    }
                }
                else
                if (!location.ToLower().Contains("eiport"))
                {
                    LogError(location + " Directory not found", appPath);
                }
            }
        }

        private static void LogError(string errorText, string appPath)
        {
            // AppendText creates the file if needed, and the using block closes it after every
            // message.
            using (StreamWriter sw = File.AppendText(appPath + Path.DirectorySeparatorChar + LogFileName))
            {
                sw.WriteLine(errorText);
            }
        }
    }
}
