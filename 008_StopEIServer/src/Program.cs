/*
 * Kills every running process named MivoNoEIServer and waits for each one to exit.
 */
namespace StopEIServer
{
    class Program
    {
        static void Main(string[] args)
        {
            System.Diagnostics.Process[] processesByName = System.Diagnostics.Process.GetProcessesByName("MivoNoEIServer");
            foreach (System.Diagnostics.Process p in processesByName)
            {
                p.Kill();
                // Kill returns before termination finishes, so this waits until the process has
                // actually ended.
                p.WaitForExit();
            }
        }
    }
}
