/*
 * Records file-system changes under a sync folder as event rows through DBSqlite.fInsertFileEvent.
 * Two watchers cover the tree. A FileSystemWatcher limited to directory-name changes reports
 * folder deletes and renames, and a SafeFileSystemWatcher with file-name, size and last-write
 * filters reports file creates, changes, deletes and renames. File events must pass ValidateFile,
 * which rejects empty files, names with no extension or with a tilde in it, and extensions in the
 * excluded list; that list comes from the database plus tmp. Folder events are stored without
 * filtering. The constructor builds, wires and starts both watchers, ChangePath moves them, and
 * Clear disposes them.
 */
using DocsCloudSync.module.filewatcher;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Windows;

namespace DocsCloudSync
{
    class DocsFileWatcher
    {
        // 폴더경로
        private string folderpath = null;

        // 폴더 이벤트 처리기, 파일 이벤트 처리기
        private FileSystemWatcher folderwatcher = null;
        private SafeFileSystemWatcher filewatcher = null;

        // 업로드 제외 파일 확장자
        private List<string> EnableFileExt = null;

        /// <summary>
        /// The order matters here. The extension list is loaded before handlers are wired, because
        /// every file handler calls ValidateFile and ValidateFile reads that list. Start runs last,
        /// so no event is raised before the handlers exist.
        /// </summary>
        public DocsFileWatcher(string path)
        {
            folderpath = path;
            
            folderwatcher = GetFileSystemWatcher(NotifyFilters.DirectoryName);
            filewatcher = GetSafeFileSystemWatcher(NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite);

            // 업로드 제외 파일 확장자 가져오기
            EnableFileExt = DBSqlite.fSelectEnableFileExt();

            // 임시파일 타입 추가
            EnableFileExt.Add("tmp");
            // 폴더 삭제/이름변경 이벤트             
            folderwatcher.Deleted += new FileSystemEventHandler(Folderwatcher_Deleted);            
            // The folder watcher has no Created handler, so a new folder adds no row of its own;
            // files created inside it are still reported by the file watcher, which includes
            // subdirectories.
            folderwatcher.Renamed += new RenamedEventHandler(Folderwatcher_Renamed);

            // 파일 추가/변경/삭제/이름변경 이벤트
            filewatcher.Created += new FileSystemEventHandler(Filewatcher_Changed);
            // Created and Changed share one handler, and that handler stores e.ChangeType as the
            // event name, so the row reads Created or Changed as raised.
            filewatcher.Changed += new FileSystemEventHandler(Filewatcher_Changed);
            filewatcher.Deleted += new FileSystemEventHandler(Filewatcher_Deleted);
            filewatcher.Renamed += new RenamedEventHandler(Filewatcher_Renamed);

            // 감시 시작
            Start();
        }

        /// <summary>
        /// The folder is recreated if it has gone missing, because enabling events on a watcher
        /// whose path no longer exists throws. ChangePath depends on this too.
        /// </summary>
        public void Start()
        {
            // 동기화 대상 폴더 체크
            DirectoryInfo di = new DirectoryInfo(folderpath);
            if (!di.Exists)
            {
                di.Create();
            }

            folderwatcher.EnableRaisingEvents = true;
            filewatcher.EnableRaisingEvents = true;
        }

        public void Stop()
        {
            folderwatcher.EnableRaisingEvents = false;
            filewatcher.EnableRaisingEvents = false;
        }

        /// <summary>
        /// Events are switched off while Path is reassigned. folderpath is updated as well, because
        /// every handler writes it into the row as the sync root.
        /// </summary>
        public void ChangePath(string path)
        {
            Stop();
            folderpath = path;
            folderwatcher.Path = path;
            filewatcher.Path = path;
            Start();
        }

        /// <summary>
        /// 감시 정보 초기화
        /// </summary>
        public void Clear()
        {
            // Disposed watchers cannot be restarted, so Start or ChangePath must not be called on
            // this instance afterwards; DocsFileEvent.Clear drops the instance for this reason.
            Stop();
            folderwatcher.Dispose();
            filewatcher.Dispose();
        }

