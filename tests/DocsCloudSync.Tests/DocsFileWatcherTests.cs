/*
 * Tests the watcher that DocsFileEvent sets up for a root folder. Changes made after
 * SettingFolderWatcher become pending events in the database. Files with excluded extensions, .tmp
 * files and empty files are expected to be dropped, and a folder rename is recorded with its old
 * name. The second test checks that a watcher cleared and set up again records new files.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DocsCloudSync.Tests
{
    public class DocsFileWatcherTests
    {
        [Fact]
        public void ChangesInTheWatchedFolderAreRecorded()
        {
            TestEnv.FirstStart();
            // The exe rule is what should make setup.exe drop out.
            DBSqlite.fInsertEnableFileExt("exe");
            string root = TestEnv.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "docs"));

            DocsFileEvent fileEvent = new DocsFileEvent();
            fileEvent.SettingFolderWatcher(root);
            try
            {
                File.WriteAllText(Path.Combine(root, "setup.exe"), "excluded");
                File.WriteAllText(Path.Combine(root, "work.tmp"), "temporary");
                File.WriteAllText(Path.Combine(root, "empty.txt"), "");
                File.WriteAllText(Path.Combine(root, "report.txt"), "report");
                Directory.Move(Path.Combine(root, "docs"), Path.Combine(root, "papers"));

                // The wait ends once report.txt and the folder both have events. The extra 500 ms
                // lets late events arrive, so the DoesNotContain check below also sees any wrongly
                // recorded file.
                TestEnv.WaitFor(() => DBSqlite.fSelectFileEvent("N").Count(x => x.Filename == "report.txt" || x.Filetype == "folder") >= 2);
                System.Threading.Thread.Sleep(500);
                var events = DBSqlite.fSelectFileEvent("N");

                var report = events.First(x => x.Filename == "report.txt");
                // Writing a new file can raise a create, a change or both, so either type is
                // accepted.
                Assert.Contains(report.Eventtype, new[] { "Created", "Changed" });
                Assert.Equal("file", report.Filetype);
                Assert.Equal(Path.Combine(root, "report.txt"), report.Filepath);
                Assert.Equal("N", report.Status);
                Assert.DoesNotContain(events, x => x.Filename == "setup.exe" || x.Filename == "work.tmp" || x.Filename == "empty.txt");

                // Single requires exactly one folder event, the rename, not a delete and create
                // pair.
                var folder = events.Single(x => x.Filetype == "folder");
                Assert.Equal("Renamed", folder.Eventtype);
                Assert.Equal("papers", folder.Filename);
                Assert.Equal("docs", folder.Oldfilename);
            }
            finally
            {
                fileEvent.Clear();
            }
        }

        [Fact]
        public void WatchingResumesAfterClear()
        {
            TestEnv.FirstStart();
            string root = TestEnv.NewFolder();

            DocsFileEvent fileEvent = new DocsFileEvent();
            fileEvent.SettingFolderWatcher(root);
            // Clear followed by a second SettingFolderWatcher on the same root must leave a
            // working watcher.
            fileEvent.Clear();
            fileEvent.SettingFolderWatcher(root);
            try
            {
                File.WriteAllText(Path.Combine(root, "again.txt"), "again");
                TestEnv.WaitFor(() => DBSqlite.fSelectFileEvent("N").Any(x => x.Filename == "again.txt"));
                Assert.Contains(DBSqlite.fSelectFileEvent("N"), x => x.Filename == "again.txt");
            }
            finally
            {
                fileEvent.Clear();
            }
        }
    }
}
