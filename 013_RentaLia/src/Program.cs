/*
 * Starts the WPF application after hooking assembly resolution, so that dependency DLLs the
 * runtime cannot find are loaded from resources embedded in this executable. The handler is
 * registered before App.Main so it is in place before any dependency is requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace RentaLia
{
    public class Program
    {
        /// <summary>
        /// Holds resource names whose load is in progress, so a nested request for the same name
        /// during Assembly.Load returns null instead of recursing.
        /// </summary>
        static HashSet<string> ActivelyResolvedAssemblies = new HashSet<string>();

        [STAThread]
        public static void Main()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnResolveAssembly);

            App.Main();
            Environment.Exit(0);
        }
        private static Assembly OnResolveAssembly(object sender, ResolveEventArgs args)
        {
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            AssemblyName assemblyName = new AssemblyName(args.Name);

            var dllName = assemblyName.Name + ".dll";
            // A null culture makes the comparison null, so no prefix; culture fr-FR with name
            // Foo.resources gives "fr-FR\Foo.resources.dll".
            if (assemblyName.CultureInfo?.Equals(System.Globalization.CultureInfo.InvariantCulture) == false)
            {
                dllName = string.Format("{0}\\{1}", assemblyName.CultureInfo, dllName);
            }

            if (!ActivelyResolvedAssemblies.Contains(dllName))
            {
                ActivelyResolvedAssemblies.Add(dllName);
                using (Stream s = thisAssembly.GetManifestResourceStream(dllName))
                {
                    // No embedded resource by this name, so resolution fails as it would without
                    // the handler.
                    if (s == null) return null;

                    byte[] assemblyData = new byte[s.Length];
                    s.Read(assemblyData, 0, assemblyData.Length);
                    Assembly assembly = Assembly.Load(assemblyData);

                    ActivelyResolvedAssemblies.Remove(dllName);

                    return assembly;
                }
            }
            return null;
        }
    }

}
