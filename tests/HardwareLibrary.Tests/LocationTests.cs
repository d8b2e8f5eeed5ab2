/*
 * Each test gets its own VTS host, because xUnit constructs the class once per test, and
 * StaticMethods is pointed at it. The tests check how the hub finds a location by source key,
 * registers and caches the computer id, assigns IP devices and downloads a device image. The
 * location folder under the updater directory is deleted before and after each test, so a
 * Computer.txt left by an earlier run cannot supply the id.
 */
using System;
using System.IO;
using System.Linq;
using VtsService;
using Xunit;
using ZalraVex.Interface;

namespace HardwareLibrary.Tests
{
    // The location and computer ids through VTS (the stand-in) and the updater's Computer.txt.
    public class LocationTests : IDisposable
    {
        const string Loc = "loc-vts";
        readonly VtsServiceHost _vts = new VtsServiceHost();
        readonly string _locationFolder = Path.Combine(global::Utilities.Strings.UpdaterDirectory, Loc);

        public LocationTests()
        {
            // Port 0 is passed to Start, and the port is read back only afterwards to build the
            // URL.
            _vts.Start(0);
            var port = _vts.Port;
            _vts.AddLocation(Loc, "Store 9", sourceKey: "SK-9");
            StaticMethods.VtsLocalhostApiUrl = "http://127.0.0.1:" + port;
            if (Directory.Exists(_locationFolder)) Directory.Delete(_locationFolder, true);
        }

        public void Dispose()
        {
            _vts.Stop();
            if (Directory.Exists(_locationFolder)) Directory.Delete(_locationFolder, true);
        }

        [Fact]
        public void Location_is_found_by_source_key_and_the_computer_registered_once()
        {
            var ei = Hub.Ei;
            Assert.True(ei.LoadSetup(Hub.Setup("Processor=\"MivoNo.net\" ReportingEndpoint=\"Localhostapi\" UserName=\"" + Hatzfana.hatzfen("SK-9") + "\"")));
            // The setup has no LocationId, so GetLocationId has to find the location through the
            // encoded source key SK-9.
            Assert.Equal("", ei.ConfigFields.LocationId);

            var locationId = ei.GetLocationId(false);
            Assert.Equal(Loc, locationId);
            var computerId = ei.GetComputerId(locationId);
            Assert.False(string.IsNullOrEmpty(computerId));
            // Asking a second time returns the same id. The computer is registered only once;
            // after that the id comes from the config fields and from the location's file.
            Assert.Equal(computerId, ei.GetComputerId(locationId));
            Assert.Equal(computerId, ei.ConfigFields.ComputerId);
            Assert.Equal(computerId, global::Utilities.FileHelper.GetComputerId(Loc));

            ei.SetLocationId(locationId);
            Assert.True(ei.ValidateComputerId());
            // Validation fails as soon as the location differs from the one the id was registered
            // under.
            ei.SetLocationId("loc-other");
            Assert.False(ei.ValidateComputerId());
        }

        [Fact]
        public void Computer_is_given_one_of_the_locations_ip_devices()
        {
            Assert.True(Hub.Ei.LoadSetup(Hub.Setup("Processor=\"MivoNo.net\" ReportingEndpoint=\"Localhostapi\"")));
            var computer = _vts.AddComputer(Loc, "PC-1");
            // A device at another location is added so that the location filter is tested: only
            // Lane 1 may be listed.
            _vts.AddIpDevice("loc-other", "Back office", "127.0.0.1", 9100);
            var device = _vts.AddIpDevice(Loc, "Lane 1", "127.0.0.1", 9000);
            var requests = new IpDeviceRequests(Hub.Ei);

            Assert.Equal(new[] { "Lane 1" }, requests.GetIpDevicesForLocation(Loc).Select(d => d.Name));
            // No device is linked to the computer until SetDeviceForComputer runs.
            Assert.Null(requests.GetIpDeviceForComputer(computer.ComputerId));
            requests.SetDeviceForComputer(computer.ComputerId, device.ID);
            Assert.Equal(9000, requests.GetIpDeviceForComputer(computer.ComputerId).Port);
        }

        [Fact]
        public void Device_idle_image_is_downloaded_for_the_location_and_none_for_another_device()
        {
            using (var bitmap = new System.Drawing.Bitmap(4, 3))
            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
                // The image is stored under "<location>/<device>.bmp" in the host's file store.
                // The 4×3 bitmap lets the width check confirm that the right file came back.
                _vts.Store.Files[Loc + "/MT30S.bmp"] = stream.ToArray();
            }
            using (var image = VtsUpdate.GetMt30Image(Loc, "MT30S", eReportingEndpoint.Localhostapi))
                Assert.Equal(4, image.Width);
            // No file exists for S300, so GetMt30Image returns null.
            Assert.Null(VtsUpdate.GetMt30Image(Loc, "S300", eReportingEndpoint.Localhostapi));
        }
    }
}
