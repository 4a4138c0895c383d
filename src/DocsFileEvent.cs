/*
 * Links a folder watcher to a Quartz scheduler that runs the sync job. SettingFolderWatcher
 * creates or repoints the one DocsFileWatcher, which records file events. Start builds the
 * scheduler on its first call and clears its jobs on later calls. On the first backup it also
 * records every existing valid file as a Created event, then sets the shared IsRunning flag and
 * schedules DocsFileEventJob to fire at once. CreateNewJob clears a given scheduler and schedules
 * the same job identity again ten seconds ahead. Stop only clears the flag and saves the stop
 * time, while Clear also disposes the watcher.
 */
using DocsCloudSync.module;
using Quartz;
using Quartz.Impl;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;

namespace DocsCloudSync
{
    class DocsFileEvent
    {
        private DocsFileWatcher watcher = null;

        public DocsFileEvent()
        {
        }

        /// <summary>
        /// The folder is created first because the watcher constructor starts FileSystemWatchers on
        /// it, and those require an existing path. Later calls reuse the same watcher through
        /// ChangePath instead of building a second one.
        /// </summary>
        public void SettingFolderWatcher(string folderpath)
        {
            if (!System.IO.Directory.Exists(folderpath))
            {
                System.IO.Directory.CreateDirectory(folderpath);
            }

            if (this.watcher == null)
            {
                this.watcher = new DocsFileWatcher(folderpath);
            }
            else
            {
                this.watcher.ChangePath(folderpath);
            }
        }

        /// <summary>
        /// Static, so one value is shared by every instance, and Toggle reads it to choose between
        /// Stop and Start.
        /// </summary>
        public static bool IsRunning = false;

        public void Toggle()
        {
            if (IsRunning)
                Stop();
            else
                Start();
        }


        IScheduler scheduler = null;
        /// <summary>
        /// Callers get no task to await, since the method is async void, so it returns before the
        /// scheduler work below has finished.
        /// </summary>
        public async void Start()
        {
            if (scheduler == null)
            {
                NameValueCollection props = new NameValueCollection
                {
                    { "quartz.serializer.type", "binary" }
                };
                StdSchedulerFactory factory = new StdSchedulerFactory(props);
                scheduler = await factory.GetScheduler();
            }
            else
            {
                // A later Start reuses the existing scheduler and removes its jobs first, so the
                // fixed identity myJob/group1 scheduled below does not collide with the one left
                // from the previous run.
                await scheduler.Clear();
            }


            if (!scheduler.IsStarted)
                await scheduler.Start();

            IJobDetail job = JobBuilder.Create<DocsFileEventJob>()
                .WithIdentity("myJob", "group1")
                .Build();

            // A trigger built with StartNow and no schedule fires only once; further runs come
            // from CreateNewJob scheduling a new trigger.
            ITrigger trigger = TriggerBuilder.Create()
                .WithIdentity("myTrigger", "group1")
                .StartNow()
                .Build();

            // 백업 최초 시작: 폴더에 이미 있는 파일을 Created 이벤트로 등록
            if (Config.BackupStartTime == "" && this.watcher != null)
            {
                // Subfolders are scanned too, and only files that the watcher's ValidateFile
                // accepts are stored, so this seeding applies the same filters as live events.
                // SetupBackupStartTime is called only after the events are stored.
                FileInfo[] files = new DirectoryInfo(Config.SyncFolderPath).GetFiles("*", SearchOption.AllDirectories);
                DBSqlite.fInsertFileEvent(files.Where(f => this.watcher.ValidateFile(f.FullName)).ToArray(), Config.SyncFolderPath, "Created");
                Config.SetupBackupStartTime();
            }

            // 이벤트 실행
            IsRunning = true;
            await scheduler.ScheduleJob(job, trigger);

        }


        /// <summary>
        /// The scheduler and the watcher are left as they are; only the flag and the saved stop
        /// time change.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
            // 백업 종료 시간 저장
            Config.SetupBackupStopTime();
        }

        public void Clear()
        {
            Stop();
            if (this.watcher != null) this.watcher.Clear();  // 감시 데이터 비우기
            this.watcher = null;  // 비운 감시기는 다시 쓸 수 없으므로 다음 SettingFolderWatcher 가 새로 만든다
        }

        /// <summary>
        /// Removes every job and trigger from the given scheduler, then schedules a fresh
        /// myJob/group1 to fire once, ten seconds from now.
        /// </summary>
        public async static void CreateNewJob(IJobExecutionContext context, IScheduler sched)
        {
            await sched.Clear();

            IJobDetail job2 = JobBuilder.Create<DocsFileEventJob>()
            .WithIdentity("myJob", "group1")
            .Build();

            ITrigger trigger2 = TriggerBuilder.Create()
                .WithIdentity("myTrigger", "group1")
                .StartAt(DateTime.Now.AddSeconds(10))
                .Build();

            await sched.ScheduleJob(job2, trigger2);
        }
    }
}