        /// <summary>
        /// Both helpers watch the whole tree below folderpath with a *.* filter, which leaves the
        /// selection of events to NotifyFilter and ValidateFile.
        /// </summary>
        private FileSystemWatcher GetFileSystemWatcher(NotifyFilters notifilters)
        {
            FileSystemWatcher _watcher = new FileSystemWatcher(folderpath);
            _watcher.Filter = "*.*";
            _watcher.NotifyFilter = notifilters;
            _watcher.Error += watcher_Error;
            _watcher.IncludeSubdirectories = true; // 자식 폴더도 포함 여부
            return _watcher;
        }
        private SafeFileSystemWatcher GetSafeFileSystemWatcher(NotifyFilters notifilters)
        {
            SafeFileSystemWatcher _watcher = new SafeFileSystemWatcher(folderpath);
            _watcher.Filter = "*.*";
            _watcher.NotifyFilter = notifilters;
            _watcher.Error += watcher_Error;
            _watcher.IncludeSubdirectories = true; // 자식 폴더도 포함 여부
            return _watcher;
        }

        #region 파일 트리거

        private void Filewatcher_Renamed(object sender, RenamedEventArgs e)
        {
            if (ValidateFile(e.FullPath))
            {
                // Only the new path is validated. Renaming an excluded file to a valid name is
                // therefore recorded as a rename, while renaming any file to an excluded name is
                // dropped. The old name and the old full path fill the two fields that the other
                // events leave empty.
                DBSqlite.fInsertFileEvent("Renamed", "file", folderpath, Path.GetFileName(e.Name), e.FullPath, Path.GetFileName(e.OldName), e.OldFullPath, "N", 0, "");
            }
        }

        private void Filewatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // A deleted file no longer exists, so ValidateFile skips its size check and judges the
            // file by extension alone.
            if (ValidateFile(e.FullPath))
            {
                DBSqlite.fInsertFileEvent("Deleted", "file", folderpath, Path.GetFileName(e.Name), e.FullPath, "", "", "N", 0, "");
            }
        }

        private void Filewatcher_Changed(object sender, FileSystemEventArgs e)
        {
            if (ValidateFile(e.FullPath))
            {
                DBSqlite.fInsertFileEvent(e.ChangeType.ToString(), "file", folderpath, Path.GetFileName(e.Name), e.FullPath, "", "", "N", 0, "");
            }
        }

        #endregion

        #region 폴더 트리거
        private void Folderwatcher_Renamed(object sender, RenamedEventArgs e)
        {
            // Folder events skip ValidateFile, so a folder name with a dot or a tilde is still
            // recorded.
            DBSqlite.fInsertFileEvent("Renamed", "folder", folderpath, Path.GetFileName(e.Name), e.FullPath, Path.GetFileName(e.OldName), e.OldFullPath, "N", 0, "");
        }

        private void Folderwatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            DBSqlite.fInsertFileEvent("Deleted", "folder", folderpath, Path.GetFileName(e.Name), e.FullPath, "", "", "N", 0, "");
        }

        #endregion

        private void watcher_Error(object sender, ErrorEventArgs e)
        {
        }

        /// <summary>
        /// 파일이 업로드 대상인지 확인
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool ValidateFile(string path)
        {
            // Examples: report.docx of 10 bytes passes, and the same file at 0 bytes fails. In
            // ~$a.docx the extension is docx, so it passes; doc~ contains a tilde, so a file
            // ending in it fails. Makefile has no extension and fails, and a.TMP matches tmp and
            // fails. Any exception, such as a malformed path, also returns false.
            try
            {
                System.IO.FileInfo f = new System.IO.FileInfo(path);
                // The extension is lower-cased and its dot removed, so an entry in EnableFileExt
                // only matches when it is stored lower-case and without a dot.
                string fileext = f.Extension.Replace(".", "").ToLower();

                // 파일 존재
                if (f.Exists)
                {
                    // 0Kbyte 파일이면 업로드 안함
                    if (f.Length < 1)
                    {
                        return false;
                    }
                }
                // 임시파일, 확장자 체크
                if (fileext.Contains("~") || EnableFileExt.Contains(fileext) || fileext == "")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

    }
}
