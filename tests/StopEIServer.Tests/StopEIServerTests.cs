/*
 * Starts the StopEIServer program under Mono and checks its exit code and its effect. With a copy
 * of sleep running under the server's process name, that process must end and no process by that
 * name may remain. With none running, the program must still exit with 0.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace StopEIServer.Tests
{
    public class StopEIServerTests
    {
        static int RunStopEIServer()
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(StopEIServerTests).Assembly.Location), "StopEIServer.exe");
            using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false }))
            {
                p.WaitForExit(60000);
                return p.ExitCode;
            }
        }

        [Fact]
        public void RunningEIServerIsStopped()
        {
            // A copy of sleep under the EI server's process name stands for the running server.
            var fake = Path.Combine(Path.GetTempPath(), "MivoNoEIServer");
            // Overwriting lets a copy left by an earlier run be replaced.
            File.Copy("/bin/sleep", fake, true);
            Process.Start("chmod", "+x " + fake).WaitForExit();
            var server = Process.Start(new ProcessStartInfo(fake, "300") { UseShellExecute = false });
            try
            {
                Assert.Equal(0, RunStopEIServer());
                Assert.True(server.WaitForExit(10000));
                Assert.Empty(Process.GetProcessesByName("MivoNoEIServer"));
            }
            finally
            {
                // A server still running after a failed assertion is killed, so it cannot outlive
                // the test by its 300 seconds.
                if (!server.HasExited) server.Kill();
            }
        }

        [Fact]
        public void NothingRunningExitsCleanly()
        {
            Assert.Equal(0, RunStopEIServer());
        }
    }
}
