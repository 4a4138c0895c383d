/*
 * Keeps the sync client's local state in an SQLite file under the application's Dll folder:
 * configuration rows, a user table, a table of file events with a log table that finished rows are
 * moved into, and a list of allowed file extensions. Each database method opens its own pooled
 * connection from fGetConnectionString and works inside a lock on the shared LockObject, so calls
 * from different threads in the process run one at a time. Writes go through fRunQuery, which
 * reports success only when at least one row changed, and reads build model objects straight from
 * the data reader. On a fresh install fCreateDB has to run before the other calls so that the
 * tables exist.
 */
using DocsCloudSync.model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace DocsCloudSync
{
    class DBSqlite
    {
        /// <summary>
        /// Single monitor used by every query method through LockObject; being static, it orders
        /// database access across all callers in the process.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Path of the database file itself, a file named dev with no extension inside Dll under
        /// the base directory; the hide and show methods change this same file.
        /// </summary>
        private static string filepath = System.AppDomain.CurrentDomain.BaseDirectory + @"Dll/dev";
        public static string fGetConnectionString()
        {
            // Each method opens and closes a fresh connection, so pooling lets those connections
            // be reused, with up to 100 kept in the pool.
            return "Data Source=" + filepath + ";Pooling=True;Max Pool Size=100;";
        }
        public static void fHideDBFile()
        {
            // ORing in Hidden keeps every other attribute bit already set; File.GetAttributes
            // throws if the file does not exist yet.
            File.SetAttributes(filepath, File.GetAttributes(filepath) | FileAttributes.Hidden);
        }
        public static void fShowDBFile()
        {
            // Clears only the Hidden bit and leaves the rest, for example Hidden|Archive becomes
            // Archive.
            File.SetAttributes(filepath, RemoveAttribute(File.GetAttributes(filepath), FileAttributes.Hidden));
        }
        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            // AND with the complement drops every bit of attributesToRemove and keeps all other
            // bits unchanged.
            return attributes & ~attributesToRemove;
        }
        /// <summary>
        /// 첫 실행: DB 파일이 없으면 Dll/schema.sql 로 새로 만든다.
        /// </summary>
        public static void fCreateDB()
        {
            // An existing database is left untouched, so the schema script runs only the first
            // time.
            if (File.Exists(filepath)) return;
            // Creates the Dll folder if it is missing so that SQLite can create the database file
            // when the connection opens.
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            // The whole schema script is sent as one command text through fRunQuery, and its
            // return value is not checked.
            fRunQuery(File.ReadAllText(System.AppDomain.CurrentDomain.BaseDirectory + @"Dll/schema.sql"));
        }
        public static bool fRunQuery(string sql)
        {
            // Forwards with an empty parameter array, for SQL that has no @ placeholders.
            return fRunQuery(sql, new SQLiteParameter[0]);
        }
        private static bool fRunQuery(string sql, params SQLiteParameter[] parameters)
        {
            // Starts as success and is cleared when the connection is not open or when no row was
            // affected.
            bool response = true;
            // Every write in the class passes through here, so this lock also orders writes
            // against the reader methods that take the same lock.
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        cmd.Parameters.AddRange(parameters);
                        // ExecuteNonQuery returns the number of rows changed, so a delete on an
                        // empty table or an update whose Id matches nothing returns false even
                        // though the SQL ran without error.
                        if (cmd.ExecuteNonQuery() < 1)
                            response = false;
                    }
                    else
                    {
                        response = false;
                    }
                    conn.Close();
                }
            }
            return response;
        }
        public static void fResetDB()
        {
            // The results of these calls are ignored, so a table that was already empty does not
            // stop the reset.
            DBSqlite.fDeleteUser();
            DBSqlite.fDeleteFileEvent();
            DBSqlite.fDeleteLogFileEvent();
            // Removes only rows marked 'N', which is the flag fInsertEnableFileExt writes, so rows
            // carrying any other DefaultYN value survive a reset.
            DBSqlite.fDeleteEnableFileExt("N");
            // Sets the AUTOINCREMENT counter of tblfileevent back to zero so that, with the table
            // now empty, the next inserted event gets EventNo 1 again.
            DBSqlite.fRunQuery("UPDATE SQLITE_SEQUENCE SET seq = 0 WHERE name = 'tblfileevent'");
        }
        /* ***************************************************************************************************************************

                                            DB 환경설정

        ***************************************************************************************************************************** */

        public static bool fSelectConfiguration(int id)
        {

            bool reponse = false;
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        // The integer id is written into the SQL as a quoted literal, and no
                        // parameters are used here.
                        string sql = "select * from tblconfiguration where id = '" + id + "'";
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            // Any matching row makes the result true, so one match and several
                            // duplicate matches give the same answer.
                            reponse = true;
                        }
                        rdr.Close();
                    }
                    conn.Close();
                }
            }
            return reponse;
        }
        public static bool fInsertConfiguration(int id,string category,string key,string value,string descrption)
        {
            // Id is written inline while the text columns are bound as parameters, and each null
            // string becomes an empty string before binding.
            string sql = "insert into tblconfiguration (Id,Category,Key,Value,Descrption) values ('" + id + "',@Category,@Key,@Value,@Descrption)";
            return fRunQuery(sql,
                new SQLiteParameter("@Category", category ?? ""),
                new SQLiteParameter("@Key", key ?? ""),
                new SQLiteParameter("@Value", value ?? ""),
                new SQLiteParameter("@Descrption", descrption ?? ""));
        }
        public static bool fUpdateConfiguration(int id, string value)
        {
            // Returns false when no row has this Id, because fRunQuery treats zero changed rows as
            // failure.
            string sql = "update tblconfiguration set Value = @Value where Id = '" + id + "';";
            return fRunQuery(sql, new SQLiteParameter("@Value", value ?? ""));
        }
        
        /// <summary>
        /// Empties the whole configuration table; the overload below removes a single Id.
        /// </summary>
        public static bool fDeleteConfiguration()
        {
            string sql = "delete from tblconfiguration";
            return fRunQuery(sql);
        }
        public static bool fDeleteConfiguration(int id)
        {
            string sql = "delete from tblconfiguration where Id = '" + id + "'";
            return fRunQuery(sql);
        }
        public static List<Configuration> fListConfiguration()
        {
            List<Configuration> records = new List<Configuration>();
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        string sql = "select * from tblconfiguration";
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            // Configuration reads its values from the reader's current row, so it
                            // must be built inside this loop before Read moves to the next row.
                            records.Add(new Configuration(rdr));
                        }
                        rdr.Close();
                    }
                    conn.Close();
                }
            }
            return records;
        }
        /* ***************************************************************************************************************************

                                                                USER

        ***************************************************************************************************************************** */
        public static bool fDeleteUser()
        {
            string sql = "delete from tbluser";
            return fRunQuery(sql);
        }
        /* ***************************************************************************************************************************

                                                                FileEvent

        ***************************************************************************************************************************** */
        //INSERT
        public static void fInsertFileEvent(FileSystemInfo[] files,string path,string eventtype)
        {
            // The lock is held across every file in the array, so a large batch blocks all other
            // database calls until it finishes.
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        // One command is prepared with typed parameters and reused for every file,
                        // and only the parameter values change on each pass.
                        String sql = "insert into tblfileevent (EventType,FileType,RootPath,FileName,FilePath,OldFileName,OldFilePath,Status,Percent,Message,EventTime) values (@EventType,@FileType,@RootPath,@FileName,@FilePath,@OldFileName,@OldFilePath,@Status,@Percent,@Message,@EventTime)";
                        SQLiteCommand command = new SQLiteCommand(sql, conn);
                        command.Parameters.Add(new SQLiteParameter("@EventType", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@FileType", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@RootPath", DbType.String));
						command.Parameters.Add(new SQLiteParameter("@FileName", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@FilePath", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@OldFileName", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@OldFilePath", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@Status", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@Percent", DbType.UInt16));
                        command.Parameters.Add(new SQLiteParameter("@Message", DbType.String));
                        command.Parameters.Add(new SQLiteParameter("@EventTime", DbType.String));

                        for (int i = 0; i < files.Length; i++)
                        {
                            // Entries are taken by position from the array the caller passes in,
                            // which may mix files and folders.
                            FileSystemInfo file = files[i];
                            //디렉토리인경우 continue
                            if ((file.Attributes & FileAttributes.Directory) == FileAttributes.Directory) continue;
                            // Each file is inserted in its own try block, so a file whose insert
                            // or property read throws is skipped and the loop goes on with the
                            // rest.
                            try
                            {
                                // The indexes 0 to 10 refer to the parameters in the order they
                                // were added above, so adding or reordering a parameter shifts
                                // every index below.
                                command.Parameters[0].Value = eventtype;
                                command.Parameters[1].Value = "file";
                                command.Parameters[2].Value = path;
                                command.Parameters[3].Value = file.Name;
                                command.Parameters[4].Value = file.FullName;
                                command.Parameters[5].Value = "";
                                command.Parameters[6].Value = "";
                                // A newly recorded event starts with Status "N", Percent 0 and
                                // empty old-name and message fields.
                                command.Parameters[7].Value = "N";
                                command.Parameters[8].Value = 0;
                                command.Parameters[9].Value = "";
                                // The timestamp is stored as text in year-month-day
                                // hour:minute:second form with a 24-hour clock, so string order
                                // matches time order.
                                command.Parameters[10].Value = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                                command.ExecuteNonQuery();
                            }
                            catch (System.Exception ex)
                            {

                            }
                        }
                    }
                    conn.Close();
                }
            }
        }
        //INSERT
        public static bool fInsertFileEvent(string eventtype,string filetype,string rootpath, string filename,string filepath,string oldfilename,string oldfilepath,string status,int percent,string message)
        {
            // Unlike the batch insert, percent is written into the SQL as a quoted literal, while
            // every text value is bound with null replaced by an empty string.
            string sql = "insert into tblfileevent (EventType,FileType,RootPath,FileName,FilePath,OldFileName,OldFilePath,Status,Percent,Message,EventTime) values (@EventType,@FileType,@RootPath,@FileName,@FilePath,@OldFileName,@OldFilePath,@Status,'" + percent + "',@Message,@EventTime)";
            return fRunQuery(sql,
                new SQLiteParameter("@EventType", eventtype ?? ""),
                new SQLiteParameter("@FileType", filetype ?? ""),
                new SQLiteParameter("@RootPath", rootpath ?? ""),
                new SQLiteParameter("@FileName", filename ?? ""),
                new SQLiteParameter("@FilePath", filepath ?? ""),
                new SQLiteParameter("@OldFileName", oldfilename ?? ""),
                new SQLiteParameter("@OldFilePath", oldfilepath ?? ""),
                new SQLiteParameter("@Status", status ?? ""),
                new SQLiteParameter("@Message", message ?? ""),
                new SQLiteParameter("@EventTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));
        }
        //UPDATE
        public static bool fUpdateFileEvent(int eventno,string status,int percent, string message)
        {
            // Changes status, percent and message of a single event, and returns false when no row
            // has that EventNo.
            string sql = "update tblfileevent set Status = @Status,Percent = '" + percent + "',Message = @Message where EventNo = '" + eventno + "';";
            return fRunQuery(sql,
                new SQLiteParameter("@Status", status ?? ""),
                new SQLiteParameter("@Message", message ?? ""));
        }
        //DELETE
        public static bool fDeleteFileEvent()
        {
            string sql = "delete from tblfileevent";
            return fRunQuery(sql);
        }
        public static bool fDeleteLogFileEvent()
        {
            string sql = "delete from tbllogfileevent";
            return fRunQuery(sql);
        }
        public static bool fMoveLogFileEvent(int eventno)
        {
            // The select * relies on tblfileevent having the same twelve columns in the same order
            // as this insert list, starting with EventNo, so the log row keeps the original event
            // number.
            string sql = "insert into tbllogfileevent (EventNo,EventType,FileType,RootPath,FileName,FilePath,OldFileName,OldFilePath,Status,Percent,Message,EventTime) select * from tblfileevent where EventNo = '" + eventno + "'";
            // The source row is deleted only after the copy inserted a row, so an unknown EventNo
            // copies nothing, returns false and deletes nothing.
            if (fRunQuery(sql))
            {
                // The copy and the delete each take the lock separately, so another call can run
                // between them.
                sql = "delete from tblfileevent where EventNo = '" + eventno + "'";
                return fRunQuery(sql);
            }
            else
            {
                return false;
            }
        }
        //SELECT
        public static FileEvent fFileEventInfo(int eventno)
        {
            FileEvent model = null;
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        // The event number is written into the SQL unquoted.
                        string sql = "select* from tblfileevent where EventNo = " + eventno;
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        // If no row matches, model stays null; if several matched, the last one
                        // read would be returned.
                        while (rdr.Read())
                        {
                            model = new FileEvent(rdr);
                        }
                        rdr.Close();
                    }
                    conn.Close();
                }
            }
            return model;
        }
        public static FileEvent fLastFileEvent()
        {
            FileEvent model = null;
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        // Picks the row with the highest EventNo, and returns null when the table
                        // is empty.
                        string sql = "select* from tblfileevent order by EventNo desc limit 1";
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            model = new FileEvent(rdr);
                        }
                        rdr.Close();
                    }
                    conn.Close();
                }
            }
            return model;
        }
        public static List<FileEvent> fSelectFileEvent(string status)
        {
            List<FileEvent> records = new List<FileEvent>();
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        // Status is bound as a parameter, and a null status searches for the empty
                        // string.
                        string sql = "select * from tblfileevent where Status = @Status";
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        cmd.Parameters.AddWithValue("@Status", status ?? "");
                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            FileEvent fileevent = new FileEvent(rdr);
                            records.Add(fileevent);
                            // Index is set after Add, so it is the 1-based position in the list:
                            // the first row gets 1 and the third gets 3.
                            fileevent.Index = records.Count;
                        }
                        rdr.Close();
                    }
                    conn.Close();
                }
            }
            return records;
        }
        /* ***************************************************************************************************************************

                                                                FileExt

        ***************************************************************************************************************************** */
        public static List<string> fSelectEnableFileExt()
        {
            List<string> records = new List<string>();
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        string sql = "select * from tblenablefilext";
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            // Only the second column of each row is returned, as text.
                            records.Add(rdr[1].ToString());
                        }
                        rdr.Close();
                    }
                    conn.Close();
                }
            }
            return records;
        }
        public static List<EnableFileExt> fSelectEnableFileExt(string defaultyn)
        {
            List<EnableFileExt> records = new List<EnableFileExt>();
            lock (LockObject)
            {
                using (SQLiteConnection conn = new SQLiteConnection(fGetConnectionString()))
                {
                    conn.Open();
                    if (conn.State == ConnectionState.Open)
                    {
                        // Only rows whose DefaultYN equals the given value are returned; null is
                        // searched as the empty string.
                        string sql = "select * from tblenablefilext where DefaultYN = @DefaultYN";
                        SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                        cmd.Parameters.AddWithValue("@DefaultYN", defaultyn ?? "");
                        SQLiteDataReader rdr = cmd.ExecuteReader();
                        while (rdr.Read())
                        {
                            records.Add(new EnableFileExt(rdr));
                        }
                        rdr.Close();
                    }
                    conn.Close();
                }
            }
            return records;
        }
        //INSERT
        public static bool fInsertEnableFileExt(string name)
        {
            // User-added extensions are always stored with DefaultYN 'N', which is what fResetDB
            // later deletes.
            string sql = "insert into tblenablefilext (Name,DefaultYN) values (@Name,'N')";
            return fRunQuery(sql, new SQLiteParameter("@Name", name ?? ""));
        }
        //DELETE
        public static bool fDeleteEnableFileExt(int no)
        {
            // Removes one extension row by its No value, which is written into the SQL unquoted.
            string sql = "delete from tblenablefilext where No = " + no;
            return fRunQuery(sql);
        }
        public static bool fDeleteEnableFileExt(string defaultyn)
        {
            string sql = "delete from tblenablefilext where DefaultYN = @DefaultYN";
            return fRunQuery(sql, new SQLiteParameter("@DefaultYN", defaultyn ?? ""));
        }
        /// <summary>
        /// Each method reads this property when it enters its lock, so assigning a new object
        /// affects only later calls and does not exclude calls still inside the old lock.
        /// </summary>
        public static object LockObject
        {
            get
            {
                return lockObject;
            }

            set
            {
                lockObject = value;
            }
        }
    }
}
