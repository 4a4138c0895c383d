/*
 * Tests DBSqlite against a fresh database that TestEnv.FirstStart builds. They cover the
 * excluded-extension table, where default rows have DefaultYN 'Y' and user-added rows have 'N'.
 * They check that a reset clears events and the log but keeps the defaults. They also check the
 * display fields that the event list derives from each row.
 */
using System.Linq;
using Xunit;

namespace DocsCloudSync.Tests
{
    public class DBSqliteTests
    {
        [Fact]
        public void ExcludedExtensionsAreAddedListedAndRemoved()
        {
            TestEnv.FirstStart();
            // The default row is written by raw SQL with DefaultYN 'Y', while fInsertEnableFileExt
            // adds the 'N' rows that the list below returns.
            DBSqlite.fRunQuery("insert into tblenablefilext (Name,DefaultYN) values ('exe','Y')");
            Assert.True(DBSqlite.fInsertEnableFileExt("psd"));
            Assert.True(DBSqlite.fInsertEnableFileExt("mp4"));

            var added = DBSqlite.fSelectEnableFileExt("N");
            // The added names come back in insertion order, psd then mp4, and the 'Y' filter
            // returns only exe.
            Assert.Equal(new[] { "psd", "mp4" }, added.Select(x => x.Name));
            Assert.Equal(new[] { "exe" }, DBSqlite.fSelectEnableFileExt("Y").Select(x => x.Name));
            // With no filter the call returns plain names of both kinds: the default exe first,
            // then the added ones.
            Assert.Equal(new[] { "exe", "psd", "mp4" }, DBSqlite.fSelectEnableFileExt());

            // added[0] is psd, so deleting by its No leaves only mp4 among the 'N' rows.
            Assert.True(DBSqlite.fDeleteEnableFileExt(added[0].No));
            Assert.Equal(new[] { "mp4" }, DBSqlite.fSelectEnableFileExt("N").Select(x => x.Name));
        }

        [Fact]
        public void ResetKeepsTheDefaultExtensionsAndRestartsTheEventNumbers()
        {
            TestEnv.FirstStart();
            DBSqlite.fRunQuery("insert into tblenablefilext (Name,DefaultYN) values ('exe','Y')");
            DBSqlite.fInsertEnableFileExt("psd");
            DBSqlite.fInsertFileEvent("Created", "file", "/r", "a.txt", "/r/a.txt", "", "", "N", 0, "");
            DBSqlite.fInsertFileEvent("Created", "file", "/r", "b.txt", "/r/b.txt", "", "", "N", 0, "");
            // The last event is b.txt with number 2, and moving it creates log row 2, which the
            // reset must clear.
            Assert.True(DBSqlite.fMoveLogFileEvent(DBSqlite.fLastFileEvent().Eventno));

            DBSqlite.fResetDB();
            Assert.Equal(new[] { "exe" }, DBSqlite.fSelectEnableFileExt());
            Assert.Empty(DBSqlite.fSelectFileEvent("N"));
            // A missing log row 2 shows the reset also emptied tbllogfileevent.
            Assert.Null(TestEnv.LogRow(2));
            DBSqlite.fInsertFileEvent("Created", "file", "/r", "c.txt", "/r/c.txt", "", "", "N", 0, "");
            // The new event gets number 1 again, so the reset restarts the numbering rather than
            // only deleting rows.
            Assert.Equal(1, DBSqlite.fLastFileEvent().Eventno);
        }

        [Fact]
        public void EventListShowsTheTypeNameServerPathAndIcon()
        {
            TestEnv.FirstStart();
            Config.SetupServerFolderName("Backup");
            // The third argument "/r" is the root, and the later path is taken below it.
            DBSqlite.fInsertFileEvent("Renamed", "file", "/r", "Report.PDF", "/r/sub/Report.PDF", "old.pdf", "/r/sub/old.pdf", "N", 0, "");
            DBSqlite.fInsertFileEvent("Created", "folder", "/r", "sub", "/r/sub", "", "", "N", 0, "");

            var events = DBSqlite.fSelectFileEvent("N");
            Assert.Equal("이름변경", events[0].Eventtypename);
            // Backupfilepath is the server folder name plus the path below the root, with
            // backslashes: "/r/sub/Report.PDF" becomes "Backup\sub\Report.PDF".
            Assert.Equal(@"Backup\sub\Report.PDF", events[0].Backupfilepath);
            // The upper-case ".PDF" still maps to the red PDF icon.
            Assert.Equal(new[] { "FilePdfOutline", "red" }, new[] { events[0].FileIcon, events[0].FileIconColor });
            Assert.Equal("Folder", events[1].FileIcon);
        }
    }
}
