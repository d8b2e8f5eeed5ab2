/*
 * Checks that the wrapper takes its folder from the Path value of a key in the 32-bit view of the
 * local machine registry, and gets null once that key is gone.
 */
using Microsoft.Win32;
using Xunit;

namespace belroro.Tests
{
    public class WebDriverLocationTests
    {
        const string Key = @"SOFTWARE\MivoNo\MivoNo WebDriver";

        [Fact]
        public void WebDriver_location_comes_from_the_registry_value()
        {
            using (var machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                try
                {
                    using (var key = machine.CreateSubKey(Key))
                        key.SetValue("Path", @"C:\MivoNo\WebDriver\");
                    var wrapper = new AssBritetecWrapper();
                    wrapper.setLocation(null);
                    Assert.Equal(@"C:\MivoNo\WebDriver\", wrapper.location);
                    Assert.Equal("MivoNoWebDriver.exe", wrapper.getFilename());

                    // Deleted before the second setLocation, so the missing-key case is checked on
                    // the same wrapper.
                    machine.DeleteSubKeyTree(Key);
                    wrapper.setLocation(null);
                    Assert.Null(wrapper.location);
                }
                finally
                {
                    // Passing false keeps this from throwing when the key was already deleted
                    // above.
                    machine.DeleteSubKeyTree(Key, false);
                }
            }
        }
    }
}
