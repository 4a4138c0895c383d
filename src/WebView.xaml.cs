/*
 * Shows an embedded Chromium browser in a window whose page and message handling depend on the
 * mode passed to the constructor: login, server-folder seeker or update notice. In each mode the
 * page answers through JavaScript messages, which are handled on the window's dispatcher thread.
 * The seeker reports a chosen folder through SelectFolder, and login passes the returned account
 * fields to Config.Login. An unknown mode closes the window at once.
 */
using CefSharp.Wpf;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;

namespace DocsCloudSync
{
    /// <summary>
    /// WebView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WebView : Window
    {
        /// <summary>
        /// Receives the server folder's key and path exactly as the seeker page sends them.
        /// </summary>
        public delegate void SelectFolderHandler(string ServerFolderNo,string ServerFolderName);
        public event SelectFolderHandler SelectFolder;

        
        /// <summary>
        /// Mode values for the constructor; SettingView opens the window with CONST_SEEKER.
        /// </summary>
        public const int CONST_LOGIN = 0;
        public const int CONST_SEEKER =1;
        public const int CONST_UPDATE_HISTORY = 2;

        private ChromiumWebBrowser browser;


        public WebView(int type)
        {
            InitializeComponent();

            switch (type)
            {
                case CONST_LOGIN:
                    login();
                    break;
                case CONST_SEEKER:
                    seeker();
                    break;
                case CONST_UPDATE_HISTORY:
                    updateHistory();
                    break;
                default:
                    this.Close();
                    break;
            }
            
        }

        private void updateHistory()
        {
            this.Title = "업데이트 공지";
            this.Height = 800;
            this.Width = 600;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            

            browser = new ChromiumWebBrowser(DocsAPI.GetClientHistoryUrl());



            // Any message from the notice page closes the window, whatever it contains.
            browser.JavascriptMessageReceived += delegate (object sender,CefSharp.JavascriptMessageReceivedEventArgs e) 
            {
                // The work is done through Dispatcher.Invoke because the window and browser belong
                // to the UI thread.
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate
                {
                    Close();

                    
                }));
            };

            this.Content = browser;
            browser.Focus();

            // Runs while the window is being set up, before it is shown, not after the notice has
            // been read.
            Config.SettingNotification("check");
        }

        private void seeker()
        {
            this.Title = "폴더탐색기";
            this.Height = 800;
            this.Width = 1100;
            this.ResizeMode = ResizeMode.NoResize;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            

            browser = new ChromiumWebBrowser(DocsAPI.GetSeekerUrl());



            browser.JavascriptMessageReceived += delegate (object sender, CefSharp.JavascriptMessageReceivedEventArgs e)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate
                {
                    // The message must parse as a JSON object; its key becomes the folder number
                    // and its path the folder name. If either is missing, the window closes
                    // without raising SelectFolder, so the caller's pending choice is unchanged.
                    JObject jsonObject = JObject.Parse(e.Message.ToString());

                    if (jsonObject.SelectToken("key") == null || jsonObject.SelectToken("path") == null)
                    {
                        Close();
                        return;

                    }

                    SelectFolder(jsonObject.SelectToken("key").ToString(), jsonObject.SelectToken("path").ToString());
                    Close();

                }));
            };

            this.Content = browser;
            browser.Focus();
        }

        private void login()
        {
            string loginServerUrl = "https://docs.cyrinex.example/view/client/server";

            this.Title = "로그인";
            this.Height = 800;
            this.Width = 1100;
            this.ResizeMode = ResizeMode.NoResize;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            browser = new ChromiumWebBrowser(loginServerUrl);

            browser.JavascriptMessageReceived += delegate (object sender, CefSharp.JavascriptMessageReceivedEventArgs e)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                delegate
                {
                    JObject jsonObject = JObject.Parse(e.Message.ToString());
                    JToken jObject = null;


                    // Login runs in two steps, told apart by the browser address. On the fixed
                    // start page, a message carrying url sends the browser to that server's login
                    // page, with the MAC address from Config as the ma parameter; messages without
                    // url are ignored there. Once the address has changed, each message is treated
                    // as a login result.
                    if (browser.Address == loginServerUrl)      //로그인서버 주소 요청
                    {
                        if (jsonObject.SelectToken("url") != null)
                        {
                            browser.Address = jsonObject.SelectToken("url").ToString() + "/view/login?ma=" + Config.Macaddress;
                        }
                    }
                    else                                        //로그인서버 로그인
                    {
                        // Two reply shapes are accepted: a top-level Result of OK uses the whole
                        // object, and a code of True uses its data member. When both match, data
                        // wins because it is checked second.
                        if (jsonObject.SelectToken("Result") != null)
                        {
                            if (jsonObject.SelectToken("Result").ToString() == "OK")
                            {
                                jObject = jsonObject;
                            }
                        }
                        if (jsonObject.SelectToken("code") != null)
                        {
                            if (jsonObject.SelectToken("code").ToString() == "True")
                            {
                                jObject = jsonObject.SelectToken("data");
                            }
                        }

                        // If neither shape matches, an error box is shown and the window stays
                        // open for another attempt.
                        if (jObject == null)
                        {
                            System.Windows.MessageBox.Show("서버에로그인에 실패했습니다.\n아이디 또는 패스워드가 잘못됬습니다.", "오류");
                            return;
                        }

                        // Each field read here, url included, must be present in the chosen
                        // object. The window closes only after Config.Login returns.
                        Config.Login(jObject.SelectToken("UserID").ToString(), jObject.SelectToken("UserName").ToString(), jObject.SelectToken("JicwiName").ToString(), jObject.SelectToken("OrgName").ToString(), jObject.SelectToken("CorpCode").ToString(), jObject.SelectToken("Email").ToString(), jObject.SelectToken("AuthKey").ToString(), jObject.SelectToken("url").ToString());
                        Close();
                    }
                }));
            };
            this.Content = browser;
            browser.Focus();
        }
    }
}
