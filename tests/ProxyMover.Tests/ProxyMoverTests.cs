/*
 * Runs the ProxyMover program under Mono on a fresh temp folder per test and checks the files it
 * leaves. The first test lays out both source folders, each with a file and a list of target
 * folders. It then expects copies in every existing target and a log entry for the absent one. The
 * second test expects usage text on standard output when no base path is given.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ProxyMover.Tests
{
    public class ProxyMoverTests
    {
        static string RunProxyMover(string workingDir, params string[] args)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(ProxyMoverTests).Assembly.Location), "ProxyMover.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = workingDir
            };
            // MONO_IOMAP=all lets Mono match paths case-insensitively and map backslashes, for
            // path spellings written for Windows.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a child that fills the redirected
                // pipe cannot block while the test waits on it.
                var output = p.StandardOutput.ReadToEnd();
                p.WaitForExit(60000);
                return output;
            }
        }

        static string NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "proxymover-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void FilesLandInEveryListedFolderAndMissingFoldersAreLogged()
        {
            var app = NewFolder();
            Directory.CreateDirectory(Path.Combine(app, "EIServer"));
            Directory.CreateDirectory(Path.Combine(app, "CIPCMD"));
            var pos1 = Directory.CreateDirectory(Path.Combine(app, "pos1")).FullName;
            var pos2 = Directory.CreateDirectory(Path.Combine(app, "pos2")).FullName;
            // This folder is never created, so it stands for a listed folder that is gone.
            var missing = Path.Combine(app, "gone");
            File.WriteAllText(Path.Combine(app, "EIServer", "cipeinet.dll"), "proxy-dll");
            // Only the proxy list names the missing folder, so the one expected log entry comes
            // from this list.
            File.WriteAllLines(Path.Combine(app, "EIServer", "ProxyLocation.txt"), new[] { pos1, pos2, missing });
            File.WriteAllText(Path.Combine(app, "CIPCMD", "CIPCMD.exe"), "cmd-exe");
            File.WriteAllLines(Path.Combine(app, "CIPCMD", "CIPCMDLocation.txt"), new[] { pos1, pos2 });

            RunProxyMover(app, app);

            foreach (var pos in new[] { pos1, pos2 })
            {
                Assert.Equal("proxy-dll", File.ReadAllText(Path.Combine(pos, "cipeinet.dll")));
                Assert.Equal("cmd-exe", File.ReadAllText(Path.Combine(pos, "CIPCMD.exe")));
            }
            var log = File.ReadAllText(Path.Combine(app, "ProxyMoveFileError.txt"));
            Assert.Contains(missing + " Directory not found", log);
        }

        [Fact]
        public void WithoutArgumentPrintsUsage()
        {
            var output = RunProxyMover(NewFolder());
            Assert.Contains("Please enter the base path of the Mivono application directory", output);
        }
    }
}
