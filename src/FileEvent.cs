/*
 * Holds one row of the file-event table together with values derived from it for display. Both
 * constructors fill the raw fields and then call Initialize, which sets a Korean event-type label,
 * a backup path in which the local root is replaced by the server folder name, and an icon name
 * and colour chosen from the file extension. The reader constructor expects the columns in the
 * fixed order of tblfileevent, which DBSqlite's select-all queries on that table provide. The
 * derived values are computed only during construction, so setting Eventtype, Filepath, Rootpath
 * or Filetype afterwards does not update them.
 */
using System;
using System.Data.SQLite;

namespace DocsCloudSync
{
    public class FileEvent
    {
        /// <summary>
        /// 1-based position in a list built by DBSqlite.fSelectFileEvent; stays 0 for events
        /// created any other way.
        /// </summary>
        private int index;
        private int rowno;
        private int eventno;
        private string eventtype;
        //file,folder
        private string filetype;
        private string rootpath;
        private string filename;
        //filepath
        private string filepath;
        //oldfilename
        private string oldfilename;
        //oldfilepath
        private string oldfilepath;
        private string status;
        private int percent;
        private string message;
        //시도시간
        private string eventtime;
        /// <summary>
        /// Korean label for the event type; stays null for any type other than the four that
        /// Initialize handles.
        /// </summary>
        private string eventtypename;
        /// <summary>
        /// Filepath with the local root replaced by Config.ServerFolderName and every forward slash
        /// turned into a backslash.
        /// </summary>
        private string backupfilepath;
        /// <summary>
        /// Icon name chosen in Initialize from the extension, or Folder for anything that is not a
        /// file.
        /// </summary>
        string fileicon;
        /// <summary>
        /// Colour for the icon, either a colour name or a #AARRGGBB hex string.
        /// </summary>
        string fileiconcolor;
        /// <summary>
        /// No value is checked here, but Initialize needs non-null filepath and rootpath, and a
        /// non-empty rootpath, or it throws.
        /// </summary>
        public FileEvent(int eventno, string eventtype, string filetype, string rootpath, string filename, string filepath, string oldfilename, string oldfilepath, string status, int percent, string message, string eventtime)
        {
            this.eventno = eventno;
            this.eventtype = eventtype;
            this.filetype = filetype;
            this.rootpath = rootpath;
            this.filename = filename;
            this.filepath = filepath;
            this.oldfilename = oldfilename;
            this.oldfilepath = oldfilepath;
            this.status = status;
            this.percent = percent;
            this.message = message;
            this.eventtime = eventtime;

            Initialize();
        }
        //SQlite DataReader
        public FileEvent(SQLiteDataReader rdr)
        {
            //[0]EventNo,[1]EventType,[2]FileType,[3]RootPath,[4]FileName,[5]FilePath,[6]OldFileName,[7]OldFilePath,[8]Status,[9]Percent,[10]Message,[11]EventTime
            eventno  = int.Parse(rdr[0].ToString());
            eventtype = rdr[1].ToString();
            filetype = rdr[2].ToString();
            rootpath = rdr[3].ToString();
            filename = rdr[4].ToString();
            filepath = rdr[5].ToString();
            oldfilename = rdr[6].ToString();
            oldfilepath = rdr[7].ToString();
            status = rdr[8].ToString();
            // The percent is read back from column 9 as text and parsed, whatever type SQLite
            // stored it as.
            percent = int.Parse(rdr[9].ToString());
            message = rdr[10].ToString();
            eventtime = rdr[11].ToString();

            Initialize();
        }
        /// <summary>
        /// Must run after all raw fields are set, since the label, backup path and icon are all
        /// derived from eventtype, filepath, rootpath and filetype.
        /// </summary>
        private void Initialize()
        {
            //Created, Deleted, Changed, Renamed
            switch (eventtype)
            {
                // The comparison is exact and case-sensitive, so an event type such as "created"
                // leaves eventtypename null.
                case "Created":
                    eventtypename = "생성";
                    break;
                case "Changed":
                    eventtypename = "수정";
                    break;
                case "Deleted":
                    eventtypename = "삭제";
                    break;
                case "Renamed":
                    eventtypename = "이름변경";
                    break;
            }
            // For root C:\Docs, a ServerFolderName of Team and file C:\Docs\a\x.txt, this gives
            // Team\a\x.txt.
            backupfilepath = filepath.Replace(rootpath, Config.ServerFolderName);
            backupfilepath = backupfilepath.Replace('/', '\\');

            // Only the exact string "file" is treated as a file; any other value, including null,
            // takes the folder branch.
            if (filetype == "file")
                {
                // GetExtension returns the extension with its leading dot, or an empty string when
                // there is none.
                fileicon = System.IO.Path.GetExtension(filepath);
                fileicon = fileicon.Replace(".", "");
                // For Report.PDF the extension becomes PDF, is lowercased to pdf, and selects
                // FilePdfOutline in red.
                switch (fileicon.ToLower())
                {
                    case "docx":
                    case "doc":
                        fileicon = "FileWordOutline";
                        fileiconcolor = "blue";
                        break;
                    case "pdf":
                        fileicon = "FilePdfOutline";
                        fileiconcolor = "red";
                        break;
                    case "xlsx":
                    case "xls":
                        fileicon = "FileExcelOutline";
                        fileiconcolor = "green";
                        break;
                    case "pot":
                    case "ppsx":
                    case "ppsm":
                    case "pps":
                    case "pptx":
                    case "ppt":
                        fileicon = "FilePowerpointOutline";
                        fileiconcolor = "orange";
                        break;
                    case "jpg":
                    case "jpeg":
                    case "jpe":
                    case "gif":
                    case "png":
                    case "bmp":
                        fileicon = "FileImageOutline";
                        fileiconcolor = "#FFA6A2A2";
                        break;
                    case "avi":
                    case "mpg":
                    case "mpeg":
                    case "mpe":
                    case "wmv":
                    case "asx":
                    case "flv":
                    case "rm":
                    case "mov":
                    case "dat":
                        fileicon = "FileMovieOutline";
                        fileiconcolor = "#FFA6A2A2";
                        break;
                    case "mp3":
                    case "ogg":
                    case "wma":
                    case "wav":
                    case "au":
                    case "mid":
                        fileicon = "FileAudioOutline";
                        fileiconcolor = "#FFA6A2A2";
                        break;
                    case "zip":
                    case "alz":
                    case "war":
                    case "ace":
                    case "arc":
                    case "arj":
                    case "b64":
                    case "bh":
                    case "bhx":
                    case "bin":
                    case "bz2":
                    case "cab":
                    case "ear":
                    case "enc":
                    case "gz":
                    case "ha":
                    case "hqx":
                    case "img":
                    case "ice":
                    case "jar":
                    case "rar":
                    case "tar":
                    case "tgz":
                    case "uue":
                    case "xxe":
                    case "z":
                    case "zoo":
                        fileicon = "FileArchiveOutline";
                        fileiconcolor = "#FFE400";
                        break;
                    // Files with no extension and any extension not listed above get the generic
                    // outline icon in grey.
                    default:
                        fileicon = "FileOutline";
                        fileiconcolor = "#FFA6A2A2";
                        break;
                }
            }
            else
            {
                // Folders and every filetype other than "file" share one icon and colour.
                fileicon = "Folder";
                fileiconcolor = "#FFE400";
            }
        }
        public string FileIconColor
        {
            get
            {
                return fileiconcolor;
            }
        }
        public string FileIcon
        {
            get
            {
                return fileicon;
            }
            
        }
        public int Eventno
        {
            get
            {
                return eventno;
            }

            set
            {
                eventno = value;
            }
        }

