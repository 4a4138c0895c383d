/*
 * Tests DocsAPI calls against TestServer, an in-process stub server. Each server test first signs
 * in through TestServer.Login, which stores the user and key in Config the way the app does, and
 * then calls the API. GetFilterPath is pure path arithmetic, so it is tested without a server.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace DocsCloudSync.Tests
{
    public class DocsAPITests
    {
        [Fact]
        public void CheckSessionGivesTheUserOfALiveKeyOnly()
        {
            using (TestServer server = new TestServer())
            {
                TestEnv.FirstStart();
                string key = server.Login();

                DocsAPIResult live = DocsAPI.CheckSession(key);
                Assert.True(live.Success);
                // The reply echoes the user, the key and the server URL that the login stored.
                Assert.Equal("docsuser", live.Data["UserID"].ToString());
                Assert.Equal(key, live.Data["AuthKey"].ToString());
                Assert.Equal(server.Url, live.Data["url"].ToString());

                DocsAPIResult unknown = DocsAPI.CheckSession("unknown-key");
                Assert.False(unknown.Success);
                // An unknown key fails with the server's session-expired text. An empty key fails
                // with a different message.
                Assert.StartsWith("Session expired", unknown.Message);

                DocsAPIResult empty = DocsAPI.CheckSession("");
                Assert.False(empty.Success);
                Assert.Equal("세션 정보가 없습니다.", empty.Message);
            }
        }

        [Fact]
        public void SessionLogoutEndsTheKey()
        {
            using (TestServer server = new TestServer())
            {
                TestEnv.FirstStart();
                string key = server.Login();
                // Once logout succeeds, the same key no longer passes CheckSession.
                Assert.True(DocsAPI.SessionLogout(key).Success);
                Assert.False(DocsAPI.CheckSession(key).Success);
            }
        }

        [Fact]
        public void GetFolderListListsTheFoldersBelowTheServerFolder()
        {
            using (TestServer server = new TestServer())
            {
                TestEnv.FirstStart();
                server.Login();
                // The storage holds one folder per server folder number, and only "7" should be
                // listed; "8/other" must not appear.
                Directory.CreateDirectory(Path.Combine(server.Storage, "7", "plans", "2026"));
                Directory.CreateDirectory(Path.Combine(server.Storage, "7", "reports"));
                Directory.CreateDirectory(Path.Combine(server.Storage, "8", "other"));
                Config.SetupServerFolderNo("7");

                DocsAPIResult result = DocsAPI.GetFolderList();
                Assert.True(result.Success);
                // Each entry is a folder name and a path relative to the server folder, with
                // forward slashes, listed parent before child.
                Assert.Equal(new[] { "plans plans", "2026 plans/2026", "reports reports" },
                    result.Data.Select(x => x["FolderName"] + " " + x["FolderPath"]));

                // Storage has no folder "9", so the listing call reports failure.
                Config.SetupServerFolderNo("9");
                Assert.False(DocsAPI.GetFolderList().Success);
            }
        }

        [Fact]
        public void GetFilterPathGivesTheFolderBelowTheRoot()
        {
            // The result is the file's folder below the root, with a leading forward slash; a file
            // directly in the root gives "".
            Assert.Equal("/a/b", DocsAPI.GetFilterPath("C:\\Docs", "C:\\Docs\\a\\b\\f.txt"));
            Assert.Equal("", DocsAPI.GetFilterPath("C:\\Docs", "C:\\Docs\\f.txt"));
        }
    }
}
