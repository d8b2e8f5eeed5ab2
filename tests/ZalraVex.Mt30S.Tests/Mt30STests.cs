using System;
using System.IO;
using System.Linq;
using System.Text;
using Messaging;
using Messaging.Messages;
using POSLink;
using Xunit;
using ZalraVex.Interface;
using static ZalraVex.Mt30S.Tests.Stand;

namespace ZalraVex.Mt30S.Tests
{
    // The MT30-S driver as the EI server loads and drives it, against the POSLink stand-in.
    public class Mt30STests : IClassFixture<Stand>
    {
        static string Serial => Ei.SerialNumberDeviceInfo.SerialNumber;

        [Fact]
        public void Connection_check_initialises_the_terminal_and_the_device_list_reads_the_driver()
        {
            var device = Load();
            Assert.True(device.CheckConnection());
            Assert.StartsWith("53", Serial);
            Assert.Equal("MT30", PaxDeviceSubTypes.CurrentPaxDeviceSubtype);
            Assert.Equal("1000" + Serial.Substring(2), ((IPax)device).GetVariable("MID"));
            Assert.Equal("PAX MT30-S", device.DeviceName);

            var info = BritetecHAL.BritetecHal.GetDeviceInfo(Path.Combine(Path.GetDirectoryName(typeof(Stand).Assembly.Location), "Devices", "ZalraVex.Mt30S.dll"));
            Assert.Equal("PAX MT30-S", info.DeviceName);
            Assert.Contains("pinpad", info.DeviceCapabilities.ToLower());
            Assert.Equal("ZalraVex.Mt30S.Mt30S", info.DeviceType);
            Assert.NotNull(info.DeviceImage);

            Assert.False(Load("CommType=\"UART\"").CheckConnection());
        }

        [Fact]
        public void Credit_sale_is_approved_with_the_customers_signature()
        {
            var device = Load();
            var sale = Run(device, TransTypes.CreditSale, 12.50m).Single();
            Assert.Equal("OK-PAX", sale.ResultTxt);
            Assert.Equal("APPROVED-PAX", sale.Message);
            Assert.Equal("1250", sale.ApprovedAmount);
            Assert.Equal($"{Serial} - 1", sale.RefNum);
            Assert.Equal("1111", sale.BogusAccountNum);
            Assert.Equal("127.0.0.1", sale.IPAddress);
            Assert.StartsWith("MT30:", sale.Signature);
            Assert.Contains("^", Encoding.UTF8.GetString(Convert.FromBase64String(sale.Signature.Substring(5))));
        }
    }
}
