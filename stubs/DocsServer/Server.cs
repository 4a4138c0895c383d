// Small working replacement for the DocsCloud server, which cannot be had here. It answers the
// client's POST /api calls (session check and logout, folder list, file check, chunked upload,
// rename, delete) on files under a storage folder, and the GET pages that the client loads (login
// server, login, folder seeker, update notice, client version, home page) with the JSON that the
// real pages post to the client. Sign-in and the folder picker are plain stand-ins: the login page
// issues a new key for the one user of user.json, the seeker picks the first server folder.
// The server folders are the folders directly under the storage folder; a folder's name is its
// number and its name.
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace DocsServer
{
    public class Server
    {
        private HttpListener listener = new HttpListener();
        private string storage;
        private string clientVersion;
        private JObject user;
        private HashSet<string> keys = new HashSet<string>();
        private Thread thread;

        public Server(string prefix, string storage, string clientVersion)
        {
            listener.Prefixes.Add(prefix);
            this.storage = Path.GetFullPath(storage);
            this.clientVersion = clientVersion;
            string dir = Path.GetDirectoryName(typeof(Server).Assembly.Location);
            user = JObject.Parse(File.ReadAllText(Path.Combine(dir, "user.json"), Encoding.UTF8));
        }

        public void Start()
        {
            Directory.CreateDirectory(storage);
            listener.Start();
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Run()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Handle(ctx);
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string path = req.Url.AbsolutePath.TrimEnd('/');
            string baseUrl = req.Url.GetLeftPart(UriPartial.Authority);
            NameValueCollection query = req.QueryString;
            JObject reply;
            try
            {
                if (req.HttpMethod == "POST" && path == "/api")
                {
                    using (StreamReader reader = new StreamReader(req.InputStream, Encoding.UTF8))
                        reply = Api(HttpUtility.ParseQueryString(reader.ReadToEnd()), baseUrl);
                }
                else if (path == "/api" && query["api"] == "docs.folder" && query["role"] == "seeker")
                    reply = Seeker();
                else if (path == "/api" && query["api"] == "docs.session" && query["role"] == "login")
                {
                    Write(ctx, 200, "text/html", "<html><body><h1>DocsCloud</h1><p>" + HttpUtility.HtmlEncode(user["UserName"] + " " + user["JicwiName"] + " (" + user["Email"] + ")") + "</p></body></html>");
                    return;
                }
                else if (path == "/view/client/server")
                    reply = new JObject { ["url"] = baseUrl };
                else if (path == "/view/login")
                    reply = new JObject { ["code"] = true, ["data"] = User(NewKey(), baseUrl) };
                else if (path == "/view/client/history")
                    reply = new JObject { ["notice"] = "No new update notice." };
                else if (path == "/openapi/client/version")
                    reply = new JObject { ["data"] = clientVersion };
                else
                {
                    Write(ctx, 404, "text/plain", "not found");
                    return;
                }
            }
            catch (Exception ex)
            {
                reply = Fail(ex.Message);
            }
            Write(ctx, 200, "application/json", reply.ToString());
        }

        private JObject Api(NameValueCollection f, string baseUrl)
        {
            string api = f["api"], role = f["role"], key = f["authkey"] ?? "";
            bool live;
            lock (keys)
            {
                if (api == "docs.session" && role == "logout")
                {
                    keys.Remove(key);
                    return Ok(null);
                }
                live = keys.Contains(key);
            }
            if (!live) return Fail("Session expired: sign in again.");
            if (api == "docs.session" && role == "check") return Ok(User(key, baseUrl));

            string no = f["ServerFolderNo"] ?? "";
            string folder = Path.Combine(storage, no);
            if (no == "" || no == "." || no == ".." || no.IndexOfAny(new[] { '/', '\\' }) >= 0 || !Directory.Exists(folder))
                return Fail("Server folder '" + no + "' not found.");

            if (api == "docs.folder" && role == "list")
                return Ok(new JArray(Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderBy(d => d)
                    .Select(d => new JObject { ["FolderName"] = Path.GetFileName(d), ["FolderPath"] = d.Substring(folder.Length + 1).Replace('\\', '/') })));
            if (api != "docs.file") return Fail("Unknown api '" + api + "'.");

            string target = Target(folder, role == "upload" ? f["folderpath"] : f["filepath"], f["filename"]);
            switch (role)
            {
                case "check":
                    return Ok(null);
                case "upload":
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    byte[] data = Convert.FromBase64String(f["filedata"] ?? "");
                    using (FileStream stream = new FileStream(target, f["index"] == "1" ? FileMode.Create : FileMode.Append))
                        stream.Write(data, 0, data.Length);
                    DateTime time;
                    if (f["index"] == f["maxindex"] && DateTime.TryParse(f["lastwritetime"], out time))
                        File.SetLastWriteTime(target, time);
                    return Ok(null);
                case "changename":
                    string old = Target(folder, f["oldfilepath"], f["oldfilename"]);
                    if (f["filetype"] == "folder")
                        Directory.Move(old, target);
                    else
                        File.Move(old, target);
                    return Ok(null);
                case "delete":
                    if (f["filetype"] == "folder")
                        Directory.Delete(target, true);
                    else if (File.Exists(target))
                        File.Delete(target);
                    else
                        return Fail("File '" + f["filename"] + "' not found.");
                    return Ok(null);
            }
            return Fail("Unknown role '" + role + "'.");
        }

        /// <summary>
        /// folder / path ('/'-separated, relative) / name, refused when it leaves the server folder.
        /// </summary>
        private static string Target(string folder, string path, string name)
        {
            string full = Path.GetFullPath(Path.Combine(folder, (path ?? "").Trim('/'), name ?? ""));
            if (!full.StartsWith(folder + Path.DirectorySeparatorChar))
                throw new ArgumentException("Path '" + path + "/" + name + "' is outside the server folder.");
            return full;
        }

        private JObject Seeker()
        {
            string first = Directory.GetDirectories(storage).Select(Path.GetFileName).OrderBy(n => n).FirstOrDefault();
            return first == null ? new JObject() : new JObject { ["key"] = first, ["path"] = first };
        }

        private string NewKey()
        {
            string key = Guid.NewGuid().ToString("N");
            lock (keys) keys.Add(key);
            return key;
        }

        private JObject User(string key, string baseUrl)
        {
            JObject data = (JObject)user.DeepClone();
            data["AuthKey"] = key;
            data["url"] = baseUrl;
            return data;
        }

        private static JObject Ok(JToken data)
        {
            JObject reply = new JObject { ["code"] = true, ["message"] = "OK" };
            if (data != null) reply["data"] = data;
            return reply;
        }

        private static JObject Fail(string message)
        {
            return new JObject { ["code"] = false, ["message"] = message };
        }

        private static void Write(HttpListenerContext ctx, int status, string type, string body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
