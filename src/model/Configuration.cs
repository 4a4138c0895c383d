/*
 * Holds one row of the configuration table as private fields. It is built either from explicit
 * values or from the current row of an SQLite reader. The reader constructor reads columns by
 * position 0 to 4 and parses column 0 with int.Parse, so an Id that is not an integer throws.
 */
using System.Data.SQLite;

namespace DocsCloudSync.model
{
    /// <summary>
    /// tblconfiguration 한 행 (Id, Category, Key, Value, Descrption)
    /// </summary>
    public class Configuration
    {
        private int id;
        private string category;
        private string key;
        private string value;
        private string descrption;

        public Configuration(int id, string category, string key, string value, string descrption)
        {
            this.id = id;
            this.category = category;
            this.key = key;
            this.value = value;
            this.descrption = descrption;
        }
        //SQlite DataReader
        public Configuration(SQLiteDataReader rdr)
        {
            //[0]Id,[1]Category,[2]Key,[3]Value,[4]Descrption
            id = int.Parse(rdr[0].ToString());
            category = rdr[1].ToString();
            key = rdr[2].ToString();
            value = rdr[3].ToString();
            descrption = rdr[4].ToString();
        }

        public int Id { get => id; }
        public string Category { get => category; }
        public string Key { get => key; }
        /// <summary>
        /// Value is the only writable property; Id, Category, Key and Descrption keep what the
        /// constructor stored.
        /// </summary>
        public string Value { get => value; set => this.value = value; }
        public string Descrption { get => descrption; }
    }
}
