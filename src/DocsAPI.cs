/*
 * Wraps the document server's HTTP API for the sync client. The public request methods build a
 * NameValueCollection of fields and hand it to POST, which adds the API name, version, role, auth
 * key, MAC address and server folder number, posts them as a form and turns the JSON reply into a
 * DocsAPIResult. Session calls use version 1, folder and file calls use ApiVersion, and local file
 * paths are first reduced by GetFilterPath to their folder part relative to the synced root. Some
 * methods only build URLs for the client to open, and GetClientVersion makes its own GET request.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DocsCloudSync
{
    class DocsAPI
    {
        public static string GetApiUrl()
        {
            return Config.GetUrl() + "/api";
        }
        public static DocsAPIResult CheckSession(string authkey)
        {
            // An empty key returns a failure without any network call, but a null key is not
            // caught here and is sent on to POST.
            if (authkey == "") return new DocsAPIResult(false, "세션 정보가 없습니다.");
            return POST("docs.session", "1", "check", authkey, new System.Collections.Specialized.NameValueCollection());
        }
        
        public static string GetLoginUrl()
        {
            // A plain GET URL with version 2 for the login page; it does not go through POST, so
            // ServerFolderNo is not added.
            return GetApiUrl() + "?api=docs.session&version=2&role=login&authkey="+Config.AUTHKEY+"&MacAddress="+DocsFunc.GetMacAddress();
        }
        public static string GetSeekerUrl()
        {
            // Uses the same ApiVersion as the folder and file calls, with the session key and MAC
            // address passed in the query string.
            return GetApiUrl() + "?api=docs.folder&version="+ApiVersion+"&role=seeker&authkey="+ Config.AUTHKEY+ "&MacAddress="+DocsFunc.GetMacAddress();
        }
        public static string GetClientHistoryUrl()
        {
            // Fixed address of the client history page, independent of the URL that Config
            // supplies.
            return "http://docs.cyrinex.com/view/client/history";
        }
        public static DocsAPIResult SessionLogout(string authkey)
        {
            if (authkey == "") return new DocsAPIResult(false, "세션 정보가 없습니다.");
            return POST("docs.session", "1", "logout", authkey, new System.Collections.Specialized.NameValueCollection());
        }
        /// <summary>
        /// Shared by the folder and file calls and by the seeker URL, so changing it changes all of
        /// them together.
        /// </summary>
        private static string ApiVersion = "3";
        public static DocsAPIResult GetFolderList()
        {
            return POST("docs.folder", ApiVersion, "list", Config.AUTHKEY, new System.Collections.Specialized.NameValueCollection());
        }
        /// <summary>
        /// The server receives the file name and its folder path relative to the root, not the full
        /// local path.
        /// </summary>
        public static DocsAPIResult FileCheck(string rootpath, string filename, string filepath)
        {
            filepath = DocsAPI.GetFilterPath(rootpath, filepath);
            System.Collections.Specialized.NameValueCollection array = new System.Collections.Specialized.NameValueCollection();
            array.Add("filename", filename);
            array.Add("filepath", filepath);
            return POST("docs.file", ApiVersion, "check", Config.AUTHKEY, array);
        }
        public static DocsAPIResult FileChangeName(string filetype, string rootpath, string filename, string oldfilename, string filepath, string oldfilepath)
        {
            // Both the new and the old path are reduced to their folder part relative to the same
            // root.
            filepath = DocsAPI.GetFilterPath(rootpath, filepath);
            oldfilepath = DocsAPI.GetFilterPath(rootpath, oldfilepath);
            System.Collections.Specialized.NameValueCollection array = new System.Collections.Specialized.NameValueCollection();
            array.Add("filetype", filetype);
            array.Add("filename", filename);
            array.Add("filepath", filepath);
            array.Add("oldfilename", oldfilename);
            array.Add("oldfilepath", oldfilepath);
            return POST("docs.file", ApiVersion, "changename", Config.AUTHKEY, array);
        }
        public static DocsAPIResult FileDelete(string filetype, string rootpath, string filename, string filepath)
        {
            filepath = DocsAPI.GetFilterPath(rootpath, filepath);
            System.Collections.Specialized.NameValueCollection array = new System.Collections.Specialized.NameValueCollection();
            array.Add("filetype", filetype);
            array.Add("filename", filename);
            array.Add("filepath", filepath);
            return POST("docs.file", ApiVersion, "delete", Config.AUTHKEY, array);
        }
        /// <summary>
        /// Sends one piece of a file: index and maxindex tell the server which piece this is,
        /// filedata is sent as given, and the relative folder path goes out under the key
        /// folderpath.
        /// </summary>
        public static DocsAPIResult FileUpload(string rootpath,string filename,string filepath, string createtime, string lastwritetime, string lastaccesstime,int index, int maxindex,string filedata)
        {
            filepath = DocsAPI.GetFilterPath(rootpath, filepath);
            System.Collections.Specialized.NameValueCollection array = new System.Collections.Specialized.NameValueCollection();
            array.Add("index", index.ToString());
            array.Add("maxindex", maxindex.ToString());
            array.Add("filedata", filedata);
            array.Add("filename",filename);
            array.Add("folderpath", filepath);
            array.Add("createtime", createtime);
            array.Add("lastwritetime", lastwritetime);
            array.Add("lastaccesstime", lastaccesstime);
            return POST("docs.file", ApiVersion, "upload", Config.AUTHKEY, array);
        }
        public static string GetClientVersion()
        {
            string api = "http://docs.cyrinex.com/openapi/client/version";
            string version = "unknown";
            using (var WebClient = new WebClient())
            {
                try
                {
                    WebClient.Encoding = System.Text.Encoding.UTF8;
                    // A network error, invalid JSON or a missing data token all end up in the
                    // empty catch, so the method returns "unknown" instead of throwing.
                    var jObject = JObject.Parse(WebClient.DownloadString(api));
                    version = jObject.SelectToken("data").ToString();
                }
                catch (Exception ex)
                {

                }
            }
            return version;
        }
        /***************************************************************************************************/
        private static DocsAPIResult POST(string api, string version, string role, string authkey, System.Collections.Specialized.NameValueCollection parameters)
        {
            string url = DocsAPI.GetApiUrl();
            // These fields are added to the collection passed in, so a collection reused for a
            // second call would carry two values for each key.
            parameters.Add("api", api);
            parameters.Add("version", version);
            parameters.Add("role", role);
            parameters.Add("authkey", authkey);
            parameters.Add("MacAddress", Config.Macaddress);
            parameters.Add("ServerFolderNo", Config.ServerFolderNo);
            if (url.Contains("https://"))
            {
                bool avail = false;

                // avail records whether the SecurityProtocolType enum defines Tls12 at all.
                foreach (System.Net.SecurityProtocolType protocolType in Enum.GetValues(typeof(System.Net.SecurityProtocolType)))
                {
                    // https://msdn.microsoft.com/ko-kr/library/system.net.securityprotocoltype(v=vs.110).aspx
                    if (protocolType == System.Net.SecurityProtocolType.Tls12)
                    {
                        avail = true;
                    }
                }

                if (!System.Net.ServicePointManager.SecurityProtocol.HasFlag(System.Net.SecurityProtocolType.Tls12))
                {
                    if (avail)
                    {
                        // ServicePointManager.SecurityProtocol is process-wide, so once Tls12 is
                        // enabled here it stays enabled for every later request.
                        System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;
                    }
                }
            }

            // Makes up to Config.REPAT_MAX_COUNT attempts, and only exceptions lead to another
            // try; a reply the server marks as failed returns at once.
            for (int i = 0; i < Config.REPAT_MAX_COUNT; i++)
            {
                using (var client = new WebClient())
                {
                    client.Encoding = System.Text.Encoding.UTF8;
                    try
                    {
                        byte[] responebytes = client.UploadValues(url, parameters);
                        string responsebody = Encoding.UTF8.GetString(responebytes);
                        var jObject = JObject.Parse(responsebody);
                        // A JSON false becomes "False" through ToString and is lowercased before
                        // the compare; a reply without a code token throws here and counts as a
                        // failed attempt.
                        if (jObject.SelectToken("code").ToString().ToLower() == "false")
                            return new DocsAPIResult(false, jObject.SelectToken("message").ToString());
                        if (jObject.SelectToken("data") == null)
                            return new DocsAPIResult(true, "정상");
                        // A successful reply carries the data token when the server sent one, and
                        // the overload above is used when it did not.
                        return new DocsAPIResult(true, "정상", jObject.SelectToken("data"));

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("error message : {0}", ex.Message);
                    }
                }
            }
            // Reached only when every attempt threw, or when REPAT_MAX_COUNT is zero or less and
            // no request was made.
            return new DocsAPIResult(false, "서버에 오류가 발생했습니다...");
        }
        public static string GetFilterPath(string rootpath, string filepath)
        {
            // Replace removes every case-sensitive occurrence of rootpath, and throws
            // ArgumentException if rootpath is empty.
            filepath = filepath.Replace(rootpath, "");
            //ROOT 폴더경로만 남게 마지막 항목 제거
            List<string> folders = filepath.Split('\\').ToList<string>();
            if(folders.Count != 0)
                folders.RemoveAt(folders.Count - 1);
            // With root C:\Docs, C:\Docs\a\b\x.txt becomes \a\b\x.txt, splits into "", a, b,
            // x.txt, loses x.txt and joins as /a/b; a file directly under the root gives an empty
            // string.
            return String.Join("/", folders);
        }
    }
}
