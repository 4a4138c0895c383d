/*
 * Settings window for account details, window opacity, the local and server sync folder pair,
 * allowed file extensions, and the retry and upload counts. The slider and checkboxes write
 * through to Config as soon as they change, while the counts are saved only by their buttons. The
 * folder pair waits in two private fields until the sync-folder save is confirmed. Choosing a
 * server folder hides this window and opens a modal web view whose SelectFolder event fills those
 * fields. Log-out and committing the folder pair are passed to the owner through the LogOut and
 * SaveSyncFolder events.
 */
using CefSharp.Wpf;
using DocsCloudSync.model;
using System;
using System.Linq;
using System.Windows;
using FontAwesome.WPF;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace DocsCloudSync
{
    /// <summary>
    /// SettingView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingView : Window
    {
        public delegate void LogOutHandler();
        public event LogOutHandler LogOut;
        /// <summary>
        /// Carries the local path, the chosen server folder name and number, and whether a server
        /// folder should be created.
        /// </summary>
        public delegate bool SaveSyncFolderHandler(string SyncFolderPah, string ServerFolderName, string ServerFolderNo, bool isCreateServerFolder);
        public event SaveSyncFolderHandler SaveSyncFolder;

        /// <summary>
        /// Pending server folder choice. It is seeded from Config, replaced by a seeker selection,
        /// and passed on only by btnSyncFolderSave_Click, so closing the window without saving
        /// hands nothing on.
        /// </summary>
        private string tmpServerFolderNo;
        private string tmpServerFolderName;

        public SettingView()
        {
            InitializeComponent();
            Initalize();
        }

        public void Initalize()
        {
            this.tmpServerFolderNo = Config.ServerFolderNo;
            this.tmpServerFolderName = Config.ServerFolderName;

            //계정정보 탭
            tbMail.Text = Config.user.Email;
            tbOrgName.Text = Config. user.Orgname;
            tbUserName.Text = Config.user.Username +" " + Config.user.Jicwiname;
            tbDocsUrl.Text= Config.user.Docsurl;
            // The real password is never loaded here; the box holds a fixed placeholder, masked
            // and disabled.
            tbPwd.Password = "password";
            tbPwd.PasswordChar = '*';
            tbPwd.IsEnabled = false;

            slider.Value = Config.WindowTransparency;
            slider.SmallChange = 1;
            slider.LargeChange = 1;
            // The new value is stored through Config, then read back and scaled by 0.1 into the
            // main window's opacity, so a stored 7 gives an opacity of 0.7.
            slider.ValueChanged += delegate (object sender,RoutedPropertyChangedEventArgs<double> e)
            {
                Config.SetupWindowTransparency(e.NewValue.ToString());
                MainView.Main.Opacity = Config.WindowTransparency* 0.1;
            };

            tbSyncFolderPath.Text = Config.SyncFolderPath;
            tbServerFolderName.Text = Config.ServerFolderName;


            // New extensions go into the N list, which supports removal by double-click. The Y
            // list is filled the same way but has no removal handler.
            listEnableFileExtDefaultN.Items.Clear();
            foreach (EnableFileExt list in DBSqlite.fSelectEnableFileExt("N"))
            {
                listEnableFileExtDefaultN.Items.Add(list.Name);
            }

            listEnableFileExtDefaultY.Items.Clear();
            foreach (EnableFileExt list in DBSqlite.fSelectEnableFileExt("Y"))
            {
                listEnableFileExtDefaultY.Items.Add(list.Name);
            }
            listEnableFileExtDefaultN.MouseDoubleClick += ListEnableFileExtDefaultN_MouseDoubleClick;

            tbRepeatCnt.Text = Config.REPAT_MAX_COUNT.ToString();
            // Swallows any typed text that contains something other than digits, dots or minus
            // signs: 5 goes through, a is dropped. Whether the text is a valid count is left to
            // SetupRepeatMaxCount.
            tbRepeatCnt.PreviewTextInput += delegate(object sender,TextCompositionEventArgs e)
            {
                Regex regex = new Regex("[^0-9.-]+");
                e.Handled = regex.IsMatch(e.Text);
            };

            // Each checkbox is set from its Config flag before its handlers are attached, so this
            // first assignment does not write back to Config.
            checkAutoDislplayWindow.IsChecked = Config.AutoDislplyWindow == "Y";
            checkAutoDislplayWindow.Checked += delegate (object sender, RoutedEventArgs e)
            {
                Config.SetupAutoDislplayWindow(true);
            };
            checkAutoDislplayWindow.Unchecked += delegate (object sender, RoutedEventArgs e)
            {
                Config.SetupAutoDislplayWindow(false);
            };

            checkBootstart.IsChecked = Config.FileEventState == "Y";
            checkBootstart.Checked += delegate (object sender, RoutedEventArgs e)
            {
                Config.SetupFileEventState(true);
            };
            checkBootstart.Unchecked += delegate (object sender, RoutedEventArgs e)
            {
                Config.SetupFileEventState(false);
            };

            checkSyncDelete.IsChecked = Config.EventSyncDelete == "Y";
            checkSyncDelete.Checked += delegate (object sender, RoutedEventArgs e)
            {
                Config.SetupEventSyncDelete(true);
            };
            checkSyncDelete.Unchecked += delegate (object sender, RoutedEventArgs e)
            {
                Config.SetupEventSyncDelete(false);
            };

            tbUploadCnt.Text = Config.UPLOAD_FILE_COUNT.ToString();
            // Pressing Enter in each of these boxes raises the Click routed event on its matching
            // button, running the same handler as a mouse click.
            tbServerFolderName.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Return)
                {
                    btnSyncFolderSave.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            };
            tbExtName.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Return)
                {
                    btnAddEnableFileExt.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            };
            tbRepeatCnt.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Return)
                {
                    btnSaveSettings.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            };
            tbUploadCnt.KeyDown += delegate (object sender, KeyEventArgs e)
            {
                if (e.Key == Key.Return)
                {
                    btnSaveUploadCnt.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                }
            };
        }
        /// <summary>
        /// On success the box is refilled from Config, so it shows the value as stored rather than
        /// the raw typed text.
        /// </summary>
        private void btnSaveUploadCnt_Click(object sender, RoutedEventArgs e)
        {
            if (Config.SetupUploadFileCnt(tbUploadCnt.Text))
            {
                tbUploadCnt.Text = Config.UPLOAD_FILE_COUNT.ToString();
            }
            else
            {
                System.Windows.MessageBox.Show("저장에 실패했습니다.", "오류");
            }
        }

        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            if (Config.SetupRepeatMaxCount(tbRepeatCnt.Text))
            {
                tbRepeatCnt.Text = Config.REPAT_MAX_COUNT.ToString();
            }
            else
            {
                System.Windows.MessageBox.Show("저장에 실패했습니다.", "오류");
            }
        }

        /// <summary>
        /// Accepts only ASCII letters, digits and Hangul syllables, so ".pdf" is refused for its
        /// dot and must be typed as "pdf". The duplicate check compares the lowercased input
        /// against both lists, so "PDF" is caught when "pdf" is already listed. The value is stored
        /// lowercased.
        /// </summary>
        private void btnAddEnableFileExt_Click(object sender, RoutedEventArgs e)
        {
            string enableExt = tbExtName.Text;

            if (enableExt == "")
            {
                System.Windows.MessageBox.Show("확장자명을 입력해주세요.", "오류");
                return;
            }
            else if (Regex.IsMatch(enableExt, "[^a-zA-Z0-9가-힣]"))
            {
                System.Windows.MessageBox.Show("특수문자는 포함 할 수 없습니다.", "오류");
                return;
            }

            // 사용자 목록과 기본 목록 모두에서 중복 확인
            foreach (Object tmpItem in listEnableFileExtDefaultN.Items.Cast<Object>().Concat(listEnableFileExtDefaultY.Items.Cast<Object>()))
            {
                if (tmpItem.ToString().Equals(enableExt.ToLower()))
                {
                    System.Windows.MessageBox.Show("이미 등록되어 있습니다.", "오류");
                    tbExtName.Text = "";
                    return;
                }
            }
            if (!DBSqlite.fInsertEnableFileExt(enableExt.ToLower()))
            {
                System.Windows.MessageBox.Show("저장에 실패했습니다.", "오류");
                tbExtName.Text = "";
            }
            else
            {
                // The N list is reloaded from the database rather than appended to, so it shows
                // the stored rows.
                listEnableFileExtDefaultN.Items.Clear();
                foreach (EnableFileExt list in DBSqlite.fSelectEnableFileExt("N"))
                {
                    listEnableFileExtDefaultN.Items.Add(list.Name);
                }
                tbExtName.Text = "";
            }
        }

        /// <summary>
        /// Rebuilds the N list from the database, deleting each row whose name equals the selected
        /// text instead of re-adding it. With nothing selected, the list is left untouched.
        /// </summary>
        private void ListEnableFileExtDefaultN_MouseDoubleClick(Object sender, MouseButtonEventArgs e)
        {
            string strSelectedItem = listEnableFileExtDefaultN.SelectedItem!=null? listEnableFileExtDefaultN.SelectedItem.ToString() : "";
            if (strSelectedItem == "") return;

            listEnableFileExtDefaultN.Items.Clear();
            foreach (EnableFileExt list in DBSqlite.fSelectEnableFileExt("N"))
            {
                if (list.Name == strSelectedItem)
                {
                    DBSqlite.fDeleteEnableFileExt(list.No);
                    continue;
                }
                listEnableFileExtDefaultN.Items.Add(list.Name);
            }
        }

        private void btnLogOut_Click(object sender, RoutedEventArgs e)
        {
            LogOut();
            
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Only fills the text box; the new path takes effect when the sync-folder save runs.
        /// </summary>
        private void btnChangeFolderPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbSyncFolderPath.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// This window stays hidden while the modal seeker is open, and ShowDialog returns when the
        /// seeker closes. By then, any folder the seeker picked has already been written to the
        /// pending fields and the name box.
        /// </summary>
        private void BtnChangeServerFolderPath_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();

            WebView webview = new WebView(WebView.CONST_SEEKER);
            webview.SelectFolder += delegate(string ServerFolderNo,string ServerFolderName) 
            {
                tmpServerFolderNo = ServerFolderNo;
                tmpServerFolderName = ServerFolderName;
                tbServerFolderName.Text = ServerFolderName;
                
            };
            webview.ShowDialog();

            this.Show();
        }

        /// <summary>
        /// Checks in order for a local path, a server folder name and number, and a local path
        /// deeper than a drive root, then asks for confirmation. The window closes before
        /// SaveSyncFolder is raised, so the owner's handler runs after this window is gone.
        /// </summary>
        private void btnSyncFolderSave_Click(object sender, RoutedEventArgs e)
        {
            string strServerFolderNo = tmpServerFolderNo;
            string strServerFolderName = tmpServerFolderName;
            string strSyncFolderPath = tbSyncFolderPath.Text;
            bool bCheckIsCreateServerFolder = (bool)checkIsCreateServerFolder.IsChecked;

            if (strSyncFolderPath == "")
            {
                System.Windows.MessageBox.Show("백업 폴더 경로 설정이 필요합니다.", "오류");
                return;
            }
            else if (strServerFolderName == "" || strServerFolderNo == "")
            {
                System.Windows.MessageBox.Show("업로드 폴더 경로 설정이 필요합니다.", "오류");
                return;
            }
            else if (FolderDepth(strSyncFolderPath) == 1)
            {
                System.Windows.MessageBox.Show("최상위(C,D,E..) 드라이브는 설정 할 수 없습니다.", "오류");
                return;
            }

            if (System.Windows.MessageBox.Show("동기화를 시작하시겠습니까?", "저장 경로 설정", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            this.Close();
            
            SaveSyncFolder(strSyncFolderPath, strServerFolderName, strServerFolderNo, bCheckIsCreateServerFolder);

        }

        /// <summary>
        /// Counts path levels recursively until GetParent returns null: "C:\" gives 1, "C:\Sync"
        /// gives 2, and null or empty gives 0. The save rejects a depth of 1, which is a drive
        /// root.
        /// </summary>
        public int FolderDepth(string path)
        {
            if (string.IsNullOrEmpty(path)) return 0;
            else
            {
                System.IO.DirectoryInfo ParentPath = System.IO.Directory.GetParent(path);
                if (ParentPath == null) return 1;
                else return FolderDepth(ParentPath.FullName) + 1;
            }
        }

        public bool CheckingSpecialText(string txt)
        {
            string regKeyText = "[`'\"\\\\/]";
            Regex rgKeyText = new Regex(regKeyText);
            if (rgKeyText.IsMatch(txt)) {
                return true;
            }
            return false;
        }
    }
}
