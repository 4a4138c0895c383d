/*
 * Tests DocsFileEventJob.SyncFileEvent on single pending events, and the first-start scan of
 * DocsFileEvent. SignedIn gives a fresh database, a login to TestServer, server folder "1" and an
 * empty local root. Pending queues an event and reads it back, so the item carries its database
 * number. After each sync the test reads the event's moved log row with TestEnv.LogRow and checks
 * the stub server's storage.
 */
using DocsCloudSync.module;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DocsCloudSync.Tests
{
    public class DocsFileEventJobTests
    {
        /// <summary>
        /// A signed-in client backing up root into server folder "1"; the pending event as the job reads it.
        /// </summary>
        private static FileEvent Pending(string eventtype, string filetype, string root, string name, string oldname = "")
        {
            // Filepath is the root joined with the name, the old path is filled only when an old
            // name is given, and the event starts with status "N" and percent 0.
            DBSqlite.fInsertFileEvent(eventtype, filetype, root, name, Path.Combine(root, name), oldname, oldname == "" ? "" : Path.Combine(root, oldname), "N", 0, "");
            // Last takes the newest pending row, so the returned item carries the number the job
            // logs under.
            return DBSqlite.fSelectFileEvent("N").Last();
        }

        private static string SignedIn(TestServer server)
        {
            TestEnv.FirstStart();
            server.Login();
            // Server folder "1" must exist in storage so the job has a target folder.
            Directory.CreateDirectory(Path.Combine(server.Storage, "1"));
            Config.SetupServerFolderNo("1");
            return TestEnv.NewFolder();
        }

        [Fact]
        public void ACreatedFileIsUploadedInChunks()
        {
            using (TestServer server = new TestServer())
            {
                string root = SignedIn(server);
                Config.SetupUploadFileCnt("1");
                byte[] data = new byte[2 * 1024 * 1024 + 12345];
                // The fixed seed gives the same bytes on every run.
                new Random(7).NextBytes(data);
                File.WriteAllBytes(Path.Combine(root, "big.bin"), data);

                FileEvent item = Pending("Created", "file", root, "big.bin");
                List<int> progress = new List<int>();
                DocsFileEventJob.SyncFileEvent(item, x => progress.Add(x.Percent));

                // The file is just over 2 MiB, and the expected steps 33, 66 and 100 trace three
                // chunks for this size, followed by one more 100 report.
                Assert.Equal(new[] { 33, 66, 100, 100 }, progress);
                // The log row reads Status, Percent and Message, here "Y", 100 and the
                // normal-completion message.
                Assert.Equal("Y 100 정상", TestEnv.LogRow(item.Eventno));
                Assert.Empty(DBSqlite.fSelectFileEvent("N"));
                // The stored copy must match the local bytes exactly, so the chunks are joined in
                // order.
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(server.Storage, "1", "big.bin")));
            }
        }

        [Fact]
        public void ARenamedFileIsRenamedOnTheServer()
        {
            using (TestServer server = new TestServer())
            {
                string root = SignedIn(server);
                // The old file exists only on the server, so the rename needs no local file.
                File.WriteAllText(Path.Combine(server.Storage, "1", "old.txt"), "kept");

                FileEvent item = Pending("Renamed", "file", root, "new.txt", "old.txt");
                DocsFileEventJob.SyncFileEvent(item, x => { });

                Assert.StartsWith("Y", TestEnv.LogRow(item.Eventno));
                Assert.False(File.Exists(Path.Combine(server.Storage, "1", "old.txt")));
                Assert.Equal("kept", File.ReadAllText(Path.Combine(server.Storage, "1", "new.txt")));
            }
        }

        [Fact]
        public void ADeletedFileIsDeletedOnlyWithDeleteSync()
        {
            using (TestServer server = new TestServer())
            {
                string root = SignedIn(server);
                string stored = Path.Combine(server.Storage, "1", "gone.txt");
                File.WriteAllText(stored, "x");

                // With delete sync off, the event still ends as Y 100, but with the delete-sync
                // message, and the server file stays.
                Config.SetupEventSyncDelete(false);
                FileEvent kept = Pending("Deleted", "file", root, "gone.txt");
                DocsFileEventJob.SyncFileEvent(kept, x => { });
                Assert.True(File.Exists(stored));
                Assert.StartsWith("Y 100 삭제 동기화", TestEnv.LogRow(kept.Eventno));

                Config.SetupEventSyncDelete(true);
                // The same name is queued again as a new event with a new number, so it gets its
                // own log row.
                FileEvent deleted = Pending("Deleted", "file", root, "gone.txt");
                DocsFileEventJob.SyncFileEvent(deleted, x => { });
                Assert.False(File.Exists(stored));
                Assert.Equal("Y 100 정상", TestEnv.LogRow(deleted.Eventno));
            }
        }

        [Fact]
        public void AnUnknownKeyEndsTheEventWithTheServersMessage()
        {
            using (TestServer server = new TestServer())
            {
                string root = SignedIn(server);
                // The key is replaced after login, so the server rejects it. The event ends as E 0
                // with the server's own message, and nothing is uploaded.
                Config.AUTHKEY = "unknown-key";
                File.WriteAllText(Path.Combine(root, "a.txt"), "a");

                FileEvent item = Pending("Created", "file", root, "a.txt");
                DocsFileEventJob.SyncFileEvent(item, x => { });

                Assert.Equal("E 0 Session expired: sign in again.", TestEnv.LogRow(item.Eventno));
                Assert.False(File.Exists(Path.Combine(server.Storage, "1", "a.txt")));
            }
        }

        [Fact]
        public void TheFirstStartQueuesTheFilesAlreadyInTheFolderOnce()
        {
            TestEnv.FirstStart();
            // No server is needed here. The exe rule, the .tmp file and the empty e.txt check the
            // scan's filters, and sub/b.txt checks that it goes into subfolders.
            DBSqlite.fInsertEnableFileExt("exe");
            string root = TestEnv.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
            File.WriteAllText(Path.Combine(root, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(root, "c.exe"), "c");
            File.WriteAllText(Path.Combine(root, "d.tmp"), "d");
            File.WriteAllText(Path.Combine(root, "e.txt"), "");
            Config.SetupBackupFolderPath(root);

            DocsFileEvent fileEvent = new DocsFileEvent();
            fileEvent.SettingFolderWatcher(root);
            try
            {
                fileEvent.Start();
                // WaitFor gives up after about 10 s without failing, so a scan that never finishes
                // shows up in the asserts below.
                TestEnv.WaitFor(() => DocsFileEvent.IsRunning);
                var queued = DBSqlite.fSelectFileEvent("N");
                // The scan order is not fixed, so the names are sorted before comparing.
                Assert.Equal(new[] { "a.txt", "b.txt" }, queued.Select(x => x.Filename).OrderBy(x => x));
                Assert.All(queued, x => Assert.Equal("Created", x.Eventtype));
                Assert.NotEqual("", Config.BackupStartTime);

                fileEvent.Stop();
                fileEvent.Start();
                TestEnv.WaitFor(() => DocsFileEvent.IsRunning);
                // Restarting after a start time has been recorded must not queue the two files a
                // second time.
                Assert.Equal(2, DBSqlite.fSelectFileEvent("N").Count);
            }
            finally
            {
                // Clear runs in finally so the watcher stops even when an assert fails, since
                // later tests reuse the same database.
                fileEvent.Clear();
            }
        }
    }
}
