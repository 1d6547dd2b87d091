// Stand-in for the host's connection component (GPConnNet, class
// Microsoft.Dexterity.GPConnection), which the engine loads by reflection.
// It has only the members the engine calls: it logs in by ODBC with the
// DSN, user and password it is given, on the database already named in the
// connection string it is handed.
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace Microsoft.Dexterity
{
    public class GPConnection
    {
        /// <summary>1 (bit 1) when the last Connect opened its connection, else 0.</summary>
        public int ReturnCode { get; private set; }

        public GPConnection()
        {
        }

        public static void Startup()
        {
        }

        public static void Shutdown()
        {
        }

        public void Init(string name, string key)
        {
        }

        public void Connect(OdbcConnection conn, string dsn, string user, string password)
        {
            ReturnCode = 0;
            try
            {
                var given = new DbConnectionStringBuilder { ConnectionString = conn.ConnectionString };
                object db;
                given.TryGetValue("database", out db);
                conn.ConnectionString = "Dsn=" + dsn + ";UID=" + user + ";PWD=" + password + ";database=" + db + ";";
                conn.Open();
                if (conn.State == ConnectionState.Open)
                    ReturnCode = 1;
            }
            catch (System.Exception)
            {
                ReturnCode = 0;
            }
        }
    }
}
