using Xunit;
using ZalraVex.Interface;

namespace HardwareLibrary.Tests
{
    // The device commands of the EI server: the pad the setup selects, loaded by the hub through
    // BritetecHAL from the Devices folder (here the MT30-S driver against the POSLink stand-in's
    // pretend terminal), and the commands EiManager passes to it.
    public class CommandsDevicesTests
    {
        static string Setup(string pinpads) =>
            "<Document Command=\"PinpadLoaded\"><Params Processor=\"MivoNoGateway\" LocationId=\"loc-1\" />" +
            "<Devices>" + pinpads + "</Devices></Document>";

        [Fact]
        public void The_setups_pad_is_loaded_through_BritetecHAL_and_the_device_commands_reach_it()
        {
            var ei = Hub.Ei;
            Assert.True(ei.LoadSetup(Setup("<Pinpads SelectedDevice=\"PAX MT30-S\"><MT30S CommType=\"TCP\" IP=\"127.0.0.1\" TCPPort=\"41900\" /></Pinpads>")));
            ei.PrepareDevices();
            var device = ei.TheDevice;
            Assert.Equal("ZalraVex.Mt30S.Mt30S", device?.GetType().FullName);
            Assert.Equal(SelectedPINPad.Mt30S, ei.TheSelectedPinPad);

            Assert.True(ei.PinpadLoaded());
            ei.Clear();
            ei.ResetPinpad();
            Assert.True(ei.ResultsFields.ResultStatus);
            Assert.Equal("OK", ei.ResultsFields.ResultMessage);
            ei.Clear();
            ei.DisplayText("HELLO");
            Assert.True(ei.ResultsFields.ResultStatus);
            Assert.Same(device, ei.TheDevice);

            // Changed pad settings (a terminal on no port) load the driver again.
            Assert.True(ei.LoadSetup(Setup("<Pinpads SelectedDevice=\"PAX MT30-S\"><MT30S CommType=\"UART\" /></Pinpads>")));
            ei.Clear();
            ei.DisplayText("HELLO");
            Assert.False(ei.ResultsFields.ResultStatus);
            Assert.NotSame(device, ei.TheDevice);

            // SetDevices: the devices the POS sends select a pad whose driver is not in Devices.
            var reply = ei.SetDevices("<Devices Command=\"SetDevices\"><Pinpads SelectedDevice=\"Clover\" /></Devices>");
            Assert.Contains("<Pinpads SelectedDevice=\"Clover\" />", reply);
            Assert.Null(ei.TheDevice);
            Assert.Equal(SelectedPINPad.Clover, ei.TheSelectedPinPad);
            ei.Clear();
            Assert.False(ei.PinpadLoaded());
            Assert.Equal("Unable to load device.", ei.ResultsFields.ResultMessage);
        }
    }
}
