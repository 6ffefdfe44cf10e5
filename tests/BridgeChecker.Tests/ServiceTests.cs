/*
 * Installs the service through BCExamples.exe as an installer would, waits until
 * BridgeCheckerservice is Running, then checks the database, shortcuts, log and service behaviour.
 * Each install deletes the database file first, so it builds a fresh one. Commands and a
 * stop-start cycle go through ServiceController. Uninstall runs against a copy of the install
 * folder, and Dispose stops a running service before the base cleanup.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Xunit;

namespace BridgeChecker.Tests
{
    public class ServiceTests : TestEnvironment
    {
        private const string WiFi = "Intel(R) Wireless-AC 9560 160MHz";
        private readonly ServiceController service = new ServiceController("BridgeCheckerservice");
        /// <summary>
        /// Shortcut paths come from the service's own desktop and start-menu helpers, so the tests
        /// look where install writes them.
        /// </summary>
        private readonly string desktop = Path.Combine(BridgeCheckerService.GetDesktopPath.GetSharedDesktop(), "Wireless on-off.lnk");
        private readonly string startMenu = Path.Combine(BridgeCheckerService.GetDesktopPath.GetCommonStartMenuFolderPath(), "Programs", "BridgeChecker", "BridgeChecker.lnk");

        /// <summary>
        /// Installs from the install folder as InstallUtil does and waits until the service runs.
        /// </summary>
        private string Install(string targetDir, string parameters = "")
        {
            File.Delete(BCDBUtils.pathOfDB);
            // Every install passes an empty LICENSE_KEY1, the whitelisted VPN adapter and
            // PRIMARY_DISABLE_ENABLE_SECONDARY=0; a caller's extra parameters go last and can add
            // further options.
            string output = RunProgram("BCExamples.exe", "install /TARGETDIR=" + targetDir + " /PASSWORD=secret /LICENSE_KEY1= /ADD_ICON=1 /ADD_BC_STARTMENU_ICON=1 "
                + "/WHITELIST_ADAPTER=\"Cisco AnyConnect VPN Virtual Miniport Adapter\" /PRIMARY_DISABLE_ENABLE_SECONDARY=0 " + parameters);
            // Later assertions read the service log and send commands, so the service has to be
            // running before Install returns.
            WaitFor(() => service.Status == ServiceControllerStatus.Running);
            return output;
        }

        private static string ServiceLog()
        {
            return File.ReadAllText(Path.Combine(DataFolder, "bclog.log"));
        }

        public override void Dispose()
        {
            if (service.Status == ServiceControllerStatus.Running)
            {
                service.Stop();
            }
            base.Dispose();
        }

        [Fact]
        public void InstallConfiguresTheDatabaseMakesShortcutsAndStartsTheService()
        {
            Install(InstallDir, "/LICENSE_KEY=");

            Assert.Equal(Hash("secret"), BCDBUtils.GetAppPassword());
            Assert.Equal("0", Rule(BCConstants.RULE_PRIMARY_DISABLE_ENABLE_SECONDARY));
            Assert.Equal("1", Rule(BCConstants.RULE_PRIMARY_DISABLE_LEAVE_SECONDARY_AS_IS));
            Assert.Equal("Cisco AnyConnect VPN Virtual Miniport Adapter", Scalar("select * from WhiteListedAdaptersTable"));
            // Install stores all seven of the machine's adapters in the system adapter list and
            // sets SwitchApp's standalone value to 1.
            Assert.Equal(7, BCDBUtils.GetSystemNetworkAdapters().Count);
            Assert.Equal("1", Scalar("select standalone from SwitchApp"));
            Assert.Contains("TargetPath=" + InstallDir, File.ReadAllText(desktop));
            Assert.True(File.Exists(startMenu));
            Assert.Contains("BridgeCheckerService: started", ServiceLog());
        }

        [Fact]
        public void InstallStoresOptionsAsOneOrZeroKeepsThePasswordFilePathEncryptedAndRegistersTheAssembly()
        {
            File.WriteAllText(Path.Combine(TempDir, "password.txt"), Hash("fromshare") + "\n");
            string tools = Path.Combine(TempDir, "tools");
            Directory.CreateDirectory(tools);
            string regasm = Path.Combine(tools, "regasm");
            // A shell script named regasm, put first on PATH, writes its arguments to regasm.args,
            // so the test can see how install calls it.
            File.WriteAllText(regasm, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(TempDir, "regasm.args") + "\"\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + regasm + "\"").WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", tools + ":" + path);
            try
            {
                // RELEASE_IP_ADDRESS=false must be stored as 0. The network password after the
                // path must not appear in inputparams.txt, yet the password file on the path is
                // still read.
                Install(InstallDir, "/LICENSE_KEY= /RELEASE_IP_ADDRESS=false /PASSWORD_FILE_PATH=" + Path.Combine(TempDir, "password.txt") + ",OFFICE#admin,netsecret");
            }
            finally
            {
                // PATH goes back to its old value even when install throws, so later tests see the
                // original search path.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Equal("0", Rule(BCConstants.RELEASE_IP_ADDRESS_BEFOR_DISABLE_ADAPTER));
            Assert.Equal(Hash("fromshare"), BCDBUtils.GetAppPassword());
            Assert.DoesNotContain("netsecret", File.ReadAllText(Path.Combine(DataFolder, "inputparams.txt")));
            Assert.Contains("system.management.instrumentation.dll clean", File.ReadAllText(Path.Combine(TempDir, "regasm.args")));
        }

        [Fact]
        public void InstallWithALicenceKeyLogsTheRefusal()
        {
            Install(InstallDir, "/LICENSE_KEY=ABCD-EFGH");

            // The refused key's message is logged in install.log, and the key is not kept in the
            // settings.
            Assert.Contains("activation failed reason [Invalid product key.]", File.ReadAllText(Path.Combine(DataFolder, "install.log")));
            Assert.Equal("", BCDBUtils.GetAppSettingsFor(BCConstants.LICENSE_KEY));
        }

        [Fact]
        public void CommandReachesTheRunningService()
        {
            Install(InstallDir, "/LICENSE_KEY=");

            service.ExecuteCommand((int)BridgeCheckerServiceCommands.UPDATE_LATEST_SETTINGS);
            // Two commands are sent, one from the enum and one as a bare number, and the log must
            // show both reloads.
            service.ExecuteCommand(143);

            Assert.Contains("BridgeCheckerService: reloaded settings and logging level", ServiceLog());
            Assert.Contains("BridgeCheckerService: reloaded the predefined adapter list", ServiceLog());
        }

        [Fact]
        public void RestartedServiceKeepsTheStoredAdaptersAndAddsANewOne()
        {
            Install(InstallDir, "/LICENSE_KEY=");
            // The WiFi adapter is set to Disable while the service is installed. The service is
            // then stopped and a new adapter plugged in. After the restart, the stored category
            // survives and the new adapter is added as Primary.
            new BCDBUtils().ExecuteUpdateQuery("update BC_SYSTEM_ADAPTER_LIST set AdapterCategory='Disable' where AdapterName=?", WiFi);
            service.Stop();
            Assert.Equal(ServiceControllerStatus.Stopped, service.Status);
            PlugInAdapter("ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter", "8");

            service.Start();
            WaitFor(() => service.Status == ServiceControllerStatus.Running);

            Assert.Equal("Primary", Category("ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter"));
            Assert.Equal("Disable", Category(WiFi));
        }

        [Fact]
        public void UninstallRemovesTheServiceAndWhatTheInstallMade()
        {
            // Install and uninstall use a copy of the install folder, so uninstall deletes that
            // copy and not the folder every other test installs from.
            string targetDir = Path.Combine(TempDir, "install");
            Directory.CreateDirectory(targetDir);
            foreach (string file in Directory.GetFiles(InstallDir))
            {
                File.Copy(file, Path.Combine(targetDir, Path.GetFileName(file)));
            }
            Install(targetDir, "/LICENSE_KEY=");

            RunProgram("BCExamples.exe", "uninstall /TARGETDIR=" + targetDir);

            Assert.Equal(ServiceControllerStatus.Stopped, service.Status);
            // Start throws InvalidOperationException once uninstall has removed the service.
            Assert.Throws<InvalidOperationException>(() => service.Start());
            Assert.False(Directory.Exists(targetDir));
            Assert.False(Directory.Exists(DataFolder));
            Assert.False(File.Exists(desktop));
            Assert.False(File.Exists(startMenu));
        }
    }
}