        public string Eventtype
        {
            get
            {
                return eventtype;
            }

            set
            {
                eventtype = value;
            }
        }

        public string Filetype
        {
            get
            {
                return filetype;
            }

            set
            {
                filetype = value;
            }
        }

        public string Filename
        {
            get
            {
                return filename;
            }

            set
            {
                filename = value;
            }
        }

        public string Filepath
        {
            get
            {
                return filepath;
            }

            set
            {
                filepath = value;
            }
        }

        public string Oldfilename
        {
            get
            {
                return oldfilename;
            }

            set
            {
                oldfilename = value;
            }
        }

        public string Oldfilepath
        {
            get
            {
                return oldfilepath;
            }

            set
            {
                oldfilepath = value;
            }
        }

        public string Status
        {
            get
            {
                return status;
            }

            set
            {
                status = value;
            }
        }

        public int Percent
        {
            get
            {
                return percent;
            }

            set
            {
                percent = value;
            }
        }
        public string GetPercent
        {
            get
            {
                // Appends a percent sign for display, so a percent of 45 shows as 45%.
                return percent+"%";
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

        public string Eventtime
        {
            get
            {
                return eventtime;
            }

            set
            {
                eventtime = value;
            }
        }

        public string Rootpath
        {
            get
            {
                return rootpath;
            }

            set
            {
                rootpath = value;
            }
        }

        public int Index
        {
            get
            {
                return index;
            }

            set
            {
                index = value;
            }
        }

        public string Eventtypename
        {
            get
            {
                return eventtypename;
            }

            set
            {
                eventtypename = value;
            }
        }

        public int Rowno
        {
            get
            {
                return rowno;
            }

            set
            {
                rowno = value;
            }
        }

        /// <summary>
        /// Holds the value worked out in Initialize; setting it directly replaces that value
        /// without changing Filepath.
        /// </summary>
        public string Backupfilepath
        {
            get
            {
                return backupfilepath;
            }

            set
            {
                backupfilepath = value;
            }
        }
    }
}
