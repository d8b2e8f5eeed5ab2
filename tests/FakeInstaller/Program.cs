using System;
using System.IO;
using System.Reflection;

// Run as "<App>_<exit code>.exe": overwrites <FAKE_INSTALL_ROOT>/<App>/version.txt with its own
// name and exits with that code, so a non-zero run leaves a damaged install behind.
public static class Program
{
    public static int Main()
    {
        var name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
        var app = name.Substring(0, name.LastIndexOf('_'));
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("FAKE_INSTALL_ROOT"), app, "version.txt"), name);
        return int.Parse(name.Substring(name.LastIndexOf('_') + 1));
    }
}
