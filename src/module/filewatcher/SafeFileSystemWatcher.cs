/*
 * Events flow from the FileSystemWatcher's callbacks through Enqueue into a shared list. Run takes
 * them from the front and hands them to Raise, which picks the public event by argument type.
 * Dispose sets a flag under the same lock and pulses it; that ends the worker and makes later
 * Enqueue calls drop their events. The worker starts in the constructor, but the inner watcher
 * raises nothing until EnableRaisingEvents is set, so handlers can be attached before that.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace DocsCloudSync.module.filewatcher
{
    /// <summary>
    /// FileSystemWatcher 를 감싼 감시기. 감시기 콜백에서는 이벤트를 큐에 넣기만 하고, 작업 스레드 하나가
    /// 순서대로 이벤트를 발생시킨다. 그래서 처리기(DB insert)가 감시기 버퍼를 붙잡지 않는다.
    /// 같은 경로의 Created/Changed 이벤트가 큐에 남아 있으면 새 Changed 이벤트는 버린다 (저장 한 번에 업로드 한 번).
    /// </summary>
    class SafeFileSystemWatcher : IDisposable
    {
        private FileSystemWatcher watcher = null;
        /// <summary>
        /// Shared by the watcher's callback threads and the worker; every access happens inside
        /// lock(queue), and the same object is the monitor for Wait and Pulse.
        /// </summary>
        private List<EventArgs> queue = new List<EventArgs>();
        private Thread worker = null;
        private bool disposed = false;

        public event FileSystemEventHandler Created;
        public event FileSystemEventHandler Changed;
        public event FileSystemEventHandler Deleted;
        public event RenamedEventHandler Renamed;
        public event ErrorEventHandler Error;

        public SafeFileSystemWatcher(string path)
        {
            watcher = new FileSystemWatcher(path);
            watcher.Created += (sender, e) => Enqueue(e);
            watcher.Changed += (sender, e) => Enqueue(e);
            watcher.Deleted += (sender, e) => Enqueue(e);
            watcher.Renamed += (sender, e) => Enqueue(e);
            watcher.Error += (sender, e) => Enqueue(e);

            worker = new Thread(Run);
            // A background thread, so a watcher that is never disposed does not keep the process
            // alive.
            worker.IsBackground = true;
            worker.Start();
        }

        public string Path { get => watcher.Path; set => watcher.Path = value; }
        public string Filter { get => watcher.Filter; set => watcher.Filter = value; }
        public NotifyFilters NotifyFilter { get => watcher.NotifyFilter; set => watcher.NotifyFilter = value; }
        public bool IncludeSubdirectories { get => watcher.IncludeSubdirectories; set => watcher.IncludeSubdirectories = value; }
        public bool EnableRaisingEvents { get => watcher.EnableRaisingEvents; set => watcher.EnableRaisingEvents = value; }

        private void Enqueue(EventArgs e)
        {
            lock (queue)
            {
                if (disposed) return;

                // 대기 중인 같은 경로의 Created/Changed 가 있으면 Changed 는 버린다
                FileSystemEventArgs fe = e as FileSystemEventArgs;
                // Example: saving a.txt queues Created, then two Changed arrive; with Created
                // still queued, both Changed are dropped, and handlers see one Created. Once the
                // worker has taken that Created, a new Changed for a.txt is queued again.
                if (fe != null && fe.ChangeType == WatcherChangeTypes.Changed
                    && queue.OfType<FileSystemEventArgs>().Any(x => x.FullPath == fe.FullPath
                        && (x.ChangeType == WatcherChangeTypes.Created || x.ChangeType == WatcherChangeTypes.Changed)))
                    return;

                queue.Add(e);
                // One Pulse is enough because only the single worker thread waits on this monitor.
                Monitor.Pulse(queue);
            }
        }

        private void Run()
        {
            while (true)
            {
                EventArgs e;
                lock (queue)
                {
                    while (queue.Count == 0 && !disposed) Monitor.Wait(queue);
                    // Checked after waking, so Dispose ends the worker even if it was woken with
                    // items still present.
                    if (disposed) return;
                    e = queue[0];
                    queue.RemoveAt(0);
                }

                // 처리기의 오류는 Error 로 넘긴다
                try
                {
                    // Raised outside the lock, so a slow handler never blocks Enqueue on the
                    // watcher's callback threads.
                    Raise(e);
                }
                catch (Exception ex)
                {
                    Error?.Invoke(this, new ErrorEventArgs(ex));
                }
            }
        }

        private void Raise(EventArgs e)
        {
            if (e is ErrorEventArgs)
            {
                Error?.Invoke(this, (ErrorEventArgs)e);
                return;
            }
            // Tested before the cast below because RenamedEventArgs derives from
            // FileSystemEventArgs.
            if (e is RenamedEventArgs)
            {
                Renamed?.Invoke(this, (RenamedEventArgs)e);
                return;
            }
            // Only Error, Renamed and FileSystemEventArgs are ever queued, so this cast holds; a
            // change type other than the three cases raises nothing.
            FileSystemEventArgs fe = (FileSystemEventArgs)e;
            switch (fe.ChangeType)
            {
                case WatcherChangeTypes.Created:
                    Created?.Invoke(this, fe);
                    break;
                case WatcherChangeTypes.Changed:
                    Changed?.Invoke(this, fe);
                    break;
                case WatcherChangeTypes.Deleted:
                    Deleted?.Invoke(this, fe);
                    break;
            }
        }

        public void Dispose()
        {
            lock (queue)
            {
                disposed = true;
                queue.Clear();
                Monitor.Pulse(queue);
            }
            // Done after leaving the lock; a callback already running then sees disposed set and
            // drops its event.
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
        }
    }
}
