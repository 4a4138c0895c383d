using Quartz;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DocsCloudSync.module
{
    /// <summary>
    /// tblfileevent 에 쌓인 이벤트(Status "N")를 서버로 보내는 Quartz 작업. 실행이 끝나면
    /// DocsFileEvent.CreateNewJob 으로 10초 뒤 다음 실행을 만든다.
    /// </summary>
    class DocsFileEventJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            // 백업 중지, 또는 재시작이 시작된 경우 종료
            if (!DocsFileEvent.IsRunning || Config.CheckLimitedAuthKey())
                return Task.CompletedTask;

            List<FileEvent> items = DBSqlite.fSelectFileEvent("N");
            if (items.Count != 0)
            {
                MainView.AddSystemMessage(items);
                foreach (FileEvent item in items)
                {
                    if (!DocsFileEvent.IsRunning) break;
                    SyncFileEvent(item, MainView.AddSystemMessage);
                }
                MainView.EndFileSync();
            }

            // 다음 실행
            if (DocsFileEvent.IsRunning)
                DocsFileEvent.CreateNewJob(context, context.Scheduler);
            return Task.CompletedTask;
        }

        /// <summary>
        /// 이벤트 한 건을 서버에 보내고 결과(Status "Y"/"E", Percent, Message)를 남긴 뒤 로그 테이블로 옮긴다.
        /// 업로드 진행과 결과는 progress 로 알린다.
        /// </summary>
        public static void SyncFileEvent(FileEvent item, Action<FileEvent> progress)
        {
            DocsAPIResult result;
            switch (item.Eventtype)
            {
                case "Created":
                case "Changed":
                    result = UploadFile(item, progress);
                    break;
                case "Renamed":
                    result = DocsAPI.FileChangeName(item.Filetype, item.Rootpath, item.Filename, item.Oldfilename, item.Filepath, item.Oldfilepath);
                    break;
                case "Deleted":
                    // 삭제 동기화가 꺼져 있으면 서버에 보내지 않는다
                    if (Config.EventSyncDelete == "Y")
                        result = DocsAPI.FileDelete(item.Filetype, item.Rootpath, item.Filename, item.Filepath);
                    else
                        result = new DocsAPIResult(true, "삭제 동기화가 꺼져 있어 서버에서 삭제하지 않았습니다.");
                    break;
                default:
                    result = new DocsAPIResult(false, "알 수 없는 이벤트입니다.");
                    break;
            }

            // 이벤트 종료
            item.Status = result.Success ? "Y" : "E";
            if (result.Success) item.Percent = 100;
            item.Message = result.Message;
            DBSqlite.fUpdateFileEvent(item.Eventno, item.Status, item.Percent, item.Message);
            progress(item);
            DBSqlite.fMoveLogFileEvent(item.Eventno);
        }

        /// <summary>
        /// 파일을 UPLOAD_FILE_COUNT(MB) 조각으로 나누어 한 조각씩 올린다. 실패한 조각에서 멈춘다.
        /// </summary>
        private static DocsAPIResult UploadFile(FileEvent item, Action<FileEvent> progress)
        {
            DocsAPIResult result = DocsAPI.FileCheck(item.Rootpath, item.Filename, item.Filepath);
            if (!result.Success) return result;

            FileUpload upload = new FileUpload();
            upload.ValidateFileInfo(item.Filepath);
            if (!upload.Initialize(item.Filepath))
                return new DocsAPIResult(false, upload.Message);

            do
            {
                result = DocsAPI.FileUpload(item.Rootpath, item.Filename, item.Filepath, upload.Createdatetime, upload.Writedatetime, upload.Lastaccessdatetime, upload.Spliteindex, upload.Splitemaxindex, upload.fReadFile());
                if (!result.Success) break;

                item.Percent = upload.fGetPercent();
                DBSqlite.fUpdateFileEvent(item.Eventno, "N", item.Percent, "");
                progress(item);
            } while (upload.fNextReadBuffer());

            upload.UploadEnd();
            return result;
        }
    }
}
