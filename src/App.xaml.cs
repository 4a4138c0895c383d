/*
 * Lets only one copy of the program run. On first launch it hooks four global exception events to
 * a daily log file in a log folder beside the executable. It then creates the SQLite database,
 * loads configuration and checks the client version, in that order. Missing assemblies are looked
 * up by simple name in a Dll folder beside the executable, and each lookup is appended to an
 * assembly list that is wiped at startup. LoginUser holds the signed-in account's nine string
 * fields, built either from values or from a database row.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Diagnostics;
using System.Reflection;

namespace DocsCloudSync
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// BaseDirectory normally ends in a separator, so this names a log subfolder beside the
        /// executable. Both the daily exception files and the assembly list are written here.
        /// </summary>
        String folderPath = AppDomain.CurrentDomain.BaseDirectory+"log";
        /// <summary>
        /// Empty until Initialize sets it, so the handlers that append to it rely on Initialize
        /// having run first.
        /// </summary>
        String assemblyfilepath = "";
        /// <summary>
        /// GetProcessesByName also counts the current process, so more than one match means another
        /// copy is already running. In that case the copy that is already running is kept, and this
        /// one shuts down before any setup.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // 프로그램 중복 실행 방지
            // https://stackoverflow.com/questions/363820/c-sharp-run-only-on-app-instance
            if (System.Diagnostics.Process.GetProcessesByName("DocsCloudSync").Length > 1)
            {
                MessageBox.Show("프로그램이 중복 실행되었습니다.\n다시 한번 확인해주시기 바랍니다.", "오류");
                Application.Current.Shutdown();
            }
            else
            {
                // The handlers are hooked first so that exceptions raised by the database,
                // configuration and version steps below still reach the log.
                Initialize();
                DBSqlite.fCreateDB();
                Config.LoadConfiguration();
                DocsFunc.CheckClientVersion(false);
            }
        }
        private void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Application.Current.Dispatcher.UnhandledExceptionFilter += Dispatcher_UnhandledExceptionFilter;
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            // The assembly list is deleted at each start, so it holds entries from the current run
            // only. The folder is created first because StreamWriter cannot create missing
            // directories.
            assemblyfilepath = folderPath + "\\assembly.txt";
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            FileInfo asmfilepath = new FileInfo(assemblyfilepath);
            if (asmfilepath.Exists)
            {
                asmfilepath.Delete();
            }
        }
        private void CurrentDomain_AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            using (StreamWriter file = new StreamWriter(assemblyfilepath, true))
            {
                file.WriteLine("load : " + args.LoadedAssembly.FullName);
            }
        }
        /// <summary>
        /// Runs when the runtime cannot find an assembly itself. A request for "Foo,
        /// Culture=neutral" gives the simple name Foo and the path Dll\Foo.dll under the base
        /// directory. Returning null lets the original load failure stand.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // This local variable shadows the log-folder field, and only the Dll folder is used
            // below.
            string folderPath = AppDomain.CurrentDomain.BaseDirectory + @"Dll";
            AssemblyName assemblyName = new AssemblyName(args.Name);
            string assemblyPath = Path.Combine(folderPath, assemblyName.Name);


            // Each resolve request is appended to the assembly list before the lookup, whether or
            // not a file is found.
            using (StreamWriter file = new StreamWriter(assemblyfilepath, true))
            {
                file.WriteLine("unload : " + args.Name);
            }
            // A name without an extension gets .dll appended, so File.Exists checks the real file
            // name.
            if (!assemblyPath.EndsWith(".dll"))
                assemblyPath = assemblyPath + ".dll";

            if (File.Exists(assemblyPath) == true)
            {
                return Assembly.LoadFile(assemblyPath);
            }
            else
                return null;
        }
        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            SaveException(e.Exception);
        }
        private void TaskScheduler_UnobservedTaskException(object sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            SaveException(e.Exception);
        }
        private void Dispatcher_UnhandledExceptionFilter(object sender, System.Windows.Threading.DispatcherUnhandledExceptionFilterEventArgs e)
        {
            SaveException(e.Exception);
        }
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SaveException(ExtractExceptionObject(e));
        }
        /// <summary>
        /// ExceptionObject is typed object and need not be an Exception. Such a value is wrapped in
        /// a new Exception whose message carries its string form, so SaveException always receives
        /// a non-null argument.
        /// </summary>
        private Exception ExtractExceptionObject(UnhandledExceptionEventArgs e)
        {
            return e.ExceptionObject as Exception ?? new Exception(String.Format("AppDomainUnhandledException: Unknown exceptionobject: {0}", e.ExceptionObject));
        }

        /// <summary>
        /// Appends to one file per calendar day, named by the yyyyMMdd pattern, and opens and
        /// closes the file on each call. The loop walks the InnerException chain outermost first,
        /// writing type, source, message and stack trace for each level under one dated separator.
        /// </summary>
        private void SaveException(Exception ex)
        {
            string file = folderPath + "/" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            using (StreamWriter writer = new StreamWriter(file, true))
            {
                writer.WriteLine("-----------------------------------------------------------------------------");
                writer.WriteLine("Date : " + DateTime.Now.ToString());
                writer.WriteLine();

                while (ex != null)
                {
                    writer.WriteLine(ex.GetType().FullName);
                    writer.WriteLine("Source : " + ex.Source);
                    writer.WriteLine("Message : " + ex.Message);
                    writer.WriteLine("StackTrace : " + ex.StackTrace);

                    ex = ex.InnerException;
                }
            }
        }

        void Application_Exit(object sender, ExitEventArgs e)
        {
        }
    }

    /// <summary>
    /// Plain holder for the signed-in account. The two constructors fill the same nine fields in
    /// the same order.
    /// </summary>
    class LoginUser
    {
        string logintype;
        string userid;
        string username;
        string jicwiname;
        string orgname;
        string corpcode;
        string email;
        string docsurl;
        string authkey;

        public LoginUser(string logintype , string userid , string username, string jicwiname, string orgname , string corpcode ,string email, string docsurl, string authkey)
        {
            this.logintype = logintype;
            this.userid = userid;
            this.username = username;
            this.jicwiname = jicwiname;
            this.orgname = orgname;
            this.Corpcode = corpcode;
            this.email = email;
            this.docsurl = docsurl;
            this.authkey = authkey;
        }
        /// <summary>
        /// Reads columns by position, so the query behind this reader must return logintype,
        /// userid, username, jicwiname, orgname, corpcode, email, docsurl and authkey in that
        /// order. A database NULL arrives as DBNull, whose ToString is an empty string.
        /// </summary>
        public LoginUser(System.Data.SQLite.SQLiteDataReader rdr)
        {
            this.logintype = rdr[0].ToString();
            this.userid = rdr[1].ToString();
            this.username = rdr[2].ToString();
            this.jicwiname = rdr[3].ToString();
            this.orgname = rdr[4].ToString();
            this.Corpcode = rdr[5].ToString();
            this.email = rdr[6].ToString();
            this.docsurl = rdr[7].ToString();
            this.authkey = rdr[8].ToString();

        }
        public string Logintype { get => logintype; set => logintype = value; }
        public string Userid { get => userid; set => userid = value; }
        public string Username { get => username; set => username = value; }
        public string Jicwiname { get => jicwiname; set => jicwiname = value; }
        public string Orgname { get => orgname; set => orgname = value; }
        public string Email { get => email; set => email = value; }
        public string Docsurl { get => docsurl; set => docsurl = value; }
        public string Authkey { get => authkey; set => authkey = value; }
        public string Corpcode { get => corpcode; set => corpcode = value; }
    }
}
