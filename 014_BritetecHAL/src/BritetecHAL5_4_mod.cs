/*
 * Finds device plugin DLLs near the executing assembly, reads each one's embedded resources into a
 * DeviceInfo, and creates plugin types from DLLs in a Devices subfolder. PresentDevices builds the
 * folder path, filters file names and calls GetDeviceInfo for each match. LoadAssembly and
 * LoadService both resolve the DLL through GetAssembly, then instantiate a named type. All members
 * are static and share no state.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;

namespace BritetecHAL
{
    public class BritetecHal
    {
        /// <summary>
        /// The named type must have a constructor taking the integrator as its only argument, and
        /// the created object is cast to T.
        /// </summary>
        public static T LoadAssembly<T>(ZalraVex.Interface.IEasyIntegrator ei, string dll, string type)
        {
            Assembly assembly = GetAssembly(dll);

            ei.Log.log(string.Format("Assembly loaded: {0}", assembly.FullName), Messaging.Verbosity.Default);

            return (T)Activator.CreateInstance(assembly.GetType(type), new object[] { ei });
        }

        /// <summary>
        /// Uses the same lookup as LoadAssembly but calls the parameterless constructor and logs
        /// nothing.
        /// </summary>
        public static ZalraVex.Interface.UsaEpay.IUsaEpayService LoadService(string dll, string type)
        {
            return (ZalraVex.Interface.UsaEpay.IUsaEpayService)Activator.CreateInstance
                (GetAssembly(dll).GetType(type));
        }

        public static DeviceInfo GetDeviceInfo(string pathToDll)
        {
            var ds = Assembly.LoadFile(pathToDll);
            // The resource base name is the assembly's simple name (the text before the first
            // comma of FullName) plus ".Resource", so "A.B, Culture=neutral" gives "A.B.Resource".
            var rm = new ResourceManager(string.Format("{0}.Resource", ds.FullName.Split(",".ToCharArray())[0]), ds);
            // FirstOrDefault on DictionaryEntry yields a default entry with a null Value when the
            // key is absent, which the null checks below depend on.
            var deviceName = rm.GetResourceSet(Thread.CurrentThread.CurrentCulture, true, true).OfType<DictionaryEntry>().FirstOrDefault(dictionaryEntry => dictionaryEntry.Key.ToString() == "DeviceName");
            var deviceCaps = rm.GetResourceSet(Thread.CurrentThread.CurrentCulture, true, true).OfType<DictionaryEntry>().FirstOrDefault(dictionaryEntry => dictionaryEntry.Key.ToString() == "DeviceCapabilities");
            Image image = null;
            if (rm.GetObject("DeviceImage") != null)
                image = (Image)rm.GetObject("DeviceImage");

            // Only the path and file name are always set; each other property stays null when its
            // resource is missing.
            DeviceInfo deviceInfo = new DeviceInfo() { FullPath = pathToDll, FileName = new FileInfo(pathToDll).Name };
            if (deviceName.Value != null)
                deviceInfo.DeviceName = deviceName.Value.ToString();
            if (deviceCaps.Value != null)
                deviceInfo.DeviceCapabilities = deviceCaps.Value.ToString();
            if (image != null)
                deviceInfo.DeviceImage = image;

            object obj = rm.GetObject("LoadingType");

            if (obj != null)
                deviceInfo.DeviceType = obj.ToString();

            return deviceInfo;
        }

        public static IList<DeviceInfo> PresentDevices()
        {
            return PresentDevices(string.Empty);
        }

        public static IList<DeviceInfo> PresentDevices(string devicesDirectory)
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            // CodeBase is a file URI; unescaping its path turns sequences such as %20 back into
            // spaces.
            string path = Uri.UnescapeDataString(uri.Path);
            FileInfo fileInfo = new FileInfo(path);
            string pathToDevices = string.Empty;

            // A named subfolder is created if missing so that GetFiles does not throw, while an
            // empty name scans the assembly's own folder, not Devices.
            if (devicesDirectory != string.Empty)
            {
                pathToDevices = string.Format("{0}\\{1}", fileInfo.Directory.FullName, devicesDirectory);

                if (!Directory.Exists(pathToDevices))
                {
                    Directory.CreateDirectory(pathToDevices);
                }
            }
            else
            {
                pathToDevices = fileInfo.Directory.FullName;
            }

            // The match is case-insensitive on the full path: it keeps paths containing
            // "zalravex." and ending ".dll", and drops any path containing "interface".
            var files = Directory.GetFiles(pathToDevices)
                .Where(s => s.ToLower().Contains("zalravex.") && s.ToLower().EndsWith(".dll") && !s.ToLower().Contains("interface"));

            IEnumerable<FileInfo> fileInfoEnumerable = files.Select(s => new FileInfo(s));

            return fileInfoEnumerable.Select(deviceFile => GetDeviceInfo(deviceFile.FullName)).Where(device => device != null).ToList();
        }

        public static Assembly GetAssembly(string dll)
        {
            string codeBase = Assembly.GetExecutingAssembly().CodeBase;
            UriBuilder uri = new UriBuilder(codeBase);
            string path = Uri.UnescapeDataString(uri.Path);

            string exeFolder = Path.GetDirectoryName(path);

            // Always looks under a Devices subfolder of the executing assembly's directory, joined
            // with backslashes.
            string pathToDevice = string.Format("{0}\\Devices\\{1}", exeFolder, dll);

            Assembly assembly = Assembly.LoadFile(pathToDevice);

            return assembly;
        }
    }

    public class BritetecHalArguments
    {
        public object Param { get; set; }

        public Type Type { get; set; }

        public string TypeString { get; set; }

        public string ArgName { get; set; }
    }

    /// <summary>
    /// Filled by GetDeviceInfo from the DeviceName, DeviceCapabilities, DeviceImage and LoadingType
    /// resources; LoadingType becomes DeviceType.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceCapabilities { get; set; }
        public string DeviceName { get; set; }
        public Image DeviceImage { get; set; }
        public string FullPath { get; set; }
        public string DeviceType { get; set; }
        public string FileName { get; set; }
    }
}
