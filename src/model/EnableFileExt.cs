using System.Data.SQLite;

namespace DocsCloudSync.model
{
    /// <summary>
    /// tblenablefilext 한 행 (No, Name, DefaultYN): 업로드 제외 파일 확장자
    /// </summary>
    public class EnableFileExt
    {
        private int no;
        private string name;

        //SQlite DataReader
        public EnableFileExt(SQLiteDataReader rdr)
        {
            //[0]No,[1]Name,[2]DefaultYN
            no = int.Parse(rdr[0].ToString());
            name = rdr[1].ToString();
        }

        public int No { get => no; }
        public string Name { get => name; }
    }
}
