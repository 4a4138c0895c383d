/*
 * The main window of a tray-resident folder backup client. It wires the title bar, toolbar buttons
 * and two menus (a WPF context menu and a tray icon menu), starts and stops the DocsFileEvent
 * folder watcher, and shows a list of FileEvent entries with a detail panel. The static Main field
 * points at the single instance, so static methods called from elsewhere (AddSystemMessage,
 * EndFileSync, ShowWindow, Restart) can marshal their work onto its Dispatcher. Window_Loaded
 * hides the window, checks login, fills account labels and points the watcher at the configured
 * folder. Starting a backup always passes through CheckBackupFolderPath first. The file also
 * defines DocsAPIResult, a holder for an API call's success flag, message and JSON payload.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Windows.Threading;

namespace DocsCloudSync
{
    public partial class MainView : Window
    {
        /// <summary>
        /// Assigned in Initialize. Every static member below dereferences it, so none of them may
        /// run before a MainView has been constructed.
        /// </summary>
        public static MainView Main;

        /// <summary>
        /// The watcher wrapper. SettingFolderWatcher sets its path before Start; whether it is
        /// running is read through the static DocsFileEvent.IsRunning, not through this field.
        /// </summary>
        private DocsFileEvent fileEvent = new DocsFileEvent();
        /// <summary>
        /// Backing list for listView, with the newest entries at index 0. A plain List raises no
        /// change notifications, so every change is followed by listView.Items.Refresh().
        /// </summary>
        private List<FileEvent> FileEventItems = new List<FileEvent>();

        /// <summary>
        /// Size of the latest batch passed to AddSystemMessage(List). It is shown as the
        /// denominator in the per-file status line.
        /// </summary>
        private static int totalCount = 0;

        public MainView()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it touches named controls such as listView
            // and the buttons.
            Initialize();
        }

        private void Initialize()
        {   
            // Publishes this instance for the static helpers.
            Main = this;
            
            //
            // 윈도우 기본 위치 (바탕화면 우측 하단)
            //
            this.Left = SystemParameters.WorkArea.Width - this.Width; 
            // Uses the design-time Width and Height to put the window's bottom-right corner on the
            // work area's. For example, a 1920x1040 work area and a 400x600 window give Left 1520
            // and Top 440.
            this.Top = SystemParameters.WorkArea.Height - this.Height;

            CreateNotifyIcon();
            
            // Deferred to Loaded: hiding the window, startup registration, the login check and
            // watcher setup.
            Loaded += Window_Loaded;
                        
            listView.ItemsSource = FileEventItems;
            // Selecting a row fills the detail text boxes from that FileEvent.
            listView.SelectionChanged += new SelectionChangedEventHandler(ListView_SelectionChanged);

            //
            // 윈도우 창 조절
            //
            MouseDown += (sender, e) =>
            {                
                    // Only a double click in the top 30 pixels toggles maximize, so that strip
                    // acts as the title bar.
                    if (Mouse.GetPosition(this).Y < 30 && e.ClickCount == 2)
                    {
                        if (this.WindowState == WindowState.Maximized)
                            this.WindowState = System.Windows.WindowState.Normal;
                        else
                            this.WindowState = System.Windows.WindowState.Maximized;
                    }
            
                    // DragMove is attempted on every mouse-down. It throws when the left button is
                    // not the one held, for example on a right click, and the empty catch discards
                    // that exception.
                    Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                        delegate
                        {
                            try
                            {
                                DragMove();
                            }
                            catch (Exception) { }
                        }
                     ));
            };

            btnWindowMinimize.Click += (sender, e) =>
            {
                // Minimizes only. Closing the window is handled separately below.
                this.WindowState = System.Windows.WindowState.Minimized;
            };

            btnWindowMaximize.Click += (sender, e) =>
            {
                if (this.WindowState == WindowState.Maximized)
                    this.WindowState = System.Windows.WindowState.Normal;
                else
                    this.WindowState = System.Windows.WindowState.Maximized;
            };

            // Hides instead of exiting. OnClosing cancels the close, so the process keeps running
            // in the tray.
            btnWindowClose.Click += (sender, e) =>
            {
                HideWindow();
            };

            //
            // 백업 폴더 열기
            //
            btnFolder.Click += (sender, e) =>
            {
                // Opens the folder only when the path is set and exists. Otherwise
                // CheckBackupFolderPath has already shown its own popup.
                if (CheckBackupFolderPath())
                    DocsFunc.ProcessStart(Config.SyncFolderPath, "백업 폴더 경로의 재설정이 필요합니다.");
            };

            btnMenu.Click += (sender, e) =>
            {
                // The menu is rebuilt on each click, so its first header follows the current
                // IsRunning state. That header must match the start or stop case in MenuItemClick.
                ContextMenu cmenu = new ContextMenu();

                cmenu.Items.Add(new MenuItem(){Header=DocsFileEvent.IsRunning  ? "백업 중지": "백업 시작"});
                cmenu.Items.Add(new Separator());
                cmenu.Items.Add(new MenuItem() { Header = "환경설정" });
                cmenu.Items.Add(new MenuItem() { Header = "업데이트 확인" });
                cmenu.Items.Add(new MenuItem() { Header = "업데이트 공지 확인" });
                cmenu.Items.Add(new MenuItem() { Header = "도움말" });
                cmenu.Items.Add(new Separator());
                cmenu.Items.Add(new MenuItem() { Header = "시작 프로그램 등록" });
                cmenu.Items.Add(new MenuItem() { Header = "시작 프로그램 삭제" });
                cmenu.Items.Add(new Separator());
                cmenu.Items.Add(new MenuItem() { Header = "로그아웃" });
                cmenu.Items.Add(new MenuItem() { Header = "종료" });

                // Anchors the menu at the button's top-left corner in screen coordinates, with
                // zero offsets.
                cmenu.PlacementRectangle = new System.Windows.Rect(btnMenu.PointToScreen(new Point(0, 0)), new System.Windows.Size(btnMenu.Width, btnMenu.Height));
                cmenu.Placement = System.Windows.Controls.Primitives.PlacementMode.RelativePoint;
                cmenu.HorizontalOffset = 0.0;
                cmenu.VerticalOffset = 0;
                cmenu.IsOpen = true;

                // The exact type check skips the Separators. Handlers are attached after IsOpen,
                // which is fine because clicks arrive later.
                foreach (object item in cmenu.Items)
                {
                    if (item.GetType() == typeof(System.Windows.Controls.MenuItem))
                    {
                        (item as System.Windows.Controls.MenuItem).Click += (sender2, e2) =>
                        {
                            // Dispatches on header text, so each header string must equal a case
                            // label in MenuItemClick; any other text reaches the error box.
                            MenuItemClick((e2.Source as System.Windows.Controls.MenuItem).Header.ToString());
                        };
                    }
                }
            };

            //
            // 닥스 클라우드 홈페이지 열기 
            //
            btnHome.Click += (sender, e) =>
            {
                DocsFunc.ProcessStart(DocsAPI.GetLoginUrl(), "프로그램 재시작이 필요합니다.\n동일한 증상이 반복되는 경우 재로그인이 필요합니다.");
            };

            //
            // 세팅
            //
            btnSetting.Click += (sender, e) =>
            {
                // A fresh SettingView is created on each click. Its events are wired before
                // ShowDialog because they fire while the modal dialog is still open.
                SettingView window = new SettingView();

                //
                // Event Process
                //
                window.LogOut += () =>
                {
                    // On Yes, the dialog closes first, then the watcher state is cleared and the
                    // user is logged out.
                    if (System.Windows.MessageBox.Show("로그 아웃 하시겠습니까?", "로그아웃", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        window.Close();
                        fileEvent.Clear();
                        Config.Logout();
                    }
                };

                // Applies new folder settings in a fixed order: hide, stop, empty the list, store
                // path, name and number, optionally run ProgressView(0), repoint the watcher, then
                // start and show. StartBackup does nothing while IsRunning is true, so the stop up
                // front is what lets the final start reset the button and show its popup.
                window.SaveSyncFolder += (string SyncFolderPah, string ServerFolderName, string ServerFolderNo, bool isCreateServerFolder) =>
                {
                    HideWindow();
                    StopBackup();                    

                    ClearBackupFileList();
                    
                    Config.SetupBackupFolderPath(SyncFolderPah); 
                    Config.SetupServerFolderName(ServerFolderName);
                    Config.SetupServerFolderNo(ServerFolderNo);

                    if (isCreateServerFolder)
                        new ProgressView(0);
                                        
                    fileEvent.SettingFolderWatcher(Config.SyncFolderPath);
                                        
                    StartBackup();
                    ShowWindow();

                    // The true return value goes back to SettingView through the delegate.
                    return true;
                };

                window.ShowDialog();
            };

            //
            // 프로그램 종료
            //
            btnPowerOff.Click += (sender, e) =>
            {
                // Confirms, then calls Application.Shutdown. Because window closing is cancelled,
                // this is how the app actually ends.
                if (System.Windows.MessageBox.Show("파일 백업이 중단됩니다.\n그래도 " + Config.APPNAME2 + "를 종료하시겠습니까?", "종료", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    StopWindow();
                }
            };

            //
            // 파일 백업 시작
            //
            btnRun.Click += (sender, e) =>
            {
                // One button toggles between the two states, keyed on the static running flag.
                if (DocsFileEvent.IsRunning)
                    StopBackup();
                else
                    StartBackup();
            };

            //
            // 클라이언트 업데이트 팝업
            //
            btnClientUpdate.Click += (sender, e) =>
            {
                // Same call as the "업데이트 확인" menu case.
                DocsFunc.CheckClientVersion(true);
            };

            //
            // 목록 삭제
            //
            btnTrash.Click += (sender, e) =>
            {
                // Asks for confirmation before emptying the list and the detail panel.
                if (System.Windows.MessageBox.Show("백업 파일 목록을 삭제하시겠습니까?", "알림", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    ClearBackupFileList();
                }                
            };
        }

        //
        // 백업 폴더 경로 유효성 체크
        //
        private bool CheckBackupFolderPath()
        {
            // An empty path and a missing directory each get their own popup and return false.
            // Callers treat false as "do nothing".
            if(Config.SyncFolderPath == "")
            {
                DocsFunc.ShowPopup("백업 폴더 설정이 필요합니다.");                
                return false;
            }

            if (Directory.Exists(Config.SyncFolderPath) == false)
            {                
                DocsFunc.ShowPopup("백업 폴더[" + Config.SyncFolderPath + "]를 찾을 수 없습니다.");                 
                return false;
            }

            return true;
        }

        private void StartBackup()
        {
            // Without a valid folder, nothing starts and the button is left as it is.
            if (!CheckBackupFolderPath())
            {
                return;
            }

            // The IsRunning check makes repeat calls no-ops, so the start popup shows only on a
            // real transition.
            if (!DocsFileEvent.IsRunning)
            {                
                fileEvent.Start();                

                // Assumes btnRun's content is a StackPanel with an ImageAwesome at index 0 and a
                // Label at index 1. AddSystemMessage and EndFileSync write the same Label.
                StackPanel panel = (StackPanel)btnRun.Content;
                (panel.Children[1] as System.Windows.Controls.Label).Content = "모니터링 중";
                (panel.Children[0] as FontAwesome.WPF.ImageAwesome).Icon = FontAwesome.WPF.FontAwesomeIcon.Refresh;
                (panel.Children[0] as FontAwesome.WPF.ImageAwesome).Spin = true;

                btnRun.ToolTip = "파일 백업을 중지합니다.";
                btnRun.Background = Brushes.Lime;

                DocsFunc.ShowPopup("백업이 시작되었습니다.");
            }
        }

        private void StopBackup()
        {
            // Mirror of StartBackup: it only acts while running and restores the play icon, idle
            // tooltip and background.
            if (DocsFileEvent.IsRunning)
            {
                fileEvent.Stop();

                StackPanel panel = (StackPanel)btnRun.Content;
                (panel.Children[1] as System.Windows.Controls.Label).Content = "백업시작";
                (panel.Children[0] as FontAwesome.WPF.ImageAwesome).Icon = FontAwesome.WPF.FontAwesomeIcon.Play;
                (panel.Children[0] as FontAwesome.WPF.ImageAwesome).Spin = false;

                btnRun.ToolTip = "파일 백업을 시작합니다.";
                btnRun.Background = Brushes.AliceBlue;

                DocsFunc.ShowPopup("백업이 중지되었습니다.");
            }
        }

        /// <summary>
        /// Stop, hide, clear, repoint the watcher, show, then start. It is reached only through the
        /// "백업 파일 목록 검색" case in MenuItemClick.
        /// </summary>
        private void RestartBackup()
        {
            StopBackup();

            HideWindow();
            ClearBackupFileList();

            fileEvent.SettingFolderWatcher(Config.SyncFolderPath);

            ShowWindow();

            StartBackup();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // 윈도우 숨기기
            HideWindow();

            //
            // 닥스 클라우드 동기화 실행시점에 시스템 시작프로그램에 등록한다.
            //
            if (!DocsFunc.IsStartup(Config.APPNAME))
            {
                // Registers the app for system startup if it is not already registered.
                DocsFunc.SetStartup(Config.APPNAME, true);                
            }

            // A failed login check shuts the application down instead of showing the window.
            if (DocsFunc.CheckLogin())
            {
                // 계정정보
                lbOrgName.Text = Config.user.Orgname;
                lbName.Text = Config.user.Username + " " + Config.user.Jicwiname;
                lbMail.Text = Config.user.Email;

                // 버전
                lbVersion.Text = "v " + Config.ClientVersion;

                // 윈도우 투명도
                this.Opacity = Config.WindowTransparency * 0.1;

                // 공지사항
                if (Config.NotificationViewStatus == "uncheck")
                    new WebView(2).Show();

                //
                // 특정 폴더 감시 시작
                // 
                if (CheckBackupFolderPath())
                {                    
                    // The watcher path is set even when auto-start is off, so a later manual start
                    // watches the right folder.
                    fileEvent.SettingFolderWatcher(Config.SyncFolderPath);

                    // A stored "Y" resumes backup automatically; any other value only shows a
                    // popup that the program has started.
                    if (Config.FileEventState == "Y")
                        StartBackup();
                    else
                        DocsFunc.ShowPopup("프로그램이 시작되었습니다.");
                }
            }
            else
            {
                StopWindow();
            }            
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FileEvent item = listView.SelectedItem as FileEvent;

            // SelectedItem is null when the selection is cleared, for example after
            // ClearBackupFileList, so the detail boxes keep their contents.
            if (item == null)
                return;

            tbFileName.Text = item.Filename;
            tbFilepath.Text = item.Filepath;
            tbBackupPath.Text = item.Backupfilepath;

            tbEventTime.Text = item.Eventtime;
            tbEventType.Text = item.Eventtypename;
            // Shows Percent as a plain number followed by " %".
            tbEventPercent.Text = item.Percent + " %";
            tbEventResult.Text = item.Message;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and calling Hide keeps this instance alive. Main stays valid,
            // and HideWindow's Close call ends up as a hide.
            e.Cancel = true;
            Hide();
            base.OnClosing(e);
        }

        private void StopWindow()
        {
            // Ends the process. The Exit handler registered in CreateNotifyIcon then disposes the
            // tray icon.
            System.Windows.Application.Current.Shutdown();
        }

        public void HideWindow()
        {
            // Dispatcher.Invoke lets other threads call this. It blocks until the close (turned
            // into a hide by OnClosing) has run on the UI thread.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    Close();
                }
            ));
        }

        public static void ShowWindow()
        {
            // Show brings back a hidden window. Resetting WindowState undoes a minimize, and
            // setting Visibility covers a Hidden state.
            Main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    Main.Show();
                    Main.WindowState = System.Windows.WindowState.Normal;
                    Main.Visibility = System.Windows.Visibility.Visible;
                }
            ));
        }

        //
        // 노티피아이콘, 메뉴 버튼 메뉴 처리
        //
        private void MenuItemClick(string title)
        {
            // Both the WPF menu and the tray menu route here by display text. A label with no
            // matching case gets an error message box.
            switch (title)
            {
                case "닥스클라우드 홈페이지 열기":
                    // Raising Click on an existing button reuses that button's handler instead of
                    // duplicating its logic.
                    btnHome.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    break;
                case "화면 보이기":
                    MainView.ShowWindow();
                    break;
                case "업데이트 확인":
                    DocsFunc.CheckClientVersion(true);
                    break;
                case "업데이트 공지 확인":
                    new WebView(2).Show();
                    break;
                case "시작 프로그램 삭제":
                    // Passing false removes the startup registration that SetStartup(..., true)
                    // adds.
                    DocsFunc.SetStartup(Config.APPNAME, false);
                    DocsFunc.ShowPopup("시작 프로그램에서 해제되었습니다");
                    break;
                case "시작 프로그램 등록":
                    DocsFunc.SetStartup(Config.APPNAME, true);
                    DocsFunc.ShowPopup("시작 프로그램에서 등록되었습니다");
                    break;
                case "백업 시작":
                    StartBackup();
                    break;
                case "백업 중지":
                    StopBackup();
                    break;
                case "백업 파일 목록 검색":
                    RestartBackup();
                    break;
                case "환경설정":
                    btnSetting.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    break;
                case "도움말":
                    DocsFunc.ProcessStart(Config.HelpDeskUrl, "관리자에게 문의하십시오..");
                    break;                
                case "로그아웃":
                    // Unlike the SettingView logout path, this stops the backup before logging out
                    // rather than calling fileEvent.Clear().
                    if (System.Windows.MessageBox.Show("로그 아웃 하시겠습니까?", "로그아웃", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        StopBackup();
                        Config.Logout();
                    }
                    break;
                case "종료":
                    btnPowerOff.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Button.ClickEvent));
                    break;
                default:
                    System.Windows.MessageBox.Show("관리자에게 문의하십시오..", "오류");
                    break;
            }
        }



        private void ClearBackupFileList()
        {
            FileEventItems.Clear();
            // Needed because the backing List does not notify listView of changes.
            listView.Items.Refresh();

            tbFileName.Text = "";
            tbFilepath.Text = "";
            tbBackupPath.Text = "";
            tbEventTime.Text = "";
            tbEventType.Text = "";
            tbEventPercent.Text = "";
            tbEventResult.Text = "";
            // Clears the detail boxes and resets the status label to the "no backup files" text.
            lbMessage.Content = "백업 파일이 없습니다.";
        }

        private void CreateNotifyIcon()
        {
            // A WinForms NotifyIcon provides the tray icon. It lives for the whole process and is
            // disposed on application Exit.
            System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Icon = DocsCloudSync.Properties.Resources.new_32x32;
            notifyIcon.Visible = true;
            notifyIcon.Text = Config.APPNAME2;
            // 프로그램 종료(재시작 포함) 시 트레이 아이콘 제거
            System.Windows.Application.Current.Exit += (sender, e) => notifyIcon.Dispose();

            //
            // 아이콘 더블클릭하면 화면 표시
            //
            notifyIcon.MouseDoubleClick += (sender, e) =>
            {
                // A double click on the icon toggles the window based on its current Visibility.
                if(this.Visibility == System.Windows.Visibility.Visible)
                {
                    this.HideWindow();
                }
                else
                {
                    MainView.ShowWindow();
                }
            };

            //
            // 아이콘 우클릭 메뉴
            //
            notifyIcon.ContextMenu = new System.Windows.Forms.ContextMenu();

            // Apart from the "-" separators, each tray label matches a case in MenuItemClick.
            notifyIcon.ContextMenu.MenuItems.Add("화면 보이기");
            notifyIcon.ContextMenu.MenuItems.Add("환경설정");
            notifyIcon.ContextMenu.MenuItems.Add("-");
            notifyIcon.ContextMenu.MenuItems.Add("닥스클라우드 홈페이지 열기");
            notifyIcon.ContextMenu.MenuItems.Add("업데이트 확인");
            notifyIcon.ContextMenu.MenuItems.Add("업데이트 공지 확인");
            notifyIcon.ContextMenu.MenuItems.Add("도움말");
            notifyIcon.ContextMenu.MenuItems.Add("-");
            notifyIcon.ContextMenu.MenuItems.Add("로그아웃"); 
            notifyIcon.ContextMenu.MenuItems.Add("종료");
            
            foreach (object item in notifyIcon.ContextMenu.MenuItems)
            {
                if (item.GetType() == typeof(System.Windows.Forms.MenuItem))
                {
                    (item as System.Windows.Forms.MenuItem).Click += (sender, e) =>
                    {
                        // Tray items dispatch on their Text, just as WPF items dispatch on Header.
                        MenuItemClick((sender as System.Windows.Forms.MenuItem).Text);
                    };
                }
            }            
        }

        //
        // 백업파일 및 결과 업데이트
        //
        public static void AddSystemMessage(List<FileEvent> items)
        {
            // An empty batch returns early and leaves TotalCount and the list untouched.
            if (items.Count == 0)
                return;

            Main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    foreach (FileEvent item in items)
                    {
                        // Removes any entries with the same Eventno first, so a re-reported event
                        // replaces its old row instead of adding a duplicate.
                        if (Main.FileEventItems.Where(x => x.Eventno == item.Eventno).Count() != 0)
                        {
                            Main.FileEventItems.RemoveAll(x => x.Eventno == item.Eventno);
                        }
                    }

                    // TotalCount becomes the size of this batch, not the running total in the
                    // list.
                    TotalCount = items.Count;

                    // Each item is inserted at index 0, so a batch [A, B, C] ends up shown as C,
                    // B, A above the older rows.
                    foreach (FileEvent item in items)
                    {
                        Main.FileEventItems.Insert(0, item);
                    }

                    Main.listView.Items.Refresh();

                    // The popup appears only when AutoDislplyWindow is "Y".
                    if (Config.AutoDislplyWindow == "Y")
                    {
                        DocsFunc.ShowPopup(items.Count + "개의 파일이 동기화가 시작되었습니다.");
                    }

                }
            ));
        }

        //
        // 파일 백업 한건 업데이트
        //
        public static void AddSystemMessage(FileEvent item)
        {
            Main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
              delegate
              {
                  // Builds a line such as "[ 3 / 10 ] time (a.txt) : message". When Message is
                  // empty, it uses GetPercent followed by the "동기화중" text instead.
                  Main.lbMessage.Content = "[ " + item.Index + " / " + TotalCount + " ] " + DateTime.Now 
                                                + " (" + item.Filename + ") : " 
                                                + (item.Message == "" ? item.GetPercent + " 동기화중" : item.Message);

                  (((StackPanel)Main.btnRun.Content).Children[1] as System.Windows.Controls.Label).Content = item.GetPercent + " 동기화중";

                  Main.listView.Items.Refresh();
                  // Scrolling to and selecting the item fires ListView_SelectionChanged, which
                  // refreshes the detail panel. Selection only takes effect for an item the list
                  // contains.
                  Main.listView.ScrollIntoView(item);

                  Main.listView.SelectedItem = item;
              }
            ));
        }

        /// <summary>
        /// Puts the run button label back to the monitoring text after a sync pass.
        /// </summary>
        public static void EndFileSync()
        {
            Main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    (((StackPanel)Main.btnRun.Content).Children[1] as System.Windows.Controls.Label).Content = "모니터링 중";
                }
            ));
        }

        /// <summary>
        /// Static wrapper over totalCount. It is set by AddSystemMessage(List) and read in the
        /// per-file status line.
        /// </summary>
        public static int TotalCount
        {
            get
            {
                return totalCount;
            }

            set
            {
                totalCount = value;
            }
        }

        public static void Restart()
        {
            // 닥스 클라우드 재시작
            Main.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                delegate
                {
                    // Config.RestartProcess runs on the UI thread through Main's Dispatcher.
                    Config.RestartProcess();
                }
            ));
        }
    }

    /// <summary>
    /// Carries the outcome of an API call. The two-argument constructor leaves Data null, so
    /// callers must null-check it.
    /// </summary>
    class DocsAPIResult
    {
        bool success;
        string message;
        JToken data;
               
        public DocsAPIResult(bool success, string message, JToken data)
        {
            this.Success = success;
            this.Message = message;
            // Assigns the field directly, which has the same effect as setting the Data property.
            this.data = data;
        }

        public DocsAPIResult(bool success, string message)
        {
            this.Success = success;
            this.Message = message;
        }

        public bool Success
        {
            get
            {
                return success;
            }

            set
            {
                success = value;
            }
        }

        public string Message
        {
            get
            {
                return message;
            }

            set
            {
                message = value;
            }
        }

        public JToken Data
        {
            get
            {
                return data;
            }

            set
            {
                data = value;
            }
        }
    }
}
