using Microsoft.Win32;

namespace belroro
{
    /// <summary>
    /// What the products record about themselves in the registry, under
    /// HKEY_LOCAL_MACHINE\SOFTWARE\MivoNo\&lt;product&gt; (the 32-bit view, where their installers write).
    /// </summary>
    public static class AppData
    {
        private const string ProductsKey = @"SOFTWARE\MivoNo\";

        /// <summary>The value's text, or null when the product's key or the value is missing.</summary>
        public static string GetRegistryValue(string keyName, string valueName)
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = machine.OpenSubKey(ProductsKey + keyName))
                return key?.GetValue(valueName)?.ToString();
        }
    }
}
