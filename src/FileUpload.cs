/*
 * Holds one file being uploaded and hands it out as base64 chunks. ValidateFileInfo resets the
 * state and captures the name, extension, size and timestamps, using the current time when the
 * file is missing. Initialize then opens the file, or a copy when the file cannot be opened
 * exclusively; it also sets the chunk size from Config, computes the chunk count and positions the
 * stream at the current chunk. Callers then alternate fReadFile and fNextReadBuffer, read progress
 * from fGetPercent, and close the stream with UploadEnd or Clear. Chunk count and last-chunk size
 * come from Filesize, so ValidateFileInfo must run before Initialize.
 */
using System;
using System.IO;

namespace DocsCloudSync
{
    class FileUpload
    {
        // Fields

        private string filename = null;
        private string ext = null;
        private System.IO.Stream filestream = null;
        private long filesize = 0;
        private int spliteindex = 0;
        private int splitemaxindex = 0;
        private int splitesize = 0;
        private string message = null;
        /// <summary>
        /// This single temp file beside the exe is overwritten by each copy, so only one copied
        /// upload can be in progress at a time.
        /// </summary>
        private string copyfilepath = AppDomain.CurrentDomain.BaseDirectory + "copyfile.temp";

        private string createdatetime = null;
        private string writedatetime = null;
        private string lastaccessdatetime = null;

        /// <summary>
        /// Chunk index, chunk count and chunk size are not reset here; Initialize sets them again.
        /// </summary>
        public void Clear()
        {
            this.UploadEnd();
            Message = "";
            filesize = 0;
            Createdatetime = "";
            Writedatetime = "";
            Lastaccessdatetime = "";
            filename = "";
            ext = "";
        }

        public void UploadEnd()
        {
            if (filestream != null) filestream.Close();
            filestream = null;
        }

        /// <summary>
        /// Never returns false. Only the captured fields differ between an existing file and a
        /// missing one.
        /// </summary>
        public bool ValidateFileInfo(string path)
        {

            Clear();

            FileInfo f = new FileInfo(path);

            if (f.Exists)
            {
                filename = f.Name;
                ext = f.Extension.Replace(".", "");
                filesize = f.Length;
                Createdatetime = f.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                Writedatetime = f.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                Lastaccessdatetime = f.LastAccessTime.ToString("yyyy-MM-dd HH:mm:ss");
            }
            else
            {
                filename = f.Name;
                ext = f.Extension.Replace(".", "");
                filesize = 0;
                Createdatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Writedatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                Lastaccessdatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return true;
        }


        /// <summary>
        /// Retries only on IOException, up to Config.REPAT_MAX_COUNT times, with a 10-second pause
        /// and Message set each time; other exceptions propagate. For example, with a count of 3, a
        /// file that stays locked costs about 30 seconds before false is returned.
        /// </summary>
        public bool Initialize(string path)
        {
            int repet = 0;
            while (repet < Config.REPAT_MAX_COUNT)
            {
                try
                {
                    string copyPath = path;

                    // 파일 복사
                    if (!IsReadFile(path))
                    {
                        // A file held open elsewhere is copied over the shared temp file, and the
                        // copy is read instead. If the copy itself fails with IOException, the
                        // loop tries again.
                        copyPath = copyfilepath;
                        System.IO.File.Copy(path, copyPath, true);
                    }
                    // 복사 파일을 읽기 전용 모드로 열기
                    this.filestream = new FileStream(copyPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.None);


                    // Chunk numbering starts at 1, so fGetFileIndex gives offset 0 for the first
                    // chunk.
                    this.spliteindex = 1;
                    this.splitesize = Config.UPLOAD_FILE_COUNT;
                    // 업로드 횟수 설정
                    this.splitemaxindex = this.fGetTotalSendCount();
                    // 파일 서버에 업로드될 위치 설정
                    this.filestream.Position = this.fGetFileIndex();

                    return true;
                }
                catch (IOException ex)
                {
                    Message = "다른 프로세스에서 사용중입니다.";
                    if (filestream != null)
                    {
                        filestream.Close();
                    }
                    System.Threading.Thread.Sleep(10000);
                    repet++;
                    continue;
                }
            }

            return false;
        }

        /// <summary>
        /// 파일 읽기 가능 여부
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public bool IsReadFile(string filepath)
        {
            // Opens the file with FileShare.None and closes it at once. Any exception counts as
            // unreadable: the file being open elsewhere, missing, or access being denied.
            bool result = false;
            try
            {
                using (new FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, FileShare.None))
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                result = false;
            }
            return result;

        }

