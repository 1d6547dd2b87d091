/*
 * The login to the host's database: system and company database names, DSN, user and password.
 */
namespace Zalvario
{
    internal class GPConnObj
    {
        public string sDBName = string.Empty;
        public string dbName = string.Empty;
        public string dsnName = string.Empty;
        public string userName = string.Empty;
        public string password = string.Empty;
    }
}
