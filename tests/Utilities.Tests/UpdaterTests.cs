using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Messaging;
using VtsService;
using Xunit;

namespace Utilities.Tests
{
    // The updater's jobs through 007 and 010 against the VTS stand-in, with the install records of
    // one location under the updater folder.
    public class UpdaterTests : IDisposable
    {
        const string Loc = "loc-1";
        readonly VtsServiceHost _vts = new VtsServiceHost();
        readonly string _computerId;
        /// <summary>
        /// Resolved to a full path when the fixture is built, so later changes of the current
        /// directory do not move it.
        /// </summary>
        readonly string _updaterDir = Path.GetFullPath(Strings.UpdaterDirectory);
        readonly string _installRoot = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The same installer bytes serve every software version the tests register.
        /// </summary>
        readonly byte[] _installer = File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(typeof(UpdaterTests).Assembly.Location), "FakeInstaller.exe"));
        readonly List<object> _messages = new List<object>();

        public UpdaterTests()
        {
            _vts.Start(0);
            var port = _vts.Port;
            _vts.AddLocation(Loc, "Store 1");
            _computerId = _vts.AddComputer(Loc, "POS1").ComputerId;
            SetAppSetting("Debug", "true");
            SetAppSetting("VTSServiceUrl", _vts.BaseUrl.TrimEnd('/'));

            // Cleared first, so location folders left by an earlier run cannot make GetLocationIds
            // return more than loc-1.
            if (Directory.Exists(_updaterDir))
                Directory.Delete(_updaterDir, true);
            Directory.CreateDirectory(Path.Combine(_updaterDir, Loc));
            File.WriteAllText(Path.Combine(_updaterDir, Loc, "Computer.txt"), _computerId + Environment.NewLine);
            foreach (var app in new[] { "AppA", "AppB" })
            {
                Directory.CreateDirectory(Path.Combine(_installRoot, app));
                File.WriteAllText(Path.Combine(_installRoot, app, "version.txt"), "1.0");
                // Each record gives the name, current version 1.0 and the install folder, which
                // CheckForUpdates hands back as AssemblyToUpdate.Location.
                File.WriteAllText(Path.Combine(_updaterDir, Loc, app + ".xml"),
                    "<Assembly><name>" + app + "</name><currentVersion>1.0</currentVersion><location>" + Path.Combine(_installRoot, app) +
                    "</location><lastUpdate>2024-01-01 10:00</lastUpdate></Assembly>");
            }
            // Set on this process, so processes it starts inherit the install root.
            Environment.SetEnvironmentVariable("FAKE_INSTALL_ROOT", _installRoot);
            // The tests later filter _messages by type for balloons and errors.
            MessageBus.Receive<object>(this, _messages.Add);
        }

        public void Dispose()
        {
            MessageBus.UnRegister(this);
            _vts.Stop();
            Directory.Delete(_updaterDir, true);
            Directory.Delete(_installRoot, true);
        }

        // xunit runs with -noappdomain, so the host's app.config is the runner's; the updater's own
        // settings are put into the configuration Mono has loaded.
        static void SetAppSetting(string key, string value)
        {
            // Reading AppSettings first makes the configuration system load, so the private field
            // read below is set.
            var unused = ConfigurationManager.AppSettings;
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var config = (System.Configuration.Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            // Removing first lets a key that is already present be replaced instead of added
            // twice.
            config.AppSettings.Settings.Remove(key);
            config.AppSettings.Settings.Add(key, value);
        }

        IList<SoftwareUpdate> Check()
        {
            // Single fails unless exactly one location folder exists.
            var loc = FileHelper.GetLocationIds().Single();
            Assert.Equal(Loc, loc);
            return UpdateHelper.CheckForUpdates(loc, FileHelper.GetAssemblies(loc));
        }

        [Fact]
        public void CheckForUpdatesListsOnlySoftwareWithAnotherVersion()
        {
            var a = _vts.AddSoftwareVersion("AppA", "2.0", "AppA_0.exe", _installer);
            // This is the same version as installed, so it must not be listed; only AppA's move
            // from 1.0 to 2.0 comes back.
            _vts.AddSoftwareVersion("appb", "1.0", "AppB_0.exe", _installer);

            var update = Assert.Single(Check());

            Assert.Equal(new[] { "AppA", "1.0", "2.0", a.DownloadUrl, a.SoftwareHash },
                new[] { update.Software, update.CurrentVersion, update.NextVersion, update.DownloadUrl, update.SoftwareHash });
            Assert.Equal(Path.Combine(_installRoot, "AppA"), update.AssemblyToUpdate.Location);
        }

        [Fact]
        public void DownloadKeepsOnlyInstallersWhoseSha1Matches()
        {
            _vts.AddSoftwareVersion("AppA", "2.0", "AppA_0.exe", _installer);
            // AppB gets a hash passed explicitly instead of one taken from the installer, and its
            // download must not be kept.
            _vts.AddSoftwareVersion("AppB", "2.0", "AppB_0.exe", _installer, hash: "0000000000000000000000000000000000000000");

            FileHelper.DownloadUpdates(Check());

            Assert.Equal(_installer, File.ReadAllBytes(Strings.DownloadFolder + "AppA_0.exe"));
            Assert.False(File.Exists(Strings.DownloadFolder + "AppB_0.exe"));
        }

        [Fact]
        public void RunUpdatesInstallsAndRollsBackAFailedInstall()
        {
            _vts.AddSoftwareVersion("AppA", "2.0", "AppA_0.exe", _installer);
            _vts.AddSoftwareVersion("AppB", "2.0", "AppB_1.exe", _installer);

            UpdateHelper.RunUpdates(Check());

            // AppA's version file now holds its installer's base name, while AppB keeps 1.0 after
            // its install is rolled back.
            Assert.Equal("AppA_0", File.ReadAllText(Path.Combine(_installRoot, "AppA", "version.txt")));
            Assert.Equal("1.0", File.ReadAllText(Path.Combine(_installRoot, "AppB", "version.txt")));
            // Both working folders are gone afterwards, and the last balloon still reports
            // completion.
            Assert.False(Directory.Exists(Strings.BackupDirectory) || Directory.Exists(Strings.DownloadFolder));
            Assert.Equal("Update complete.", _messages.OfType<BalloonMessage>().Last().Message);
        }

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            var defaults = new UpdaterSettings();
            Assert.False(defaults.AutoUpdate);
            Assert.Equal(new TimeSpan(23, 30, 0), defaults.StartupTime.TimeOfDay);

            defaults.AutoUpdate = true;
            defaults.DisableNotifications = true;
            // 6.25 hours after midnight is 06:15, the time of day read back below.
            defaults.StartupTime = DateTime.Today.AddHours(6.25);
            defaults.LocationId = Loc;
            defaults.SaveSettings();

            var read = new UpdaterSettings();
            Assert.Equal(new object[] { true, true, new TimeSpan(6, 15, 0), Loc },
                new object[] { read.AutoUpdate, read.DisableNotifications, read.StartupTime.TimeOfDay, read.LocationId });
        }

        [Fact]
        public void TransactionLogAndAssemblyLogArePosted()
        {
            var log = VtsService.GetTransactionLog(_computerId);
            var result = VtsService.ReportAssemblies(log, Loc, FileHelper.GetAssemblies(Loc));

            Assert.False(result.IsQuarantined);
            var stored = _vts.Store.TransactionLogs.Single();
            Assert.Equal(log.TransactionLogId, (long)stored["TransactionLogId"]);
            Assert.Equal(Environment.MachineName, (string)stored["Name"]);
            Assert.True((bool)stored["AutoupdateDisabled"]);
            // Sorted, so the order in which the assemblies were posted does not matter.
            Assert.Equal(new[] { "AppA 1.0 loc-1", "AppB 1.0 loc-1" },
                _vts.Store.AssemblyLogs.Where(a => a.TransactionLogId == log.TransactionLogId)
                    .Select(a => a.SoftwareName + " " + a.CurrentVersion + " " + a.LID).OrderBy(s => s));
        }

        [Fact]
        public void QuarantinedComputerGetsNoUpdates()
        {
            _vts.AddSoftwareVersion("AppA", "2.0", "AppA_0.exe", _installer);
            // With the computer quarantined in the store, the check gives null and exactly one
            // error message naming Group 10.
            _vts.Store.Computers.Single().Quarantined = true;

            Assert.Null(Check());
            Assert.Contains("Group 10", _messages.OfType<ErrorMessage>().Single().Error);
        }

        [Fact]
        public void RefusedTransactionLogGivesNull()
        {
            Assert.Null(VtsService.GetTransactionLog("unknown-computer"));
        }
    }
}
