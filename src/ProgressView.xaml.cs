/*
 * Shows a window that mirrors the sync server's folder list as local folders under the sync
 * folder. Only type CONST_CREATE_FOLDER does any work. For that type the constructor starts
 * createFolder on a worker thread and then blocks in ShowDialog. The worker calls the API, creates
 * each missing folder, and sends every progress update and the final Close to the UI thread
 * through the Dispatcher. The Stop button asks for confirmation, then aborts the worker and closes
 * the window.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace DocsCloudSync
{
    /// <summary>
    /// ProgressView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ProgressView : Window
    {
        private Thread thread = null;

        public const int CONST_CREATE_FOLDER = 0;

        public ProgressView(int type)
        {
            InitializeComponent();
            // Subtracting the window's size from the work area's size places the window in the
            // bottom-right corner.
            this.Left = SystemParameters.WorkArea.Width - this.Width;
            this.Top = SystemParameters.WorkArea.Height - this.Height;

            progress.Minimum = 0.00;
            progress.Maximum = 100.00;

            switch (type)
            {
                case CONST_CREATE_FOLDER:
                    lbTitle.Content = "전체 파일 검색 중..";

                    btnStop.Click += (object sender, RoutedEventArgs e) =>
                    {
                        if (MessageBox.Show("폴더 생성을 중지하시면 생성되지 않는 폴더가 존재할 수 있습니다.\n그래도 중지하겠습니까?", "중지", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                            {
                                if (thread != null) thread.Abort();
                                Thread.Sleep(2000);
                                this.Close();
                            }));
                        }
                    };

                    // The thread is started before ShowDialog, because ShowDialog does not return
                    // until the window closes. The worker's Dispatcher.Invoke calls are handled by
                    // that dialog's message loop.
                    thread = new Thread(createFolder);
                    thread.Start();
                    this.ShowDialog();

                    break;
                // Any other type closes the window at once.
                default: this.Close(); break;
            }
        }

        private void createFolder()
        {
            // 동기화 서버 폴더 리스트 가져오기
            DocsAPIResult result = DocsAPI.GetFolderList();
            if(result.Success == false)
            {
                // 폴더생성 실패
                MessageBox.Show("폴더 목록 조회에 실패했습니다", "중지");
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    this.Close();
                }));
                return;
            }

            // 폴더 리스트 생성
            for (int idx = 0; idx <  result.Data.Count(); idx++)
            {
                var Node = result.Data[idx];
                string folderName = "";
                // 항목이 빠졌거나, 폴더 이름에 쓸 수 없는 문자가 있거나, 권한이 없는 폴더는 건너뛴다
                try
                {
                    folderName = Node.SelectToken("FolderName").ToString();
                    string folderPath = Node.SelectToken("FolderPath").ToString();

                    // 로컬 폴더 생성
                    string localPath = Config.SyncFolderPath + "/" + folderPath;
                    // The server path is joined under the sync folder, and the folder is created
                    // only if the result resolves inside it. For example, a FolderPath of ../x
                    // resolves above the root and is skipped.
                    if (IsInsideFolder(Config.SyncFolderPath, localPath))
                    {
                        DirectoryInfo di = new DirectoryInfo(localPath);
                        if (!di.Exists)
                        {
                            di.Create();
                        }
                    }
                }
                catch (Exception)
                {
                }

                // 상태 표시
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
                {
                    // Runs after every item, including skipped ones, so the counter reaches the
                    // total. folderName stays empty if reading it failed.
                    lbMessage.Content = "[" + (idx + 1) + "/" + result.Data.Count() + "] " + folderName;
                    // For example, item 3 of 8 gives 37.5, which the label shows as 37 %.
                    progress.Value = ((double)(idx + 1) / result.Data.Count()) * 100;
                    lbPercent.Content = Math.Truncate(progress.Value) + " %";
                }));
            }

            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Both paths are normalised with GetFullPath and given a trailing separator before the
        /// prefix test. This keeps a sibling such as C:\Sync2 from matching the root C:\Sync\, and
        /// the root itself counts as inside. Case is ignored, as with Windows file names.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            string separator = Path.DirectorySeparatorChar.ToString();
            string root = Path.GetFullPath(basePath + "/");
            if (!root.EndsWith(separator)) root += separator;
            string full = Path.GetFullPath(path);
            if (!full.EndsWith(separator)) full += separator;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
    }
}
