/*
 * Holds the client's process-wide settings in public static fields and keeps them in step with two
 * stores: a settings table reached through DBSqlite, where each row has a numeric Id, and a
 * config.ini file beside the executable, read and written through kernel32 profile calls.
 * LoadConfiguration fills a cached row list and the fields from the table. The Setup methods clamp
 * or format a value, set its field and write the row through UpdateConfigruation. A row missing
 * from the cache is recreated from the built-in default list when first read. Login stores the
 * auth key and url in rows 16 and 17, and Logout resets every row and restarts the application.
 */
using DocsCloudSync.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace DocsCloudSync
{
    class Config
    {
        #region Global

        /// <summary>
        /// Stays null until Login builds it. Logout does not clear it, but the process restarts
        /// right after.
        /// </summary>
        public static LoginUser user = null;
        /// <summary>
        /// The INI file sits in the application's base directory. The profile calls below use only
        /// its "System" section.
        /// </summary>
        static string ConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + "config.ini";
        public static string APPNAME = "DocsCloudSync";
        public static string APPNAME2 = "DocsCloudSync™";

        public static bool IsLogin = false;
        public static string LoginEamil = "";
        public static string CorpCode = "";
        public static string SyncFolderPath = "";
        public static string BackupStartTime = "";
        public static string BackupStopTime = "";
        public static string FileEventState = "";
        public static string ServerFolderName = "";
        public static string ServerFolderNo = "";
        public static string EventSyncDelete = "";
        /// <summary>
        /// Starts at 3, matching default row 8, and is replaced by LoadConfiguration or
        /// SetupRepeatMaxCount.
        /// </summary>
        public static int REPAT_MAX_COUNT = 3;
        /// <summary>
        /// Filled from row 6 ("uploadsize", default "10") and capped at 5 when loaded.
        /// </summary>
        public static int UPLOAD_FILE_COUNT = 5;
        public static string AUTHKEY = "";
        public static string HelpDeskUrl = "http://help.docscloud.example/";
        public static string ClientVersion = "1.0.2";
        public static string NotificationViewStatus = "";
        public static string AutoDislplyWindow = "";
        /// <summary>
        /// Loaded from row 15, whose stored value ranges over 0..10, so the in-memory default of 1
        /// applies only before LoadConfiguration.
        /// </summary>
        public static double WindowTransparency = 1.0f;
        public static string Macaddress = null;

        /// <summary>
        /// Set when the type initializes, so before Login CheckLimitedAuthKey already sees under 10
        /// minutes left.
        /// </summary>
        public static DateTime LimitedAuthKeyTime = DateTime.Now;
        public static double FILE_EVENT_SLEEP_TIME_MINUTES = 1; //Minute    1분

        #endregion
        #region INI 파일 처리
        /// <summary>
        /// Writes one key into an INI section. The well-known Win32 call creates the file if it
        /// does not exist.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        #endregion


        #region SQLITE 환경설정 파일
        /// <summary>
        /// Cache of the settings rows. LoadConfiguration replaces it, GetConfigurationValue appends
        /// reset rows to it and UpdateConfigruation changes values in it.
        /// </summary>
        private static List<Configuration> ConfigurationItems = new List<Configuration>();

        #endregion


        #region  순서 변경 X
        /// <summary>
        /// Other methods look settings up only by Id (3 = folder path, 16 = auth key, 18 = folder
        /// number and so on), so each Id must keep its key and stay unique, since lookups take the
        /// first match.
        /// </summary>
        private static List<Configuration> GetBaseConfiguration()
        {
            List<Configuration> Items = new List<Configuration>();
            Items.Add(new Configuration(1, "login", "loginurl", "http://127.0.0.1", "로그인 url"));
            Items.Add(new Configuration(2, "login", "email", "", "로그인 이메일"));
            Items.Add(new Configuration(3, "backup", "folderpath", "", "백업 폴더 경로"));
            Items.Add(new Configuration(4, "backup", "starttime", "", "백업 최초 시작 일자"));
            Items.Add(new Configuration(5, "backup", "stoptime", "", "백업 중지 일자"));
            Items.Add(new Configuration(6, "backup", "uploadsize", "10", "업로드 크기(MB)"));
            Items.Add(new Configuration(7, "system", "version", Config.ClientVersion, "클라이언트 버전"));
            Items.Add(new Configuration(8, "system", "recoverycnt", "3", "오류 발생 시 재시작 횟수"));

            Items.Add(new Configuration(9, "system", "filewatcherstate", "N", "파일 감시 시스템 동작 상태"));
            Items.Add(new Configuration(10, "system", "fileeventstate", "Y", "파일 이벤트 시스템 동작 상태"));
            Items.Add(new Configuration(11, "system", "clientstate", "N", "클라이언트 동작 상태"));
            Items.Add(new Configuration(12, "system", "foldername", "", "업로드된 파일이 저장되는 서버 폴더 명칭"));
            Items.Add(new Configuration(13, "system", "syncdelete", "N", "delete 파일 동기화"));
            Items.Add(new Configuration(14, "system", "AutoDislplyWindow", "Y", "파일 동기화 시 자동으로 윈도우를 표시하는 기능"));
            Items.Add(new Configuration(15, "system", "WindowTransparency", "10", "윈도우 투명값"));
            Items.Add(new Configuration(16, "login", "authkey", "", "권한 키"));
            Items.Add(new Configuration(17, "login", "url", "", "url"));
            Items.Add(new Configuration(18, "system", "folderno", "", "업로드된 파일이 저장되는 서버 폴더 번호"));

            return Items;
        }
        #endregion

        #region Configuration Related


        #region 알림 확인
        public static void SettingNotification(string status)
        {
            // Writes the same key that LoadConfiguration reads into NotificationViewStatus, with
            // "uncheck" as the default.
            WritePrivateProfileString("System", "Notification", status, ConfigFilePath);
        }


        #endregion
        #region 기본 환경 값 설정
        /// <summary>
        /// Deletes every row and inserts all 18 defaults. The cache and static fields are not
        /// touched, so they keep old values until LoadConfiguration runs again.
        /// </summary>
        public static void UpdateBaseConfiguration()
        {
            DBSqlite.fDeleteConfiguration();
            foreach (Configuration item in Config.GetBaseConfiguration())
            {
                DBSqlite.fInsertConfiguration(item.Id,item.Category, item.Key, item.Value, item.Descrption);
            }
        }

        /// <summary>
        /// Returns null for an Id outside the default list and leaves the table unchanged.
        /// Otherwise only that one row is replaced by its default.
        /// </summary>
        public static Configuration UpdateBaseConfiguration(int id)
        {
            List<Configuration> Items = Config.GetBaseConfiguration();
            if (Items.Where(x => x.Id == id).Count() == 0) return null;
            Configuration item = Items.Where(x => x.Id == id).First();
            DBSqlite.fDeleteConfiguration(id);
            DBSqlite.fInsertConfiguration(item.Id, item.Category, item.Key, item.Value, item.Descrption);
            return item;
        }
        #endregion

        #region 전역 변수 설정
        public static void LoadConfiguration()
        {
            //환경 값 리스트
            ConfigurationItems = DBSqlite.fListConfiguration();
            SyncFolderPath = GetConfigurationValue(3);
            BackupStartTime = GetConfigurationValue(4);
            BackupStopTime = GetConfigurationValue(5);
            FileEventState = GetConfigurationValue(10);
            ServerFolderName = GetConfigurationValue(12);
            ServerFolderNo = GetConfigurationValue(18);
            // int.Parse throws if a stored value is not numeric. A missing row is first reset to
            // its numeric default by GetConfigurationValue.
            REPAT_MAX_COUNT = int.Parse(GetConfigurationValue(8));
            UPLOAD_FILE_COUNT = int.Parse(GetConfigurationValue(6));
            EventSyncDelete = GetConfigurationValue(13);
            AutoDislplyWindow = GetConfigurationValue(14);
            WindowTransparency = double.Parse(GetConfigurationValue(15));
            Macaddress = DocsFunc.GetMacAddress();
            // Reads the INI file, not the table.
            NotificationViewStatus = Config.GetINIValue("Notification", "uncheck");

            if (Config.UPLOAD_FILE_COUNT > 5) Config.UPLOAD_FILE_COUNT = 5;

        }

        /// <summary>
        /// The buffer holds 32 characters, and the Win32 call keeps room for a terminator, so
        /// values longer than 31 characters come back cut short.
        /// </summary>
        public static string GetINIValue(string key, string defualt)
        {
            StringBuilder strReturn = new StringBuilder(32);
            Config.GetPrivateProfileString("System", key, defualt, strReturn, 32, ConfigFilePath);
            return strReturn.ToString();
        }

        public static void SetINIValue(string key, string value)
        {            
            Config.WritePrivateProfileString("System", key, value, ConfigFilePath);
        }

        public static bool SetupWindowTransparency(string value)
        {
            double IValue = 0;
            // Unparsable text returns false and stores nothing. Example: "12.5" is stored as 10,
            // "-3" as 1, and "0.5" is kept as is.
            if (double.TryParse(value, out IValue))
            {
                if (IValue < 0) { IValue = 1; }
                if (IValue > 10) { IValue = 10; }

                Config.WindowTransparency = IValue;
                Config.UpdateConfigruation(15, IValue.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// The range is 1..5: a chunk of 0 MB would divide by zero in FileUpload.
        /// </summary>
        public static bool SetupUploadFileCnt(string value)
        {
            int IValue = 0;
            // Example: "9" is stored as 5, "0" as 1, and "abc" returns false with nothing stored.
            if(int.TryParse(value, out IValue))
            {
                if (IValue < 1) { IValue = 1; }
                if (IValue > 5) { IValue = 5; }
                
                Config.UPLOAD_FILE_COUNT = IValue;
                Config.UpdateConfigruation(6, IValue.ToString());
                return true;
            }
            return false;
        }

        public static bool SetupRepeatMaxCount(string value)
        {

            int IValue = 0;
            // Same 1..5 clamp as SetupUploadFileCnt. Example: "7" becomes 5.
            if (int.TryParse(value, out IValue))
            {
                if (IValue < 1) { IValue = 1; }
                if (IValue > 5) { IValue = 5; }

                Config.REPAT_MAX_COUNT = IValue;
                Config.UpdateConfigruation(8, IValue.ToString());
                return true;
            }
            return false;
        }
        public static void SetupAutoDislplayWindow(bool flag)
        {
            Config.AutoDislplyWindow = flag ? "Y" : "N";
            Config.UpdateConfigruation(14, Config.AutoDislplyWindow);
        }
        public static void SetupFileEventState(bool flag)
        {
            Config.FileEventState = flag ?"Y" : "N";
            Config.UpdateConfigruation(10, Config.FileEventState);
        }

        public static void SetupBackupStartTime()
        {
            // Uses local time in a fixed sortable format, written to row 4.
            Config.BackupStartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Config.UpdateConfigruation(4, Config.BackupStartTime);
        }
        public static void SetupBackupStopTime()
        {
            Config.BackupStopTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Config.UpdateConfigruation(5, Config.BackupStopTime);
        }

        public static void SetupServerFolderName(string name)
        {
            Config.ServerFolderName = name;
            Config.UpdateConfigruation(12, name);
        }
        public static void SetupServerFolderNo(string value)
        {
            Config.ServerFolderNo = value;
            Config.UpdateConfigruation(18, value);
        }
        

        public static void SetupEventSyncDelete(bool flag)
        {
            Config.EventSyncDelete = flag ? "Y" : "N";
            Config.UpdateConfigruation(13, Config.EventSyncDelete);
        }
        /// <summary>
        /// Choosing a new folder clears both backup times in memory and in rows 4 and 5.
        /// </summary>
        public static void SetupBackupFolderPath(string path)
        {
            Config.SyncFolderPath = path;
            BackupStartTime = "";
            BackupStopTime = "";
            Config.UpdateConfigruation(3, path);
            Config.UpdateConfigruation(4, "");
            Config.UpdateConfigruation(5, "");
        }

        #endregion





        private static string GetConfigurationValue(int id)
        {
            Configuration item = null;

            // An Id missing from the cached list is reset to its default in the database and joins
            // the cache, so later reads and UpdateConfigruation find it.
            if (Config.ConfigurationItems.Where(x => x.Id == id).Count() == 0)
            {
                // Only Ids in the default list come back non-null. Any other Id reads as an empty
                // string and is not cached.
                item = Config.UpdateBaseConfiguration(id);
                if (item != null) Config.ConfigurationItems.Add(item);
            }
            else
            {
                item = Config.ConfigurationItems.Where(x => x.Id == id).First();
            }
            return item == null ? "" : item.Value;
        }

        /// <summary>
        /// Only Ids of the default list are written; one missing from the cache is reset to its
        /// default first. The cached value changes only after the database update succeeds, so a
        /// failed write leaves the cache matching the stored row.
        /// </summary>
        private static bool UpdateConfigruation(int id, string value)
        {
            Config.GetConfigurationValue(id);
            // For an Id outside the default list nothing was added by the call above, so the
            // method returns false here.
            if (Config.ConfigurationItems.Where(x => x.Id == id).Count() == 0) return false;
            Configuration item = Config.ConfigurationItems.Where(x => x.Id == id).First();
            if (item == null) return false;
            if (DBSqlite.fUpdateConfiguration(id, value))
            {
                item.Value = value;
                return true;
            }
            return false;

        }
        #endregion

        public static bool Login(string userid, string username, string jicwiname, string orgname, string corpcode, string email, string authkey,string url)
        {
            // The first constructor argument is passed as an empty string.
            Config.user = new LoginUser("", userid, username, jicwiname, orgname, corpcode, email, url, authkey);
            Config.IsLogin = true;
            Config.LoginEamil = email;
            Config.CorpCode = corpcode;
            Config.AUTHKEY = authkey;
            // The key counts as valid for one day from login, and CheckLimitedAuthKey acts 10
            // minutes before that ends.
            Config.LimitedAuthKeyTime = DateTime.Now.AddDays(1);
            // Login always returns true. The only persisted part is the key and url in rows 16 and
            // 17.
            Config.SetupLogin(authkey,url);
            return true;
        }

        public static bool CheckLimitedAuthKey()
        {
            // Example: checked 23 h 55 min after Login, 5 minutes remain, so the branch is taken.
            if ((Config.LimitedAuthKeyTime - DateTime.Now).TotalMinutes < 10)
            {
                // MainView.Restart runs while DBSqlite.LockObject is held, so this waits for any
                // other code holding that lock.
                lock (DBSqlite.LockObject)
                {
                    MainView.Restart();
                    return true;
                }

            }
            return false;
        }

        public static void Logout()
        {
            // The session key must be read before SetupLogin clears row 16 on the next line.
            DocsAPI.SessionLogout(Config.GetLoginKey());
            Config.SetupLogin("", "");
            // Resetting the rows also clears the key and url again. The restart then reloads
            // everything from the defaults.
            Config.UpdateBaseConfiguration();
            DBSqlite.fResetDB();
            Config.RestartProcess();
        }

        public static void RestartProcess()
        {
            // The handler is attached before Shutdown so that it runs when the WPF application
            // exits. The Windows Forms Restart call then starts a new instance.
            System.Windows.Application.Current.Exit += delegate
            {
                System.Windows.Forms.Application.Restart();
            };
            System.Windows.Application.Current.Shutdown();
        }
        public static void SetupLogin(string p1, string p2)
        {
            Config.UpdateConfigruation(16, p1);
            Config.UpdateConfigruation(17, p2);
        }
        public static string GetLoginKey()
        {
            // Goes through GetConfigurationValue, so a missing row is reset to its empty default
            // and "" is returned.
            return Config.GetConfigurationValue(16);
        }

        public static string GetUrl()
        {

            return Config.GetConfigurationValue(17);
        }
    }
}