        /// <summary>
        /// The stream is not repositioned here, because sequential reads in fReadFile already leave
        /// it at the next chunk. At the last chunk the index is put back, so it stays at
        /// splitemaxindex. For example, with 3 chunks, calls starting from index 1 return true,
        /// true, false and end at 3.
        /// </summary>
        public bool fNextReadBuffer()
        {
            this.spliteindex++;
            if (this.spliteindex <= this.splitemaxindex)
            {
                return true;
            }
            else
            {
                this.spliteindex--;
                return false;
            }
        }

        public string fReadFile()
        {
            // The size depends on the current chunk index, so the last chunk asks for only the
            // bytes that remain.
            int bufferSize = this.fGetBufferSize();
            byte[] fileBuffer = new byte[bufferSize];

            // Read until the buffer is full or the file ends; only the bytes read are sent.
            int readSize = 0, count;
            while (readSize < bufferSize && (count = this.filestream.Read(fileBuffer, readSize, bufferSize - readSize)) > 0)
                readSize += count;

            return Convert.ToBase64String(fileBuffer, 0, readSize);
        }

        public int fGetPercent()
        {
            // Example: chunk 3 of 4 gives 75. An empty file has zero chunks: its one send is 100.
            if (this.splitemaxindex == 0) return 100;
            return (int)((float)this.spliteindex / this.splitemaxindex * 100);
        }

        public long fGetFileIndex()
        {
            // The multiplication is done in long. With 2 MB chunks and index 3, the offset is 2 ×
            // 1,048,576 × 2 = 4,194,304 bytes; an offset past the end is capped at Filesize.
            long findex = (long)this.Splitesize * (1024 * 1024) * (this.spliteindex - 1);
            if (findex < this.Filesize)
            {
                return findex;
            }
            else
            {
                return this.Filesize;
            }
        }

        public int fGetBufferSize()
        {

            // A 5,242,880-byte file with 2 MB chunks has 3 chunks. Chunks 1 and 2 are 2,097,152
            // bytes each, and chunk 3 is 5,242,880 − 4,194,304 = 1,048,576 bytes. An index past
            // the count gives 0.
            long chunkBytes = this.Splitesize * (1024 * 1024);
            if (this.spliteindex < this.splitemaxindex)
            {
                return (int)chunkBytes;


            }
            else if (this.spliteindex == this.splitemaxindex)
            {
                return (int)(this.Filesize - chunkBytes * (this.spliteindex - 1));
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Rounds up: 5,242,880 / 2,097,152 is 2 with a remainder, so the count is 3. An empty file
        /// gives 0, which fGetPercent reports as 100.
        /// </summary>
        public int fGetTotalSendCount()
        {
            long chunkBytes = this.Splitesize * (1024 * 1024);

            long result = this.Filesize / chunkBytes;
            if (this.Filesize % chunkBytes != 0)
                result++;

            return (int)result;
        }

        public string Filename
        {
            get
            {
                return this.filename;
            }
            set
            {
                this.filename = value;
            }
        }

        public string Ext
        {
            get
            {
                return this.ext;
            }
            set
            {
                this.ext = value;
            }
        }
        public int Spliteindex
        {
            get
            {
                return this.spliteindex;
            }
            set
            {
                this.spliteindex = value;
            }
        }
        public int Splitesize
        {
            get
            {
                return this.splitesize;
            }
            set
            {
                this.splitesize = value;
            }
        }
        public long Filesize
        {
            get
            {
                return this.filesize;
            }
            set
            {
                this.filesize = value;
            }
        }
        public int Splitemaxindex
        {
            get
            {
                return this.splitemaxindex;
            }
            set
            {
                this.splitemaxindex = value;
            }
        }

        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }

        public string Createdatetime
        {
            get
            {
                return this.createdatetime;
            }
            set
            {
                this.createdatetime = value;
            }
        }

        public string Writedatetime
        {
            get
            {
                return this.writedatetime;
            }
            set
            {
                this.writedatetime = value;
            }
        }

        public string Lastaccessdatetime
        {
            get
            {
                return this.lastaccessdatetime;
            }
            set
            {
                this.lastaccessdatetime = value;
            }
        }
    }


}
