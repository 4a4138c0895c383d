/*
 * These xUnit tests drive the static Config settings through their setters and LoadConfiguration
 * and check the values read back. They also check DocsFunc's startup registry entry. Each Config
 * test first calls TestEnv.FirstStart and then compares values before and after a reload. A
 * setting that was changed only in memory and not stored would therefore fail the checks made
 * after the reload.
 */
using Microsoft.Win32;
using System;
using Xunit;

namespace DocsCloudSync.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void FirstStartGivesTheDefaultsAndKeepsTheLogin()
        {
            TestEnv.FirstStart();
            Assert.Equal("", Config.SyncFolderPath);
            Assert.Equal(3, Config.REPAT_MAX_COUNT);
            Assert.Equal(5, Config.UPLOAD_FILE_COUNT); // stored 10, capped on load
            Assert.Equal(10.0, Config.WindowTransparency);
            Assert.Equal("Y", Config.FileEventState);
            Assert.Equal("N", Config.EventSyncDelete);
            Assert.Equal("Y", Config.AutoDislplyWindow);
            // No login has been stored yet at this point, so the key reads as empty.
            Assert.Equal("", Config.GetLoginKey());

            Config.Login("docsuser", "name", "jicwi", "org", "corp", "mail", "key-1", "http://localhost:1");
            // The reload shows that Login's values are stored, not only kept in memory.
            Config.LoadConfiguration();
            Assert.Equal("key-1", Config.GetLoginKey());
            Assert.Equal("http://localhost:1", Config.GetUrl());
        }

        [Fact]
        public void SettingsAreKeptAcrossAReloadAndNonNumbersRefused()
        {
            TestEnv.FirstStart();
            Assert.True(Config.SetupRepeatMaxCount("4"));
            Assert.True(Config.SetupUploadFileCnt("2"));
            Assert.True(Config.SetupWindowTransparency("7"));
            Config.SetupFileEventState(false);
            Config.SetupEventSyncDelete(true);
            Config.SetupAutoDislplayWindow(false);
            Config.SetupBackupFolderPath("/data/backup");
            // Non-numeric or empty text makes these setters return false. The checks after the
            // reload show that the earlier valid values 4, 2 and 7 were not overwritten.
            Assert.False(Config.SetupRepeatMaxCount("four"));
            Assert.False(Config.SetupUploadFileCnt(""));
            Assert.False(Config.SetupWindowTransparency("x"));

            Config.LoadConfiguration();
            Assert.Equal(4, Config.REPAT_MAX_COUNT);
            Assert.Equal(2, Config.UPLOAD_FILE_COUNT);
            Assert.Equal(7.0, Config.WindowTransparency);
            Assert.Equal("N", Config.FileEventState);
            Assert.Equal("Y", Config.EventSyncDelete);
            Assert.Equal("N", Config.AutoDislplyWindow);
            Assert.Equal("/data/backup", Config.SyncFolderPath);
        }

        [Fact]
        public void SettingsAreClampedIntoTheirRanges()
        {
            TestEnv.FirstStart();
            // Out-of-range input is clamped rather than refused. Upload count and repeat count end
            // up within 1 to 5, and transparency within 1 to 10.
            Config.SetupUploadFileCnt("0");
            Assert.Equal(1, Config.UPLOAD_FILE_COUNT);
            Config.SetupUploadFileCnt("9");
            Assert.Equal(5, Config.UPLOAD_FILE_COUNT);
            Config.SetupRepeatMaxCount("0");
            Assert.Equal(1, Config.REPAT_MAX_COUNT);
            Config.SetupRepeatMaxCount("8");
            Assert.Equal(5, Config.REPAT_MAX_COUNT);
            Config.SetupWindowTransparency("-2");
            Assert.Equal(1.0, Config.WindowTransparency);
            Config.SetupWindowTransparency("12");
            Assert.Equal(10.0, Config.WindowTransparency);

            // Set again just before a reload, to check that the value read back is still 1.
            Config.SetupUploadFileCnt("0");
            Config.LoadConfiguration();
            Assert.Equal(1, Config.UPLOAD_FILE_COUNT);
        }

        [Fact]
        public void ANewBackupFolderClearsTheBackupTimes()
        {
            TestEnv.FirstStart();
            // Both times are set first, so the empty values after the reload can only come from
            // changing the folder.
            Config.SetupBackupStartTime();
            Config.SetupBackupStopTime();
            Config.SetupBackupFolderPath("/data/other");
            Config.LoadConfiguration();
            Assert.Equal("", Config.BackupStartTime);
            Assert.Equal("", Config.BackupStopTime);
        }

        [Fact]
        public void TheUpdateNoticeFlagIsReadBackFromConfigIni()
        {
            TestEnv.FirstStart();
            Assert.Equal("uncheck", Config.NotificationViewStatus);
            Config.SettingNotification("check");
            Config.LoadConfiguration();
            Assert.Equal("check", Config.NotificationViewStatus);
        }

        [Fact]
        public void TheStartupEntryIsSetAndRemoved()
        {
            // Makes sure the Run key exists under HKLM before the startup calls; this test does
            // not call FirstStart.
            Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run").Close();
            // Removes any leftover entry first, so the assertions do not depend on earlier runs.
            DocsFunc.SetStartup(Config.APPNAME, false);
            Assert.False(DocsFunc.IsStartup(Config.APPNAME));

            DocsFunc.SetStartup(Config.APPNAME, true);
            Assert.True(DocsFunc.IsStartup(Config.APPNAME));
            // The stored value is the app folder joined directly with DocsCloudSync.exe, which
            // relies on BaseDirectory ending with a separator.
            using (RegistryKey run = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"))
                Assert.Equal(AppDomain.CurrentDomain.BaseDirectory + "DocsCloudSync.exe", run.GetValue(Config.APPNAME));

            DocsFunc.SetStartup(Config.APPNAME, false);
            Assert.False(DocsFunc.IsStartup(Config.APPNAME));
        }
    }
}
