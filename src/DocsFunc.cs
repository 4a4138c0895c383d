/*
 * Static helpers shared by the application's windows. They cover the session check and login, the
 * version check and launching the updater, tray popups, the machine-wide Run registry entry, image
 * loading from the site of origin, launching processes, and reading a network adapter's hardware
 * address. CheckLogin and CheckClientVersion both query the server through DocsAPI and fall back
 * to UI: a login web view and message boxes. CheckClientVersion hands off to RunUpdateProcess and
 * shuts the application down when the updater starts.
 */
using CefSharp;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using System;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Media;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Imaging;

namespace DocsCloudSync
{
    class DocsFunc
    {
        /// <summary>
        /// 로그인 체크
        /// </summary>
        /// <returns></returns>
        public static bool CheckLogin()
        {
            // A valid session copies eight fields from the response into Config and returns with
            // no UI. Otherwise the modal login view is shown, and the result is whatever
            // Config.IsLogin holds after that view closes.
            DocsAPIResult result = DocsAPI.CheckSession(Config.GetLoginKey());
            if (result.Success)
            {
                if (result.Data != null)
                {
                    Config.Login(result.Data.SelectToken("UserID").ToString(), // UserID
                        result.Data.SelectToken("UserName").ToString(),     // UserName
                        result.Data.SelectToken("JicwiName").ToString(),    // JicwiName
                        result.Data.SelectToken("OrgName").ToString(),      // OrganName
                        result.Data.SelectToken("CorpCode").ToString(),     // CorpCode
                        result.Data.SelectToken("Email").ToString(),         // Email
                        result.Data.SelectToken("AuthKey").ToString(),         // AuthKey
                        result.Data.SelectToken("url").ToString()      // Sync URL
                        );
                    return true;
                }
            }

            WebView frmWeb = new WebView(0);
            frmWeb.ShowDialog();

            return Config.IsLogin;
        }

        /// <summary>
        /// 클라이언트 버전 체크
        /// </summary>
        /// <param name="IsDisplayMessage">버전이 같을 때 메세지 표시 여부</param>
        /// <returns></returns>
        public static bool CheckClientVersion(bool IsDisplayMessage)
        {
            // Returns true only when the server reports a version different from ClientVersion,
            // whether or not the updater then starts. An unknown or equal version returns false,
            // and shows a message only when IsDisplayMessage is set.
            string NewVersion = DocsAPI.GetClientVersion();

            if (NewVersion == "unknown")
            {
                if (IsDisplayMessage) System.Windows.MessageBox.Show("클라이언트 버전을 확인 할 수 없습니다.", "클라이언트 버전");
                return false;
            }

            if (Config.ClientVersion == NewVersion)
            {
                if (IsDisplayMessage) System.Windows.MessageBox.Show("최신 버전입니다.", "클라이언트 버전");
                return false;
            }

            // Any string that differs from ClientVersion counts as an update; the two versions are
            // not ordered. If the updater launches, the notification setting is switched off and
            // the application shuts down.
            if(RunUpdateProcess())
            {
                // 업데이트 체크 해제
                Config.SettingNotification("uncheck");
                System.Windows.Application.Current.Shutdown();
            }
            return true;

        }

        /// <summary>
        /// 트레이 메세지 팝업
        /// </summary>
        /// <param name="content"></param>
        public static void ShowPopup(string content)
        {
            Tulpep.NotificationWindow.PopupNotifier popup = new Tulpep.NotificationWindow.PopupNotifier
            {
                AnimationInterval = 10,
                AnimationDuration = 1000,
                Delay = 5500,
                ShowCloseButton = true,
                ShowOptionsButton = false,
                ShowGrip = false,
                Scroll = true,
                TitleFont = new Font("Tahoma", 10, System.Drawing.FontStyle.Bold),
                TitlePadding = new System.Windows.Forms.Padding(0, 10, 10, 0),
                TitleColor = System.Drawing.Color.White,
                TitleText = Config.APPNAME2,
                ContentFont = new Font("Tahoma", 9),
                ContentPadding = new System.Windows.Forms.Padding(0, 10, 10, 0),
                ContentColor = System.Drawing.Color.White,
                ContentHoverColor = System.Drawing.Color.LightGray,
                ContentText = content,
                Image = global::DocsCloudSync.Properties.Resources.windownoti,
                ImagePadding = new System.Windows.Forms.Padding(20, 20, 15, 20),
                HeaderColor = System.Drawing.Color.Yellow,
                HeaderHeight = 1,
                BorderColor = System.Drawing.Color.White,
                BodyColor = System.Drawing.Color.Black,
                ButtonHoverColor = System.Drawing.Color.Blue
            };
            popup.Size = new System.Drawing.Size(400, 120);
            // Clicking anywhere on the popup hides it and brings up the main window through
            // MainView.ShowWindow.
            popup.Click += (object sender, EventArgs e) =>
            {
                 popup.Hide();
                 MainView.ShowWindow();
             };
            popup.Popup();
        }

