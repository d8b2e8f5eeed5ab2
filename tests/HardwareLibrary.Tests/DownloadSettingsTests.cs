/*
 * Starts the local configuration service, stores a setup through the config client and checks two
 * lookups: the setup comes back by the key that addConfiguration returned, and an unknown key
 * yields an empty string. The service is stopped in finally, so a failing assert does not leave it
 * running.
 */
using System;
using Xunit;

namespace HardwareLibrary.Tests
{
    public class DownloadSettingsTests
    {
        [Fact]
        public void The_config_client_gets_the_setup_stored_under_a_key_and_nothing_for_an_unknown_key()
        {
            var service = new ConfigService.ConfigServiceHost();
            service.Start(0);
            try
            {
                // Setup's Download Settings: the client as the EI server makes it, at the stand-in.
                var client = new mivoNoConfig.BRITETECConfigServer { Url = service.Url };
                var setup = Hub.Setup("Processor=\"MivoNoGateway\" LocationId=\"loc-7\"");
                // key starts null and is filled through the ref argument of addConfiguration; the
                // next assert checks that it was set.
                string key = null;
                client.addConfiguration("admin", "pw", "BRITETEC-EI", "1 Main St", "Shop", ref key, setup,
                    DateTime.Today.AddYears(1), "Admin", "1", "POS-1");
                Assert.False(string.IsNullOrEmpty(key));

                // The lookup uses other caller details than the store did, yet it returns the same
                // setup text.
                Assert.Equal(setup, client.getConfiguration(key, "BRITETEC-EI", Environment.MachineName + " / DLL 1"));
                // Setup reports an empty answer as "Invalid Configuration Key".
                Assert.Equal(string.Empty, client.getConfiguration("NO-SUCH-KEY", "BRITETEC-EI", "POS-1"));
            }
            finally
            {
                service.Stop();
            }
        }
    }
}
