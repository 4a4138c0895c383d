/*
 * Shared test helpers. TestEnv resets the database and config for a first start, makes fresh temp
 * folders, polls a condition and reads moved event rows. TestServer runs the stub DocsServer on a
 * free loopback port with its own storage, and signs in as the client does. Tests call FirstStart
 * first, then Login when they need a server.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DocsCloudSync.Tests
{
    /// <summary>
    /// Config and DBSqlite keep their files beside the app: each test begins as a first start.
    /// </summary>
    static class TestEnv
    {
        public static void FirstStart()
        {
            // Clearing the pools releases pooled SQLite connections before the files beside the
            // app are deleted.
            SQLiteConnection.ClearAllPools();
            // File.Delete does nothing when a file is missing, so the very first test also works.
            // fCreateDB and LoadConfiguration then rebuild both.
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "Dll/dev");
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "config.ini");
            DBSqlite.fCreateDB();
            Config.LoadConfiguration();
        }

        public static string NewFolder()
        {
            // The GUID in "N" format keeps each folder unique; the folders are not removed
            // afterwards.
            string path = Path.Combine(Path.GetTempPath(), "docscloudsync-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // The condition is checked up to 100 times, 100 ms apart, about 10 s in all, and the
            // method returns silently on timeout.
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
        }

        /// <summary>
        /// Status, Percent and Message of an event moved to tbllogfileevent.
        /// </summary>
        public static string LogRow(int eventno)
        {
            using (SQLiteConnection conn = new SQLiteConnection(DBSqlite.fGetConnectionString()))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand("select Status, Percent, Message from tbllogfileevent where EventNo = @EventNo", conn);
                cmd.Parameters.AddWithValue("@EventNo", eventno);
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    return rdr.Read() ? rdr[0] + " " + rdr[1] + " " + rdr[2] : null;
            }
        }
    }

    /// <summary>
    /// stubs/DocsServer on 127.0.0.1 and a free port, with a storage folder of its own.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        private DocsServer.Server server;
        public string Url;
        public string Storage = TestEnv.NewFolder();

        public TestServer()
        {
            // Port 0 lets the OS pick a free port. The probe is stopped at once so the server can
            // bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            // The prefix ends with "/", and the server receives the client version from Config.
            server = new DocsServer.Server(Url + "/", Storage, Config.ClientVersion);
            server.Start();
        }

        /// <summary>
        /// Signs in as WebView does with the login page's reply; returns the key.
        /// </summary>
        public string Login()
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                // The login page is asked with the client's Macaddress, and its "data" object
                // holds the user fields and key.
                JToken data = JObject.Parse(client.DownloadString(Url + "/view/login?ma=" + Config.Macaddress)).SelectToken("data");
                // Config.Login stores these fields, so later DocsAPI calls use this key and URL.
                Config.Login(data["UserID"].ToString(), data["UserName"].ToString(), data["JicwiName"].ToString(), data["OrgName"].ToString(),
                    data["CorpCode"].ToString(), data["Email"].ToString(), data["AuthKey"].ToString(), data["url"].ToString());
                return data["AuthKey"].ToString();
            }
        }

        public void Dispose()
        {
            // Only the server is stopped; the storage folder stays on disk.
            server.Stop();
        }
    }
}