        /// <summary>
        /// 시작프로그램에 추가
        /// </summary>
        public static void SetStartup(string AppName, bool enable)
        {
            // The Run key is under HKEY_LOCAL_MACHINE, so the entry applies to every user of the
            // machine. The key is first opened read-only for the check and reopened writable only
            // when a change is needed. Enabling leaves an existing value untouched, even if it
            // points elsewhere. Disabling passes false to DeleteValue, so a missing value raises
            // no error.
            string runKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
            RegistryKey startupKey = Registry.LocalMachine.OpenSubKey(runKey);

            if (enable)
            {

                if (startupKey.GetValue(AppName) == null)
                {
                    startupKey.Close();
                    startupKey = Registry.LocalMachine.OpenSubKey(runKey, true);
                    // BaseDirectory normally ends with a separator, so plain concatenation yields
                    // the full path of the exe.
                    startupKey.SetValue(AppName, AppDomain.CurrentDomain.BaseDirectory + "DocsCloudSync.exe");
                    startupKey.Close();
                }
                else
                {
                    startupKey.Close();
                }
            }
            else
            {
                startupKey.Close();
                startupKey = Registry.LocalMachine.OpenSubKey(runKey, true);
                startupKey.DeleteValue(AppName, false);
                startupKey.Close();
            }
        }

        /// <summary>
        /// 시작프로그램 여부 확인
        /// </summary>
        public static bool IsStartup(string AppName)
        {
            string runKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
            // Reports only whether a value with this name exists, not which program it points to.
            using (RegistryKey startupKey = Registry.LocalMachine.OpenSubKey(runKey))
                return startupKey.GetValue(AppName) != null;
        }

        /// <summary>
        /// 아이콘 가져오기
        /// </summary>
        public static BitmapImage GetImage(string imageUri)
        {
            var imgSource = new BitmapImage();

            imgSource.BeginInit();
            // A siteoforigin pack URI resolves the relative path against the location the
            // application was launched from, so the image is read from files beside it rather than
            // from embedded resources.
            imgSource.UriSource = new Uri("pack://siteoforigin:,,,/" + imageUri, UriKind.RelativeOrAbsolute);
            imgSource.EndInit();

            return imgSource;
        }

        /// <summary>
        /// 업데이트 실행
        /// </summary>
        /// <returns></returns>
        public static bool RunUpdateProcess()
        {
            try
            {
                // Only the launch is checked: true means the updater process started, not that the
                // update succeeded.
                System.Diagnostics.Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DocsUpdate.exe"));
                return true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show("업데이트 프로그램 실행에 실패했습니다.", "오류");
                return false;
            }
        }

        /// <summary>
        /// 프로그램 실행
        /// </summary>
        /// <returns></returns>
        public static bool ProcessStart(string url, string errormessage)
        {
            try
            {
                // Opens url with whatever program is associated with it. On failure, it shows the
                // caller's message and returns false instead of throwing.
                System.Diagnostics.Process.Start(url);
                return true;
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(errormessage, "오류");
                return false;
            }
        }

        /// <summary>
        /// Mac Address 가져오기
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            // 현재 컴퓨터의 모든 네트워크 정보를 가져옴
            string Mac = "";
            // Uses whichever adapter the system lists first and formats its bytes as upper-case
            // two-digit hex joined by dashes. A six-byte address gives six groups with five
            // dashes, and an adapter with no hardware address gives an empty string.
            NetworkInterface[] networkList = NetworkInterface.GetAllNetworkInterfaces();
            PhysicalAddress address = networkList[0].GetPhysicalAddress();
            byte[] bytes = address.GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i != bytes.Length - 1)
                {
                    Mac = Mac + bytes[i].ToString("X2") + "-";
                }
                else
                {
                    Mac = Mac + bytes[i].ToString("X2");
                }
            }

            return Mac;
        }
    }
}
