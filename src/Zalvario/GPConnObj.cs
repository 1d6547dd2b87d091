/*
 * Groups five public string fields, each starting as an empty string rather than null.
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
