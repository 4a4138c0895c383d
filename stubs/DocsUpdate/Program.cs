// Stand-in for DocsUpdate.exe, the updater that DocsFunc.RunUpdateProcess starts when the server
// reports another client version. The real one fetches builds from the maker's server and cannot be
// had: this one only appends a line with the time to update.log beside it, downloads nothing, and exits.
using System;
using System.IO;

namespace DocsUpdate
{
    static class Program
    {
        static void Main()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.log");
            File.AppendAllText(log, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " DocsUpdate started: no update is fetched" + Environment.NewLine);
        }
    }
}
