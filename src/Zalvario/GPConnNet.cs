/*
 * Connects to the host application by loading its GPConnection type through reflection from the
 * highest version found in the registry, logs in through it to get an ODBC connection, and then
 * runs inline parameterized SQL against archive tables to store and fetch binary blobs. Every data
 * method shares one odbcConn and two credential records: currentGPConnObj holds the values of the
 * last successful login, and cGPConnObj holds what SetCredentials asked for, including a system
 * database and a current company database. Methods first call SetCompanyFocus or CheckCurrentODBC
 * to log in again when those records disagree, then ChangeDB to the database they need, so the
 * connection's current database is shared state that each call moves. Blob rows are keyed either
 * by FILEID plus an integer ID or by an Attachment_ID GUID string, and stub files are turned into
 * XML with their pictures embedded before saving. Stored images can be measured, or shown in one
 * reusable preview window.
 */
namespace Zalvario
{
    using System;
    using System.Collections.Generic;
    using System.Data.Odbc;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml;
    using Microsoft.Win32;
    using IxriZa;

    /// <summary>
    /// Wrapper class for communication with the GPConn dynamic assembly. 
    /// </summary>
    internal class GPConnNet : IDisposable
    {
        #region Fields
        /// <summary>
        /// Fallback path passed to Assembly.LoadFrom when loading by strong name fails; both
        /// constructors use it, whatever version they ask for.
        /// </summary>
        private const string gpConnNetCommon = @"C:\Program Files\Common Files\microsoft shared\Dexterity\v2.0\GPConnNet.dll";
        /// <summary>
        /// Null when no version was found or loading failed; GetGPConnection invokes members on it
        /// directly, so callers must confirm a loaded type first, for example by
        /// GetGPConnNetAssemblyName returning a non-empty name.
        /// </summary>
        private Type gpConnType = null;
        /// <summary>
        /// Bit mask tested against the GPConnection ReturnCode: a login counts as successful when
        /// this bit is set, whatever the other bits hold.
        /// </summary>
        private const int successfulLogin = 1;
        /// <summary>
        /// The one ODBC connection shared by every SQL method here; GetGPConnection replaces it,
        /// and ChangeDB moves its current database between the system and company databases as
        /// methods run.
        /// </summary>
        internal OdbcConnection odbcConn = null;
        /// <summary>
        /// Instance created from gpConnType; GetGPConnection clears it again when Connect reports
        /// failure or throws, and SetCredentials uses it as its logged-in test.
        /// </summary>
        internal object gpConnObject = null;
        /// <summary>
        /// Credentials of the last successful login; SetCompanyFocus compares against it to decide
        /// whether a new login is needed, and null means no login has succeeded since the last
        /// GetGPConnection call.
        /// </summary>
        private GPConnObj currentGPConnObj = null;

        // COM - Attachment items
        private const string coAttachmentTableName = "coAttachmentItems";

        // ME - Searchable Archive
        private const string mArchiveTable = "ME240454";
        /// <summary>
        /// Single reusable preview form; ShowImagePreview creates it on first use and the
        /// FormClosed handler sets it back to null.
        /// </summary>
        internal ElravioImagePreview ImagePreviewWindow = null;

        // ME - Searchable Archive Attachments DB
        internal const string mAttachmentTable = "ME240494";

        // SY - Print Archive
        internal const string cArchiveTable = "ME240464";

        // SY0150 - System Reports Archive
        internal const string sArchiveTable = "ME240474";

        // Will hold system ,current db, dsn, user and password currently in use
        internal GPConnObj cGPConnObj = null;
        #endregion

        #region Dispose
        /// <summary>
        /// Releases the ODBC connection and the preview window, then shuts down the GPConnection
        /// runtime through CloseGPConnection.
        /// </summary>
        public void Dispose()
        {
            if (odbcConn != null)
            {
                odbcConn.Dispose();
                // Nulling after disposal lets CheckCurrentODBC treat the connection as absent and
                // log in afresh if this object is used again.
                odbcConn = null;
            }
            if (ImagePreviewWindow != null)
                ImagePreviewWindow.Dispose();
            // Shutdown comes last, after the ODBC connection that the login used has been
            // released.
            CloseGPConnection();
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Loads the GPConnNet assembly and retrieves the 
        /// GPConnNet type. The dynamic assembly no longer exists
        /// on the disk, it's a virtual assembly that is loaded
        /// into the CLR from the Dexterity runtime.
        /// The version is the highest one found in the registry.
        /// </summary>
        internal GPConnNet()
        {
            int version = 0;
            int version64 = 0;
            int version32 = 0;
            // Each installed version appears as a subkey beginning with v under this key;
            // GetGPVersion scans those subkey names.
            string subRegistryKey = @"SOFTWARE\Microsoft\Business Solutions\Great Plains";

            // Both registry views are read because a 32-bit install is recorded in the 32-bit view
            // and a 64-bit install in the 64-bit view; a missing key leaves that view's version at
            // 0.
            RegistryKey localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            localMachine64 = localMachine64.OpenSubKey(subRegistryKey);
            if (localMachine64 != null)
            {
                version64 = GetGPVersion(localMachine64);
                localMachine64.Dispose();
            }

            RegistryKey localMachine32 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            localMachine32 = localMachine32.OpenSubKey(subRegistryKey);
            if (localMachine32 != null)
            {
                version32 = GetGPVersion(localMachine32);
                localMachine32.Dispose();
            }

            // Takes the higher of the two views; for example 14 in the 32-bit view and 0 in the
            // 64-bit view gives 14.
            version = (version32 > version64) ? version32 : version64;

            // No version means nothing to load, so gpConnType stays null and later GPConnection
            // calls cannot run.
            if (version == 0)
                gpConnType = null;
            else
            {
                if (!LoadAssembly(string.Format(ElravioMain.appCulture,
                                                "GPConnNet, Version={0}.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
                                                version),
                                  gpConnNetCommon,
                                  "Microsoft.Dexterity.GPConnection",
                                  out gpConnType))
                {
                    gpConnType = null;
                }
            }
        }

        /// <summary>
        /// Returns the highest two-digit number following a leading v in the subkey names, or 0
        /// when none parses. For subkeys v12.00 and v14.00 the slices are 12 and 14, so 14 is
        /// returned; a name like vAB is skipped because TryParse fails.
        /// </summary>
        internal static int GetGPVersion(RegistryKey installKey)
        {
            int version = 0;
            string[] installKeyValueNames = installKey.GetSubKeyNames();
            foreach (string installKeyValueName in installKeyValueNames)
            {
                if (installKeyValueName.StartsWith("v", ElravioMain.appStringComparisonIgnoreCase))
                {
                    // Only the two characters after the prefix are read, so v14.00 yields 14 and
                    // anything after the second digit is ignored, making v100 yield 10.
                    string vName = installKeyValueName.Substring(1, 2);
                    int vNameInt = 0;
                    if (int.TryParse(vName, out vNameInt))
                    {
                        if (vNameInt > version)
                            version = vNameInt;
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Mirror of default constructor except version is specified.
        /// If GPConnNet cannot be loaded, gpConnType will be null.
        /// Caller should verify that gpConnType is not null.
        /// </summary>
        /// <param name="version">
        /// Reflect the required
        /// GPConnectNet.dll version.
        /// For GP 8, the required version is 5.
        /// For GP 9, the required version is 6.
        /// For GP 10, the required version is 7.
        /// </param>
        internal GPConnNet(int version)
        {
            // Same loading path as the parameterless constructor, but the registry scan is skipped
            // and the caller's major version is used as given.
            if (!LoadAssembly(string.Format(ElravioMain.appCulture,
                                            "GPConnNet, Version={0}.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35",
                                            version),
                              gpConnNetCommon,
                              "Microsoft.Dexterity.GPConnection",
                              out gpConnType))
            {
                gpConnType = null;
            }
        }

        /// <summary>
        /// Gives the loaded assembly's full name, or an empty string when no type was loaded.
        /// </summary>
        internal string GetGPConnNetAssemblyName()
        {
            return gpConnType != null ? gpConnType.Assembly.FullName : string.Empty;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Code taken from:
        /// http://msdn.microsoft.com/library/en-us/dnwinforms/html/winformsparchasmloading.asp?frame=true
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static bool LoadAssembly(string assemblyName, string fsAssemblyLocation, string assemblyClassName, out Type type)
        {
            // Two-step load: Assembly.Load by display name first, which resolves through normal
            // probing, then Assembly.LoadFrom on the fixed path when the name is empty or Load
            // throws. Only a failure of both, or an exception from GetType, returns false.
            Assembly assm = null;
            type = null;
            if (!string.IsNullOrEmpty(assemblyName))
            {
                try
                {
                    assm = Assembly.Load(assemblyName);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< LoadAssembly: " + ex.Message);
                }
            }
            // Reached when the name was empty or Load threw; the file path is the last attempt.
            if (assm == null)
            {
                try
                {
                    assm = Assembly.LoadFrom(fsAssemblyLocation);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< LoadAssembly: " + ex.Message);
                    return false;
                }
            }
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Dynamically Loaded Assembly: " + assm.FullName);
            try
            {
                // Assembly.GetType with one argument returns null rather than throwing when the
                // class is absent, so true can come back with a null type.
                type = assm.GetType(assemblyClassName);
                return true;
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< LoadAssembly: " + ex.Message);
                return false;
            }

        }

        /// <summary>
        /// Gets a new connection object. This method must be called
        /// once to allow other GPConnNet methods to be called.
        /// GetGPConnection must succeed before other methods can be called.
        /// </summary>
        /// <returns>True if connection was successfully created,
        /// false otherwise.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool GetGPConnection(string dbName, string dsnName, string userName, string password)
        {
            // Each call starts from a clean slate: the old ODBC connection is disposed and the
            // connection object and remembered credentials are cleared, so a failed login leaves
            // currentGPConnObj null and the next SetCompanyFocus tries again.
            if (odbcConn != null)
                odbcConn.Dispose();
            odbcConn = null;
            gpConnObject = null;
            currentGPConnObj = null;
            bool loggedIn = false;
            // An empty database name skips the login entirely and returns false with the cleared
            // state.
            if (!string.IsNullOrEmpty(dbName))
            {
                // The connection string only names the database; the connection is handed to
                // Connect below together with the DSN, user and password.
                odbcConn = new OdbcConnection("DATABASE=" + dbName);
                // Startup is called with a null target because it is static, and it must run
                // before an instance is created; it sits outside the try, so an exception from it
                // or from Init reaches the caller.
                this.gpConnType.InvokeMember("Startup",
                                             BindingFlags.InvokeMethod,
                                             null,
                                             null,
                                             null,
                                             ElravioMain.appCulture);
                this.gpConnObject = Activator.CreateInstance(this.gpConnType);
                // Init receives the application name and a fixed second string; the order Startup,
                // create instance, Init, Connect is kept here.
                this.gpConnType.InvokeMember("Init",
                                             BindingFlags.InvokeMethod,
                                             null,
                                             this.gpConnObject,
                                             new object[] { "Zalvario", "GPCONN_INIT_PASSWORD_PLACEHOLDER" },
                                             ElravioMain.appCulture);
                try
                {
                    this.gpConnType.InvokeMember("Connect",
                                                 BindingFlags.InvokeMethod,
                                                 null,
                                                 this.gpConnObject,
                                                 new object[] { odbcConn, dsnName, userName, password },
                                                 ElravioMain.appCulture);
                    // ReturnCode is read by reflection and tested as a bit field: 1 or 3 pass
                    // because the lowest bit is set, while 0 or 2 fail.
                    int returnCode = (int)this.gpConnType.GetProperty("ReturnCode").GetValue(this.gpConnObject, null);
                    if ((returnCode & GPConnNet.successfulLogin) == GPConnNet.successfulLogin)
                    {
                        loggedIn = true;
                        // Recorded only on success, so SetCompanyFocus later compares against
                        // credentials that are known to have logged in.
                        currentGPConnObj = new GPConnObj() { dbName = dbName, dsnName = dsnName, userName = userName, password = password };
                    }
                    else
                    {
                        // Clearing the object makes SetCredentials report false for this login.
                        gpConnObject = null;
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>> ERROR <<< GPConn object returncode: " + returnCode);
                    }
                }
                catch (Exception ex)
                {
                    gpConnObject = null;
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< GetGPConnection: " + ex.Message);
                }
            }
            return loggedIn;
        }

        /// <summary>
        /// CloseGPConnection closes any open GPConnection objects.
        /// If you call GetGPConnection more than once, you must
        /// call CloseGPConnection an equal number of times to fully
        /// free a GPConn object.
        /// </summary>
        internal void CloseGPConnection()
        {
            // Only the reference is dropped; the static Shutdown call below is what ends the
            // runtime, and it runs whether or not a connection object existed.
            if (gpConnObject != null)
            {
                gpConnObject = null;
            }
            // Without the host's component there is nothing to shut down.
            if (this.gpConnType == null)
                return;
            // Invoked with a null target because Shutdown is static, matching the static Startup
            // in GetGPConnection.
            this.gpConnType.InvokeMember("Shutdown",
                                         BindingFlags.InvokeMethod,
                                         null,
                                         null,
                                         null,
                                         ElravioMain.appCulture);
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="attachmentId">attachment id, a new one is created when empty</param>
        /// <param name="fileName">file name</param>
        /// <param name="byteData">byte array of stream data</param>
        /// <returns>true on success, false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool SaveFile_coAttachmentItems(ref Guid attachmentId, string fileName, byte[] byteData)
        {
            // Stores a blob in the attachment items table, updating the row when the given ID
            // already exists and inserting otherwise; with an empty ID it draws new GUIDs until
            // one is unused and hands it back through the ref parameter.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "SaveFile_coAttachmentItems: {0}, {1}",
                                                                                attachmentId,
                                                                                fileName));
            bool retVal = false;

            // Requires a successful login; without one nothing is written and false is returned.
            if (this.currentGPConnObj == null)
                return false;

            // CheckCurrentODBC may log in again with the SetCredentials values, then ChangeDB
            // points the connection at the current database from SetCredentials, where this table
            // is read and written.
            CheckCurrentODBC();
            ChangeDB(cGPConnObj.dbName);

            try
            {
                string sqlCommand = string.Empty;
                // A non-empty ID found at least once takes the UPDATE path; a non-empty ID that is
                // not found falls through and is inserted under that same ID.
                if (attachmentId != Guid.Empty && InternalFileInArchive(attachmentId, fileName) > 0)
                {
                    sqlCommand = string.Format(ElravioMain.appCulture,
                                               "UPDATE {0} SET BinaryBlob=?, fileName=? WHERE Attachment_ID=?",
                                               coAttachmentTableName);
                }
                else
                {
                    // Create Unique Guid
                    if (attachmentId == Guid.Empty)
                    {
                        // The loop repeats while the drawn GUID already has rows, and a count of
                        // -1, meaning the count query failed, ends the whole save with false.
                        int fileInArchive = -1;
                        do
                        {
                            attachmentId = Guid.NewGuid();
                            fileInArchive = InternalFileInArchive(attachmentId, fileName);
                            if (fileInArchive == -1)
                            {
                                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileInArchive: Returned -1.");
                                return false;
                            }

                        }
                        while (fileInArchive != 0);
                    }
                    sqlCommand = string.Format(ElravioMain.appCulture,
                                               "INSERT INTO {0} (BinaryBlob,fileName, Attachment_ID) VALUES(?, ?, ?)",
                                               coAttachmentTableName);
                }

                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, sqlCommand);
                // ODBC binds by position and ignores parameter names, so the order BinaryBlob,
                // fileName, ID must match the question marks; the UPDATE and INSERT texts both use
                // that order.
                using (OdbcCommand oCommand = new OdbcCommand(sqlCommand, odbcConn))
                {
                    oCommand.Parameters.AddWithValue("@BinaryBlob", byteData);
                    oCommand.Parameters.AddWithValue("@fileName", fileName);
                    // IDs are written in lowercase, the same form GetFile_coAttachmentItems and
                    // InternalFileInArchive send.
                    oCommand.Parameters.AddWithValue("@attachmentID", attachmentId.ToString().ToLower(ElravioMain.appCulture));
                    oCommand.Prepare();
                    int rows = 0;
                    // Success means at least one row changed; zero rows is logged and false
                    // returned.
                    if ((rows = oCommand.ExecuteNonQuery()) > 0)
                    {
                        retVal = true;
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Execute non query returned: " + rows);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< SaveFile_coAttachmentItems: " + ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="attachmentId">attachment id</param>
        /// <param name="fileName">file name stored with the attachment</param>
        /// <returns>byte array of stream data</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal byte[] GetFile_coAttachmentItems(string attachmentId, out string fileName)
        {
            // Set first so the out value is an empty name on every failure path.
            fileName = string.Empty;
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "GetFile_coAttachmentItems: {0}",
                                                                                attachmentId));
            // Without a login the method returns an empty array, never null; callers test the
            // length.
            if (currentGPConnObj == null)
                return new byte[0];

            // Same reconnect-then-switch order as SaveFile_coAttachmentItems, so this reads the
            // current company database and leaves the connection there, which ConvertStbxToStbz
            // relies on its callers undoing.
            CheckCurrentODBC();
            ChangeDB(cGPConnObj.dbName);

            byte[] retVal = new byte[0];

            OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture,
                                                            "SELECT BinaryBlob, fileName FROM {0} WHERE Attachment_ID=?",
                                                            coAttachmentTableName),
                                              odbcConn);
            OdbcDataReader dataReader = null;
            try
            {
                // The ID is lowercased to match how SaveFile_coAttachmentItems stores it.
                cmd.Parameters.AddWithValue("@attachmentID", attachmentId.ToLower(ElravioMain.appCulture));
                dataReader = cmd.ExecuteReader();
                if (dataReader != null && dataReader.HasRows)
                {
                    // The array is larger than the two selected columns; GetValues copies only as
                    // many values as there are columns and returns that count, 2 here, which the
                    // check below tests.
                    object[] dataReaderResultArray = new object[5];
                    int dataReaderResult;
                    if (dataReader.Read())
                        dataReaderResult = dataReader.GetValues(dataReaderResultArray);
                    else
                        dataReaderResult = 0;

                    // A second row is only logged; the first row's data is still returned.
                    if (dataReader.Read())
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< GetFile_coAttachmentItems() returned more than one file record.");
                    }

                    if (dataReaderResult >= 2)
                    {
                        retVal = (byte[])dataReaderResultArray[0];
                        // Trim removes padding around the stored name before it is handed back.
                        fileName = ((string)dataReaderResultArray[1]).Trim();
                    }
                }
                else
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>> ERROR <<< Returned value equals null");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< GetFile_coAttachmentItems: " + ex.Message);
            }
            finally
            {
                // Reader and command are released on every path, including after an exception.
                if (dataReader != null)
                    dataReader.Dispose();
                cmd.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="attachmentId">attachment id</param>
        /// <param name="fileName">file name, used for tracing</param>
        /// <returns>0 == not found
        /// 1 == one found
        /// 2 == more than one found
        /// -1 == error
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private int InternalFileInArchive(Guid attachmentId, string fileName)
        {
            // Counts rows with the given attachment ID in the attachment items table, in whatever
            // database the connection currently uses, so the caller must have switched to the
            // right one first. fileName only appears in the trace.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, 
                                                                                "InternalFileInArchive: {0}, {1}",
                                                                                attachmentId, 
                                                                                fileName));
            int retVal = 0;

            OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture,
                                                            "SELECT COUNT(Attachment_ID) FROM {0} WHERE Attachment_ID=?",
                                                            coAttachmentTableName),
                                              odbcConn);
            try
            {
                // Same lowercase form as the stored IDs.
                cmd.Parameters.AddWithValue("@attachmentID", attachmentId.ToString().ToLower(ElravioMain.appCulture));
                // The cast gives 0 for no match, 1 for one row and higher counts for duplicates,
                // which is how SaveFile_coAttachmentItems chooses between UPDATE, INSERT and
                // drawing another GUID.
                retVal = (int)cmd.ExecuteScalar();
            }
            catch (InvalidOperationException ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileInArchive: " + ex.Message);
                // Only InvalidOperationException, which ADO.NET raises for a closed or unusable
                // connection, maps to -1; other exceptions leave this method and are caught by
                // SaveFile_coAttachmentItems.
                return -1;
            }
            finally
            {
                cmd.Dispose();
            }
            return retVal;
        }

        /// <summary>
        /// Deletes the archive row matching a FILEID and an integer ID after SetCompanyFocus logs
        /// in or switches to the given company database. A blank table name selects the default
        /// searchable archive table, and true means at least one row was removed.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool DeleteFileInArchive(string dbName, string dsnName, string userName, string password, string tableName, string fileId, string id)
        {
            /// Comments:
            /// This have to be inline SQL code since it deals with Binary Type.
            /// We don't have any method to convert this to a string to be sent to the RPC object.
            /// Currently GPConnect doesn't support Binary type field.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "DeleteFileInArchive: {0}, {1}, {2}, password****, {3}, {4}, {5}",
                                                                                dbName, dsnName, userName, tableName, fileId, id));
            bool retVal = false;
            SetCompanyFocus(dbName, dsnName, userName, password);

            // Blank or whitespace-only names fall back to mArchiveTable, as in SaveFile, GetFile,
            // FileImage and InternalFileInArchive.
            if (tableName.Trim().Length == 0)
                tableName = mArchiveTable;

            using (OdbcCommand oCommand = new OdbcCommand(string.Format(ElravioMain.appCulture,
                                                                        "DELETE FROM {0} WHERE FILEID=? AND ID=?",
                                                                        tableName),
                                                          odbcConn))
            {
                try
                {
                    oCommand.Parameters.AddWithValue("@fileID", fileId);
                    // The ID arrives as text; Convert.ToInt32 throws FormatException for
                    // non-numeric text, which the catch turns into false, and gives 0 for null.
                    oCommand.Parameters.AddWithValue("@id", Convert.ToInt32(id, ElravioMain.appCulture));
                    oCommand.Prepare();
                    int rows = 0;
                    if ((rows = oCommand.ExecuteNonQuery()) > 0)
                    {
                        retVal = true;
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Execute non query returned: " + rows);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< DeleteFile: " + ex.Message);
                }
            }
            return retVal;
        }


        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="tableName">table archive file to be read form</param>
        /// <param name="fileId">file id</param>
        /// <param name="id">integer id</param>
        /// <param name="fileName">file to be read from disk</param>
        /// <returns>true on success, false otherwise</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool SaveFile(string dbName, string dsnName, string userName, string password, string tableName, string fileId, string id, string fileName)
        {
            // Uploads a file from disk into the FILEID/ID archive: the whole file is read into
            // memory, its UTC last-write time becomes MODIFDT, and the row is updated when
            // InternalFileInArchive finds it or inserted otherwise.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "SaveFile: {0}, {1}, {2}, password****, {3}, {4}, {5}, {6}",
                                                                                dbName, dsnName, userName, tableName, fileId, id, fileName));
            /// Challenges that this first C# code must solve:
            /// No direct access to ODBC DSN to make SQL calls.
            /// No direct way to work with BLOB fields of SQL table.
            /// Need work with BLOB because the data stores is binary data
            /// For example, bitmaps, text files etc.
            /// Don't have any call that can do this currently on GPConnect.
            /// Even if we have to support BLOB data field types.
            /// Therefore devise a JOB of making master call to database
            /// as a class variable so that this can be passed on to 
            /// different functions and won't lose any states of stored/read 
            /// information.
            bool retVal = false;

            // Get Modifed Date & Time from the file on disk
            DateTime modifiedDate = DateTime.Now;
            // Logs in again only when the credentials differ from the last successful login, then
            // switches the connection to dbName.
            SetCompanyFocus(dbName, dsnName, userName, password);

            FileStream fs = null;
            try
            {
                // Determine length of data.
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                    "Opening file '{0}' for read operation.",
                                                                                    fileName));
                // Opened before any SQL runs, so a missing or locked file ends in the catch with
                // false and nothing is written.
                fs = new FileStream(fileName, FileMode.Open, FileAccess.Read);

                // Get Modifed Date & Time from the file on disk
                FileInfo fileInfo = new FileInfo(fileName);
                // Stored as UTC so that GetFile, which marks the value it reads back as UTC,
                // restores the same instant on the downloaded file.
                modifiedDate = fileInfo.LastWriteTimeUtc;

                // A file of 2,147,483,648 bytes or more overflows Int32, Convert.ToInt32 throws
                // OverflowException, and the catch returns false.
                int fileLength = Convert.ToInt32(fileInfo.Length);

                // Allocate byte array.
                byte[] fileBytes = new byte[fileLength];
                fs.Read(fileBytes, 0, fileLength);


                // Determine if it is a direct INSERT or a UPDATE statement
                string sqlCommand = string.Empty;
                if (tableName.Trim().Length == 0)
                    tableName = mArchiveTable;

                // Any count above zero, including duplicates, takes the UPDATE path, which
                // rewrites every matching row; a count of 0 or the error value -1 inserts.
                if (InternalFileInArchive(tableName, fileId, id) > 0)
                {
                    sqlCommand = string.Format(ElravioMain.appCulture,
                                               "UPDATE {0} SET SIGFILE=?, MODIFDT=? WHERE FILEID=? AND ID=?",
                                               tableName);
                }
                else
                {
                    sqlCommand = string.Format(ElravioMain.appCulture,
                                               "INSERT INTO {0} (SIGFILE,MODIFDT,FILEID,ID) VALUES(?, ?, ?, ?)",
                                               tableName);
                }
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, sqlCommand);

                // Positional binding again: SIGFILE, MODIFDT, FILEID, ID is the order in both the
                // UPDATE and the INSERT text.
                using (OdbcCommand oCommand = new OdbcCommand(sqlCommand, odbcConn))
                {
                    oCommand.Parameters.AddWithValue("@image", fileBytes);
                    // Milliseconds are removed before binding as SmallDateTime; a write time of
                    // 10:15:30.750 is sent as 10:15:30.000.
                    oCommand.Parameters.Add("@modifedDate", OdbcType.SmallDateTime).Value = modifiedDate.AddMilliseconds(-modifiedDate.Millisecond);
                    oCommand.Parameters.AddWithValue("@fileID", fileId);
                    oCommand.Parameters.AddWithValue("@id", Convert.ToInt32(id, ElravioMain.appCulture));
                    oCommand.Prepare();
                    int rows = 0;
                    if ((rows = oCommand.ExecuteNonQuery()) > 0)
                    {
                        retVal = true;
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Execute non query returned: " + rows);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< SaveFile: " + ex.Message);
            }
            finally
            {
                // The stream is closed on every path, including a failed read or a SQL error.
                if (fs != null)
                {
                    fs.Close();
                }
            }
            return retVal;
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="tableName">table archive file to be read form</param>
        /// <param name="fileId">file id</param>
        /// <param name="id">integer id</param>
        /// <param name="fileName">file name to write to</param>
        /// <returns>true on success, false otherwise</returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool GetFile(string dbName, string dsnName, string userName, string password, string tableName, string fileId, string id, string fileName)
        {
            // Downloads an archived SIGFILE blob to fileName, replacing any existing file, then
            // sets that file's last-write time from MODIFDT so it matches the stored copy. Returns
            // true once the bytes are written.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "GetFile: {0}, {1}, {2}, password****, {3}, {4}, {5}, {6}", 
                                                                                dbName, dsnName, userName, tableName, fileId, id, fileName));
            bool retVal = false;

            // Get Modifed Date & Time from the file on disk
            DateTime modifiedDate = DateTime.Now;

            // Switches to the company database first, logging in again if the credentials changed.
            SetCompanyFocus(dbName, dsnName, userName, password);

            if (tableName.Trim().Length == 0)
                tableName = mArchiveTable;

            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture,
                                                                   "SELECT SIGFILE, MODIFDT FROM {0} WHERE FILEID=? AND ID=?",
                                                                   tableName),
                                                     odbcConn))
            {
                FileStream outStream = null;
                try
                {
                    cmd.Parameters.AddWithValue("@fileID", fileId);
                    cmd.Parameters.AddWithValue("@id", Convert.ToInt32(id, ElravioMain.appCulture));
                    cmd.Prepare();
                    OdbcDataReader dataReader = cmd.ExecuteReader();
                    if (dataReader != null && dataReader.HasRows)
                    {
                        // Two columns are selected, so a read row yields a GetValues count of 2; a
                        // lower count means nothing usable was read and no file is written.
                        object[] dataReaderResultArray = new object[5];
                        int dataReaderResult;
                        if (dataReader.Read())
                            dataReaderResult = dataReader.GetValues(dataReaderResultArray);
                        else
                            dataReaderResult = 0;

                        // Duplicates only produce a log line; the first row is what gets written
                        // to disk.
                        if (dataReader.Read())
                        {
                            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< GetFile() returned more than one file record.");
                        }

                        if (dataReaderResult >= 2)
                        {
                            // A NULL blob comes back as DBNull.Value, which would fail the byte[]
                            // cast, so it is rejected with false before any file is created.
                            if (dataReaderResultArray[0] == null || dataReaderResultArray[0] == DBNull.Value)
                            {
                                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< BinaryBlob column returned null.");
                                return false;
                            }

                            byte[] returnedBytes = (byte[])dataReaderResultArray[0];


                            // FileMode.Create truncates an existing file, so an old copy is
                            // replaced rather than appended to.
                            outStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
                            outStream.Write(returnedBytes, 0, returnedBytes.Length);
                            outStream.Flush();
                            outStream.Close();
                            // Cleared after the explicit close so the finally block does not flush
                            // and close the stream a second time.
                            outStream = null;
                            retVal = true;

                            // A NULL MODIFDT arrives as DBNull, which is not null and passes this
                            // test; its ToString is empty, TryParse fails, and the else branch
                            // below falls back to the current time.
                            if (dataReaderResultArray[1] == null)
                            {
                                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Modified DateTime returned null. Using today's date and time.");
                                modifiedDate = DateTime.Now;
                            }
                            else
                            {
                                DateTime resultDateTime;
                                // TryParse of the text form only validates; the value used is the
                                // original DateTime object, relabeled as UTC to pair with SaveFile
                                // storing LastWriteTimeUtc.
                                if (DateTime.TryParse(dataReaderResultArray[1].ToString(), out resultDateTime))
                                {
                                    modifiedDate = DateTime.SpecifyKind((DateTime)dataReaderResultArray[1], DateTimeKind.Utc);
                                }
                                else
                                {
                                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Modified DateTime returned is invalid. Using today's date and time.");
                                    modifiedDate = DateTime.Now;
                                }
                            }

                            // Setting the file with the same Modified Date & Time as the file in the database
                            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Modified Date: " + modifiedDate.ToShortDateString() + " " + modifiedDate.ToShortTimeString());
                            // The output stream is already closed here, so no pending write
                            // follows the timestamp change.
                            File.SetLastWriteTime(fileName, modifiedDate);
                        }
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Returned value equals null");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< GetFile: " + ex.Message);
                }
                finally
                {
                    if (outStream != null)
                    {
                        outStream.Flush();
                        outStream.Close();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="tableName">table archive file to be read form</param>
        /// <param name="fileId">file id</param>
        /// <param name="id">integer id</param>
        /// <param name="height">height of the stored image</param>
        /// <param name="width">width of the stored image</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void FileImageSizeHW(string dbName, string dsnName, string userName, string password, string tableName, string fileId, string id, out short height, out short width)
        {
            /// Comments:
            /// This have to be inline SQL code since it deals with Binary Type.
            /// We don't have any method to convert this to a string to be send to
            /// an RPC call. Fix for BIT No. 9. Currently GPConnect doesn't support BLOB type field.

            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "GetFile: {0}, {1}, {2}, password****, {3}, {4}, {5}",
                                                                                dbName, dsnName, userName, tableName, fileId, id));

            // Measures the stored image without showing it: height and width start at 0, which
            // makes the private FileImage fill them from the decoded image, and preview false
            // disposes the image afterwards. On any failure both stay 0.
            SetCompanyFocus(dbName, dsnName, userName, password);
            
            height = 0;
            width = 0;

            // Caption and origin are not used when preview is false, so empty and zero values are
            // passed.
            FileImage(tableName, fileId, id, string.Empty, 0, 0, ref height, ref width, false);
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="tableName">table archive file to be read form</param>
        /// <param name="fileId">file id</param>
        /// <param name="id">integer id</param>
        /// <returns>0 == not found
        /// 1 == one found
        /// 2 == more than one found
        /// -1 == error
        /// </returns>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private int InternalFileInArchive(string tableName, string fileId, string id)
        {
            // Counts archive rows for a FILEID and integer ID in the database the connection
            // currently uses; SaveFile and FileInArchive call it after SetCompanyFocus has
            // switched databases.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, 
                                                                                "InternalFileInArchive: {0}, {1}, {2}", 
                                                                                tableName, fileId, id));
            int retVal = 0;

            if (tableName.Trim().Length == 0)
                tableName = mArchiveTable;

            OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture,
                                                            "SELECT COUNT(FILEID) FROM {0} WHERE FILEID=? AND ID=?",
                                                            tableName),
                                              odbcConn);
            try
            {
                cmd.Parameters.AddWithValue("@fileID", fileId);
                // A non-numeric id throws FormatException, which this method does not catch;
                // SaveFile catches it inside its own try, while FileInArchive lets it reach its
                // caller.
                cmd.Parameters.AddWithValue("@id", Convert.ToInt32(id, ElravioMain.appCulture));
                cmd.Prepare();
                retVal = (int)cmd.ExecuteScalar();
            }
            catch (InvalidOperationException ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileInArchive: " + ex.Message);
                // -1 makes SaveFile choose INSERT and makes FileInArchive return false.
                return -1;
            }
            finally
            {
                cmd.Dispose();
            }
            return retVal;
        }


        /// <summary>
        /// Shows the stored image in the preview window at the given screen position with the given
        /// caption. Passing 0 for both height and width displays the image at its own size; any
        /// other pair resizes it to that size. height and width are copies here, so sizes filled in
        /// by the private overload are not returned.
        /// </summary>
        internal void FileImage(string dbName, string dsnName, string userName, string password, string tableName, string fileId, string id, string caption, short originX, short originY, short height, short width)
        {
            /// Comments:
            /// This have to be inline SQL code since it deals with Binary Type.
            /// We don't have any method to convert this to a string to be send to
            /// an RPC call. Fix for BIT No. 9. Currently GPConnect doesn't support BLOB type field.
            /// Setting PictureLink to Empty because no need to have a temp file.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "GetFile: {0}, {1}, {2}, password****, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}",
                                                                                dbName, dsnName, userName, tableName, fileId, id, caption, originX, originY, height, width));

            SetCompanyFocus(dbName, dsnName, userName, password);

            FileImage(tableName, fileId, id, caption, originX, originY, ref height, ref width, true);

        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="tableName">table archive file to be read form</param>
        /// <param name="fileId">file id</param>
        /// <param name="id">integer id</param>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void FileImage(string tableName, string fileId, string id, string caption, short originX, short originY, ref short height, ref short width, bool preview)
        {
            // Shared worker for measuring and previewing: it reads one SIGFILE blob, decodes it
            // through ImageFromByteData, and then either hands the image to ShowImagePreview or
            // disposes it.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "FileImage: {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}",
                                                                                tableName, fileId, id, caption, originX, originY, height, width, preview));
            Image myImage = null;
            if (tableName.Trim().Length == 0)
                tableName = mArchiveTable;

            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture,
                                                                   "SELECT SIGFILE FROM {0} WHERE FILEID=? AND ID=?",
                                                                   tableName),
                                                     odbcConn))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@fileID", fileId);
                    cmd.Parameters.AddWithValue("@id", Convert.ToInt32(id, ElravioMain.appCulture));
                    cmd.Prepare();

                    // ExecuteScalar gives the first column of the first row, or null when no row
                    // matches, which is logged below.
                    object retObj = cmd.ExecuteScalar();
                    if (retObj != null)
                    {
                        byte[] returnedBytes = (byte[])retObj;

                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Trying ImageFromByteData...");
                        myImage = ImageFromByteData(returnedBytes);

                        // The image's own sizes are used only when both are 0; if just one is 0
                        // the pair is passed on unchanged and ShowImagePreview resizes to it.
                        if (height == 0 && width == 0)
                        {
                            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "Setting Image height: {0} and weight: {1}.", myImage.Height, myImage.Width));
                            // Dimensions are narrowed to short, the type of the callers' out and
                            // ref parameters.
                            height = (short)myImage.Height;
                            width = (short)myImage.Width;
                        }

                        // On the preview path the image is handed to ShowImagePreview and the
                        // preview window, so it is not disposed here.
                        if (preview)
                            ShowImagePreview(myImage, caption, originX, originY, height, width);
                        else
                            myImage.Dispose();

                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Returned value equals null");
                    }
                }
                catch (Exception ex)
                {
                    // Disposes whatever image was decoded before the failure so an error while
                    // measuring or showing does not leave it undisposed.
                    if (myImage != null)
                        myImage.Dispose();
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileImagePreview: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Reports whether exactly one archive row matches; zero rows, duplicates and the query
        /// error value -1 all return false.
        /// </summary>
        internal bool FileInArchive(string dbName, string dsnName, string userName, string password, string tableName, string fileId, string id)
        {
            /// Comments:
            /// This have to be inline SQL code since it deals with Binary Type.
            /// We don't have any method to convert this to a string to be send to
            /// an RPC call. Fix for BIT No. 9. Currently GPConnect doesn't support BLOB type field.

            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "FileInArchive: {0}, {1}, {2}, password****, {3}, {4}, {5}",
                                                                                dbName, dsnName, userName, tableName, fileId, id));

            SetCompanyFocus(dbName, dsnName, userName, password);

            bool retVal;

            if (InternalFileInArchive(tableName, fileId, id) == 1)
                retVal = true;
            else
                retVal = false;

            return retVal;
        }

        /// <summary>
        /// Closing raises FormClosed, whose handler disposes the window and clears the field, so
        /// the next ShowImagePreview builds a new one.
        /// </summary>
        internal void CloseImagePreview()
        {
            if (ImagePreviewWindow != null)
            {
                ImagePreviewWindow.Close();
            }
        }

        /// <summary>
        /// Displays an image in the single preview window, resizing the image first when its size
        /// differs from the requested one. For a 640 by 480 image with height 240 and width 320 a
        /// 320 by 240 copy is drawn; the original is disposed inside ResizeImage, so callers must
        /// not use myImage afterwards.
        /// </summary>
        internal void ShowImagePreview(Image myImage, string caption, int originX, int originY, int height, int width)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ShowImagePreview: ImageFile, {0}, {1}, {2}, {3}",
                                                                                originX, originY, height, width));
            if (myImage.Height != height || myImage.Width != width)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "Resizing Image to height: {0} and weight: {1}", height, width));
                myImage = ResizeImage(myImage, width, height);
            }

            // First use creates the window at the requested position and size and subscribes to
            // FormClosed; later calls reuse it.
            if (ImagePreviewWindow == null)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Creating new ElravioImagePreview window");
                ImagePreviewWindow = new ElravioImagePreview(originX, originY, height, width);
                ImagePreviewWindow.Show();
                ImagePreviewWindow.Text = caption;
                ImagePreviewWindow.FormClosed += new FormClosedEventHandler(ImagePreviewWindow_FormClosed);
            }
            else
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "Resizing Image to height: {0} and weight: {1}", height, width));
                // A reused window is moved and resized to the new request instead of being
                // recreated.
                ImagePreviewWindow.Location = new Point(originX, originY);
                ImagePreviewWindow.ClientSize = new Size(width, height);
                ImagePreviewWindow.Text = caption;
                // Removing before adding keeps exactly one subscription: removing a handler that
                // is not attached does nothing, and delegates for the same method on this instance
                // compare equal.
                ImagePreviewWindow.FormClosed -= new FormClosedEventHandler(ImagePreviewWindow_FormClosed);
                ImagePreviewWindow.FormClosed += new FormClosedEventHandler(ImagePreviewWindow_FormClosed);
            }

            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Updating Picture with FileImage...");
            // Drawing happens last, after the window has its final position, size and caption.
            ImagePreviewWindow.DrawImage(myImage);
        }

        /// <summary>
        /// Runs when the user or CloseImagePreview closes the window; disposing and nulling the
        /// field is what lets ShowImagePreview detect that a new window is needed.
        /// </summary>
        private void ImagePreviewWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (ImagePreviewWindow != null)
                ImagePreviewWindow.Dispose();
            ImagePreviewWindow = null;
        }

        /// <summary>
        /// Draws the whole source image stretched into a new bitmap of exactly width by height, so
        /// the aspect ratio is not kept, then disposes the source. For example, 640 by 480 into 320
        /// by 320 halves the width but shrinks the height by only a third.
        /// </summary>
        internal static Bitmap ResizeImage(Image image, int width, int height)
        {
            Rectangle destRect = new Rectangle(0, 0, width, height);
            Bitmap destImage = new Bitmap(width, height);

            // Copying the resolution keeps the new bitmap's DPI equal to the source's.
            destImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);

            using (Graphics graphics = Graphics.FromImage(destImage))
            {
                // SourceCopy replaces destination pixels instead of blending with them, and the
                // quality settings select bicubic sampling for the scaling.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighQuality;
                graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graphics.SmoothingMode = SmoothingMode.HighQuality;
                graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (ImageAttributes wrapMode = new ImageAttributes())
                {
                    // Mirroring the image beyond its edges gives the interpolation real pixels to
                    // sample at the borders, which avoids a faint fringe along them.
                    wrapMode.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);
                    graphics.DrawImage(image, destRect, 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, wrapMode);
                }
            }
            // The caller's image is disposed here; ShowImagePreview replaces its reference with
            // the returned bitmap.
            image.Dispose();
            return destImage;
        }
        /// <summary>
        /// Records the system database, the current database and the login values in cGPConnObj,
        /// which CheckCurrentODBC and the GUID-keyed methods read later, so this must run before
        /// them. It logs in again only when there is no connection object or the DSN, user or
        /// password differ from the last login; returns whether a connection object exists
        /// afterwards.
        /// </summary>
        internal bool SetCredentials(string systemDBName, string currentDBName, string dsnName, string userName, string password)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "SetCredentials: {0}, {1}, {2}, {3}, password****",
                                                                                systemDBName, currentDBName, dsnName, userName));

            cGPConnObj = new GPConnObj() { sDBName = systemDBName, dbName = currentDBName, dsnName = dsnName, userName = userName, password = password };
            // We want to open a new connection
            if (gpConnObject == null || (currentGPConnObj.dsnName != dsnName || currentGPConnObj.userName != userName || currentGPConnObj.password != password))
            {
                // SetCompanyFocus also compares the database, so this can log in for a new company
                // and then switches the connection to currentDBName.
                SetCompanyFocus(currentDBName, dsnName, userName, password);
            }

            if (gpConnObject != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Changes active the database
        /// </summary>
        /// <param name="iDBName">database to be changed to</param>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void ChangeDB(string iDBName)
        {
            // Skips the switch when the connection already reports this database; on failure the
            // error is only logged and the connection stays on its previous database, so later SQL
            // runs there.
            if (iDBName != odbcConn.Database)
            {
                try
                {
                    odbcConn.ChangeDatabase(iDBName);
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ChangeDB: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Check if the ODBC Connection has the current dsn and database
        /// </summary>
        internal void CheckCurrentODBC()
        {
            // Makes the shared connection match cGPConnObj: it reads the DSN, database and user
            // back out of the connection string and logs in again with the stored values if any
            // differ or no connection string exists. Callers run it before ChangeDB, because a new
            // login ends on the company database and ChangeDB then moves to the one they need.
            if (odbcConn != null && !string.IsNullOrEmpty(odbcConn.ConnectionString))
            {
                string connStr = odbcConn.ConnectionString;
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ODBC Connection: " + connStr);

                // Check for the current DSN
                Regex myRegex = new Regex(@"Dsn=(\w+)\;");
                // Each pattern is case-sensitive, needs the key exactly as written plus a closing
                // semicolon, and captures only word characters; for
                // Dsn=Main;database=Comp1;UID=user1; the captures are Main, Comp1 and user1.
                Match myMatch = myRegex.Match(connStr);
                // When a pattern does not match, Groups[1] is an empty string, which differs from
                // any non-empty stored value and so leads to a new login below.
                string odbcDSN = myMatch.Groups[1].ToString();
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Dsn: " + odbcDSN);

                // Check for Database
                myRegex = new Regex(@"database=(\w+)\;");
                myMatch = myRegex.Match(connStr);
                string odbcDB = myMatch.Groups[1].ToString();
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "DB: " + odbcDB);

                // Check for User
                myRegex = new Regex(@"UID=(\w+)\;");
                myMatch = myRegex.Match(connStr);
                string odbcUser = myMatch.Groups[1].ToString();
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "User: " + odbcUser);

                if (cGPConnObj.dsnName != odbcDSN ||
                    cGPConnObj.dbName != odbcDB ||
                    cGPConnObj.userName != odbcUser)
                {
                    SetCompanyFocus(cGPConnObj.dbName, cGPConnObj.dsnName, cGPConnObj.userName, cGPConnObj.password);
                }
            }
            else // ODBC Connection not available - Open a new one with the cGPConnObj properties
            {
                // With no connection at all, the SetCredentials values are used to log in, which
                // is why SetCredentials must have run first.
                SetCompanyFocus(cGPConnObj.dbName, cGPConnObj.dsnName, cGPConnObj.userName, cGPConnObj.password);
            }
        }

        /// <summary>
        /// Imports a stub file from disk into the given table under a new GUID and returns that
        /// GUID, or Guid.Empty on any failure. A .stb file is converted to XML first, .stbx and
        /// .stbz are taken as read, and every form except .stbz gets its pictures embedded before
        /// the document is stored as UTF-16 bytes under the .stbz name.
        /// </summary>
        internal Guid AddStbxFromFolder(string tableName, string fileName)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "AddStbxFromFolder: {0}, {1}", tableName, fileName));
            Guid guid = Guid.Empty;

            CheckCurrentODBC();
            // The GUID-keyed tables are read and written in the system database, sDBName, after
            // CheckCurrentODBC has confirmed the login.
            ChangeDB(cGPConnObj.sDBName);

            ReadStubFile readStub = new ReadStubFile();
            XmlDocument stubXMLfile = new XmlDocument();

            // The extension is taken from the original name and compared case-sensitively in the
            // switch, so .STB reaches the default branch and is rejected.
            string fileExtension = Path.GetExtension(fileName);
            if (File.Exists(fileName))
            {
                if (!readStub.OpenFile(fileName))
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Couldn't OpenFile: " + fileName);
                    return Guid.Empty;
                }

                // readStub has already parsed the file into XML; the switch below only decides
                // whether that XML still needs the .stb conversion step.
                stubXMLfile = readStub.xStubFile;
                string fileNextName = Path.ChangeExtension(fileName, ".stbx");

                switch (fileExtension)
                {
                    case ".stb":
                        // GenerateStbx receives the document by reference along with the .stbx
                        // name; a false result abandons the import.
                        if (!SaveStbxFile.GenerateStbx(fileNextName, ref stubXMLfile))
                        {
                            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Problem Generating Stbx: " + fileName);
                            return Guid.Empty;
                        }
                        break;
                    case ".stbx":
                    case ".stbz":
                        break;
                    default:
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Stb File Extension Unrecognized: " + fileName);
                        return Guid.Empty;
                }

                // A .stbz document already carries its images, so only .stb and .stbx sources pass
                // through image conversion.
                if (fileExtension != ".stbz")
                {
                    string imagesContent = ConvertStbxToStbz(stubXMLfile, readStub);
                    // The returned text is appended after the existing markup of the document.
                    if (!String.IsNullOrEmpty(imagesContent))
                        stubXMLfile.InnerXml = stubXMLfile.InnerXml + imagesContent;
                }

                // CreateGuid runs after the image step, which may have moved the connection to the
                // company database through GetFile_coAttachmentItems; CreateGuid and the
                // FileExists check inside FileSave switch back to sDBName.
                guid = CreateGuid(tableName);
                // Encoded as UTF-16, the same form ConvertStbxToStbz and FileRestore later read
                // back through XMLStringFromByteData.
                byte[] usBytes = ByteDataFromXMLString(stubXMLfile.OuterXml);

                // The stored name always ends in .stbz, whatever extension the source file had.
                if (FileSave(tableName, Path.ChangeExtension(fileName, ".stbz"), guid, usBytes))
                    return guid;
            }
            return Guid.Empty;
        }

        internal string ConvertStbxToStbz(XmlDocument xStb, ReadStubFile readStub)
        {            
            // Collects every picture referenced by the stub document into readStub.tempImages and
            // returns them serialized as text for the caller to append; it also renames the root's
            // Name attribute to end in .stbz. Only fields exactly two levels below the root
            // element are inspected.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ConvertStbToStbz");
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, string.Format(ElravioMain.appCulture, "XML: {0}", xStb.OuterXml));

            // ConvertImages to strings
            string strContent = string.Empty;
            string altFileName = string.Empty;
            XmlNode stbfiletag = xStb.DocumentElement;
            // The root element must carry a Name attribute; a Name of Invoice.stbx becomes
            // Invoice.stbz.
            string strValue = stbfiletag.Attributes["Name"].Value;
            stbfiletag.Attributes["Name"].Value = Path.GetFileNameWithoutExtension(strValue) + ".stbz";
            for (XmlNode currentXmlNode = stbfiletag.FirstChild; currentXmlNode != null; currentXmlNode = currentXmlNode.NextSibling)
            {
                for (XmlNode fieldNode = currentXmlNode.FirstChild; fieldNode != null; fieldNode = fieldNode.NextSibling)
                {
                    // Only fields typed Picture are considered; each distinct FilePath is loaded
                    // once, even when several fields reference it.
                    if (ElravioStub.GetAttr(fieldNode.Attributes, "Type") == "Picture")
                    {
                        string strName = ElravioStub.GetAttr(fieldNode.Attributes, "FilePath");
                        // Don't fill up the dictionary with repeated images
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "Static Picture Found: {0}", strName));

                        if (!readStub.tempImages.ContainsKey(strName))
                        {
                            Image img = null;

                            // A FilePath whose name part, without extension, parses as a GUID
                            // refers to a row in the attachment items table; any other path is
                            // loaded as a static bitmap.
                            Guid attachmentID;
                            // Trying to parse the file name without extension as a Guid
                            if (Guid.TryParse(Path.GetFileNameWithoutExtension(strName), out attachmentID))
                            {
                                // Get file from attachment's DB which contains a Blob Type
                                byte[] byteData = GetFile_coAttachmentItems(attachmentID.ToString(), out altFileName);

                                // The extension of the stored attachment name, not of FilePath,
                                // decides whether the blob is decoded; a non-image attachment
                                // leaves img null.
                                if (ElravioMain.isImageExtension(Path.GetExtension(altFileName)))
                                {
                                    img = ImageFromByteData(byteData);
                                }
                            }
                            else
                            {
                                // It's static bitmap
                                ElravioMain.GetImage(strName, ref img, ref altFileName);
                            }

                            // Null images are added too, so a failed load is not retried for a
                            // repeated FilePath within this call.
                            readStub.tempImages.Add(strName, img);
                        }
                    }
                }
            }
            // With no pictures the result stays an empty string, which callers skip appending.
            if (readStub.tempImages.Count > 0)
                strContent = SaveStbzFile.ExportImagesToXMLComment(readStub.tempImages);

            // Clearing after export leaves readStub without images for its next use.
            readStub.ClearImages();

            return strContent;
        }

        /// <summary>
        /// Rewrites an already stored stub as .stbz under the same attachment ID: it fetches the
        /// blob, turns .stb bytes or stored XML into a document, embeds the pictures and saves it
        /// back through FileSave. Any failure, including an ID that is not a valid GUID at new
        /// Guid, returns false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool ConvertStbxToStbz(string tableName, string attachmentID)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ConvertStbxToStbz: {0}, {1}", tableName, attachmentID));

            ReadStubFile readStub = new ReadStubFile();

            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);

            byte[] stbByteData = new byte[0];
            string fileName = string.Empty;
            try
            {
                // FileRetrieve needs exactly one matching row; otherwise it returns false with
                // empty bytes and a blank name.
                if (FileRetrieve(tableName, attachmentID, ref stbByteData, ref fileName))
                {
                    XmlDocument xStb = new XmlDocument();

                    string imagesContent = string.Empty;

                    //  if stb convert stb to stbx first
                    if (Path.GetExtension(fileName) == ".stb")
                    {
                        // stb to xml stbx
                        if (!readStub.OpenStbFile(stbByteData, fileName)) return false;
                        // OpenStbFile parses the .stb bytes and exposes the XML through xStubFile,
                        // which GenerateStbx then receives by reference.
                        xStb = readStub.xStubFile;
                        if (!SaveStbxFile.GenerateStbx(fileName, ref xStb)) return false;
                    }
                    else
                    {
                        // stbx to xml stbx
                        string strContent = XMLStringFromByteData(stbByteData);
                        // An empty string means the stored bytes were not well-formed XML.
                        if (String.IsNullOrEmpty(strContent))
                            return false;
                        xStb.LoadXml(strContent);
                    }

                    imagesContent = ConvertStbxToStbz(xStb, readStub);
                    if (!String.IsNullOrEmpty(imagesContent))
                        xStb.InnerXml = xStb.InnerXml + imagesContent;

                    // Replace byte data with new images data
                    stbByteData = ByteDataFromXMLString(xStb.OuterXml);
                    // FileExists inside FileSave finds the existing row, so this becomes an UPDATE
                    // of blob, name and date under the same ID.
                    if (FileSave(tableName, Path.ChangeExtension(fileName, ".stbz"), new Guid(attachmentID), stbByteData))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ConvertStbxToStbz: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Stores a file from disk into a GUID-keyed table and returns the GUID used, or Guid.Empty
        /// when the file is missing or empty or the save fails. A missing or unparsable
        /// sAttachmentID gets a fresh unused GUID; a valid one overwrites that row if it exists.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal Guid FileSave(string tableName, string fileName, string filePath, string sAttachmentID)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileSave: {0}, {1}, {2}, {3}", tableName, fileName, filePath, sAttachmentID));
            Guid guid = Guid.Empty;

            if (string.IsNullOrEmpty(sAttachmentID) || !Guid.TryParse(sAttachmentID, out guid))
                guid = CreateGuid(tableName);

            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);
            try
            {
                if (File.Exists(filePath))
                {
                    using (MemoryStream ms = new MemoryStream())
                    using (FileStream file = new FileStream(filePath, FileMode.Open))
                    {
                        // The whole file is copied into memory first; an empty file stores nothing
                        // and yields Guid.Empty.
                        file.CopyTo(ms);
                        if (ms.Length > 0)
                        {
                            // fileName is the name recorded in the row; filePath is only the
                            // source that is read.
                            if (FileSave(tableName, fileName, guid, ms.ToArray()))
                                return guid;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileSave: " + ex.Message);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Writes a blob row keyed by Attachment_ID, updating when FileExists finds the uppercase
        /// ID and inserting otherwise. The connection is not switched here directly; the FileExists
        /// call moves it to sDBName first, so the statement runs in the system database.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        internal bool FileSave(string tableName, string fileName, Guid attachmentID, byte[] dataBytes)
        {
            /// Comments:
            /// This have to be inline SQL code since it deals with Binary Type.
            /// We don't have any method to convert this to a string to be send to
            /// an RPC call. Fix for BIT No. 9. Currently GPConnect doesn't support BLOB type field.

            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture,
                                                                                "FileSave: {0}, {1}, {2}",
                                                                                tableName, fileName, attachmentID));
            // At verbose level the whole blob is logged as Base64, so trace output grows with the
            // data size.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, string.Format(ElravioMain.appCulture, "Bytes: {0}", Convert.ToBase64String(dataBytes)));

            try
            {
                string sqlCommand = string.Empty;
                if (FileExists(tableName, attachmentID.ToString().ToUpper(ElravioMain.appCulture)))
                    sqlCommand = string.Format(ElravioMain.appCulture, "UPDATE {0} SET BinaryBlob=?, fileName=?, MODIFDT=? WHERE Attachment_ID=?", tableName);
                else
                    sqlCommand = string.Format(ElravioMain.appCulture, "INSERT INTO {0} (BinaryBlob, fileName, MODIFDT, Attachment_ID) VALUES(?, ?, ?, ?)", tableName);

                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, sqlCommand);
                using (OdbcCommand oCommand = new OdbcCommand(sqlCommand, odbcConn))
                {
                    oCommand.CommandTimeout = 10; // Seconds
                    // Positional order binaryBlob, fileName, MODIFDT, attachmentID matches both
                    // the UPDATE and the INSERT text.
                    oCommand.Parameters.AddWithValue("@binaryBlob", dataBytes);
                    // Only the name part is stored; a path such as C:\stubs\Invoice.stbz is saved
                    // as Invoice.stbz.
                    oCommand.Parameters.AddWithValue("@fileName", Path.GetFileName(fileName));
                    // MODIFDT receives today's local date at midnight, with no time part.
                    DateTime dateNow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                    oCommand.Parameters.AddWithValue("@modifiedDate", dateNow);
                    // IDs in these tables are written uppercase; FileRetrieve and CreateGuid use
                    // the same form.
                    oCommand.Parameters.AddWithValue("@attachmentID", attachmentID.ToString().ToUpper(ElravioMain.appCulture));
                    oCommand.Prepare();
                    int rows = 0;
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, oCommand.CommandText);
                    if ((rows = oCommand.ExecuteNonQuery()) > 0)
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Query returned: " + rows);

                        return true;
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Execute non query returned: " + rows);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileSave: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Records a stored stub in an archive index table for one of three report types, updating
        /// the row keyed by oldAttachmentID when FileExists finds it and inserting a new row
        /// otherwise. MESTBTYPE is always 2 in the SQL text, and the creating user comes from the
        /// last successful login, so a login must exist.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        internal bool SaveAttachmentToArchive(string tableName, string fileName, Guid attachmentID, Guid oldAttachmentID, string type)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, 
                                                                                "FileSave: {0}, {1}, {2}, {3}, {4}",
                                                                                tableName, fileName, attachmentID, oldAttachmentID, type));

            // Base business object path; each recognized type appends its own folder.
            string path = @"2404\Format\";
            string descripition = string.Empty;
            int printType = 0;

            // The type is matched after uppercasing, so payables and Payables both map to
            // PAYABLES; anything else returns false without touching the database.
            switch (type.ToUpper(ElravioMain.appCulture))
            {
                case "PAYABLES":
                    path += @"Payables\";
                    printType = 1;
                    descripition = type.ToUpper(ElravioMain.appCulture);
                    break;
                case "PAYROLL":
                    path += @"Payroll\";
                    printType = 2;
                    descripition = type.ToUpper(ElravioMain.appCulture);
                    break;
                case "CANADIANPAYROLL":
                case "CANADIAN PAYROLL":
                    path += @"Canadian Payroll\";
                    printType = 3;
                    // Both spellings of the third type give the description CANADIANPAYROLL, with
                    // the space removed, and type ID 3.
                    descripition = type.ToUpper(ElravioMain.appCulture).Replace(" ", string.Empty);
                    break;
                default:
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Type received unknown: " +  type);
                    return false;
            }

            try
            {
                string sqlCommand = string.Empty;
                // This table uses lowercase IDs; FileExists also moves the connection to sDBName,
                // so the statement below runs in the system database.
                bool updateRecord = FileExists(tableName, oldAttachmentID.ToString().ToLower(ElravioMain.appCulture));
                if (updateRecord)
                    sqlCommand = string.Format(ElravioMain.appCulture, "UPDATE {0} SET BusObjKey=?, Attachment_ID=?, TYPEID=?, MESTBTYPE=2, " + 
                                                                   "ME_Check_STB_FileNEW=?, ODESCTN=?, CRUSRID=?, MODIFDT=?, TIME1=? WHERE Attachment_ID=?",
                                                                   tableName);
                else
                    sqlCommand = string.Format(ElravioMain.appCulture, "INSERT INTO {0} (BusObjKey, Attachment_ID, TYPEID, MESTBTYPE, ME_Check_STB_FileNEW, " + 
                                                                   "ODESCTN, CRUSRID, CREATDDT, CREATETIME, MODIFDT, TIME1) VALUES(?, ?, ?, 2, "+
                                                                   "?, ?, ?, ?, ?, ?, ?)",
                                                                   tableName);
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, sqlCommand);
                using (OdbcCommand oCommand = new OdbcCommand(sqlCommand, odbcConn))
                {
                    // The UPDATE's nine markers take path, new ID, type, file name, description,
                    // user, date, time and finally the old ID; the INSERT's ten markers take the
                    // same first eight, which fill CREATDDT and CREATETIME, followed by the two
                    // modified values.
                    oCommand.Parameters.AddWithValue("@busObjKey", path);
                    oCommand.Parameters.AddWithValue("@attachmentID", attachmentID.ToString().ToLower(ElravioMain.appCulture));
                    oCommand.Parameters.AddWithValue("@typeID", printType);
                    oCommand.Parameters.AddWithValue("@fileName", fileName);
                    oCommand.Parameters.AddWithValue("@description", descripition);
                    oCommand.Parameters.AddWithValue("@userID", currentGPConnObj.userName);
                    // Date and time are sent as separate strings: the date with a zero time, and
                    // the time on the fixed 1900-01-01 base date, so a call at 14:05:09 sends
                    // 1900-01-01 14:05:09 for the time.
                    oCommand.Parameters.AddWithValue("@date", DateTime.Now.ToString("yyyy-MM-dd 00:00:00", ElravioMain.appCulture));
                    oCommand.Parameters.AddWithValue("@time", DateTime.Now.ToString("1900-01-01 HH:mm:ss", ElravioMain.appCulture));
                    // On an update the date and time above land in MODIFDT and TIME1 and the old
                    // ID fills the WHERE clause; the creation columns are left as they were.
                    if (updateRecord)
                    {
                        oCommand.Parameters.AddWithValue("@oldAttachmentID", oldAttachmentID.ToString().ToLower(ElravioMain.appCulture));
                    }
                    else
                    {
                        oCommand.Parameters.AddWithValue("@modifiedDate", DateTime.Now.ToString("yyyy-MM-dd 00:00:00", ElravioMain.appCulture));
                        oCommand.Parameters.AddWithValue("@modifiedTime", DateTime.Now.ToString("1900-01-01 HH:mm:ss", ElravioMain.appCulture));
                    }
                    int rows = 0;
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, oCommand.CommandText);
                    if ((rows = oCommand.ExecuteNonQuery()) > 0)
                    {
                        return true;
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Execute non query returned: " + rows);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< SaveAttachmentToArchive: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Writes a stored XML stub back to disk at filePath plus the stored file name, returning
        /// true only when the row exists, has a name and data, and the data parses as XML.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool FileRestore(string tableName, string attachmentID, string filePath)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileRestore: {0}, {1}, {2}", tableName, attachmentID, filePath));

            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);

            byte[] byteData = new byte[0];
            string fileName = string.Empty;
            try
            {
                if (FileRetrieve(tableName, attachmentID, ref byteData, ref fileName))
                {
                    if (!String.IsNullOrEmpty(fileName) && byteData.Length > 0)
                    {
                        string strContent = XMLStringFromByteData(byteData);
                        if (String.IsNullOrEmpty(strContent))
                            return false;
                        XmlDocument xmldocTempFileNoImages = new XmlDocument();
                        xmldocTempFileNoImages.LoadXml(strContent);
                        // The two parts are joined as plain strings, so filePath must end with a
                        // directory separator; C:\restore\ plus Invoice.stbz gives
                        // C:\restore\Invoice.stbz.
                        xmldocTempFileNoImages.Save(filePath + fileName);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileRestore: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns true when the attachment has a row in the system reports archive, and sets
        /// printed when any company database also holds it in the print archive. Company databases
        /// come from the INTERID column of the company list table in the system database.
        /// </summary>
        internal bool IsFileArchived(string tableName, Guid attachmentID, out bool printed)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "IsFileArchived: {0}, {1}",tableName, attachmentID));
            
            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);
            string companyTable = "SY01500";
            List<string> companyList = new List<string>();
            printed = false;

            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture, "SELECT INTERID FROM {0}", companyTable), odbcConn))
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ODBC Command: {0}", cmd.CommandText));
                try
                {
                    OdbcDataReader dataReader = cmd.ExecuteReader();
                    if (dataReader != null && dataReader.HasRows)
                    {
                        object[] fields = new object[1];
                        while (dataReader.Read())
                        {
                            // Only rows that yield exactly one value are added to the company
                            // list.
                            if (dataReader.GetValues(fields) == 1)
                            {
                                companyList.Add((string)fields[0]);
                                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "Company: {0}", fields[0]));
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Returned value equals null");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< IsFileArchived: " + ex.Message);
                }
            }

            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture, "SELECT 1 FROM {0} WHERE Attachment_ID =?", 
                                                                   sArchiveTable), odbcConn))
            {
                cmd.Parameters.AddWithValue("@attachmentID", attachmentID.ToString().ToLower(ElravioMain.appCulture));
                try
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ODBC Command: {0}", cmd.CommandText));
                    // With no matching row ExecuteScalar returns null and the int cast throws,
                    // which the outer catch logs, so the method returns false.
                    object retObj = cmd.ExecuteScalar();
                    if ((int)retObj == 1)
                    {
                        using (OdbcCommand cmd2 = new OdbcCommand(string.Format(ElravioMain.appCulture, "SELECT 1 FROM {0} WHERE Attachment_ID =?",
                                                                       cArchiveTable), odbcConn))
                        {
                            cmd2.Parameters.AddWithValue("@attachmentID", attachmentID.ToString().ToLower(ElravioMain.appCulture));
                            // Companies are checked in turn; the first hit sets printed and stops
                            // the loop, and a database where the query fails is logged and
                            // skipped.
                            foreach (string item in companyList)
                            {
                                try
                                {
                                    // Trimmed because INTERID values may carry padding; after the
                                    // loop the connection stays on the last company visited, and
                                    // the GUID-keyed methods here switch back with ChangeDB before
                                    // their own SQL.
                                    ChangeDB(item.Trim());
                                    object retObj2 = cmd2.ExecuteScalar();
                                    if ((int)retObj2 == 1)
                                    {
                                        printed = true;
                                        break;
                                    }
                                }
                                catch (Exception ex2)
                                {
                                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Problem executing command in DB: " + ex2.Message);
                                }
                            }
                        }
                        // True means archived in the system table, whether or not printed was
                        // found.
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< IsFileArchived: " + ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="tableName">table archive file to be read form</param>
        /// <returns>attachment ids with their .stbz file names</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        internal Dictionary<Guid, string> FileListRetrieve(string tableName)
        {
            // Lists GUID-keyed rows whose stored file name ends in .stbz, mapping each
            // Attachment_ID to that name. Rows with an unparsable ID or an empty name are skipped;
            // a repeated ID makes Dictionary.Add throw, the catch ends the scan, and the entries
            // read so far are returned.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileListRetrieve: {0}", tableName));
            Dictionary<Guid, string> list = new Dictionary<Guid, string>();

            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);

            // The suffix is placed into a LIKE pattern, giving LIKE'%.stbz', so only names ending
            // in .stbz match.
            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture, "SELECT Attachment_ID, ME_Check_STB_FileNEW FROM {0} WHERE ME_Check_STB_FileNEW LIKE'%{1}'", tableName, ".stbz"), odbcConn))
            {
                try
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ODBC Command: {0}", cmd.CommandText));
                    OdbcDataReader dataReader = cmd.ExecuteReader();
                    if (dataReader != null && dataReader.HasRows)
                    {
                        object[] fields = new object[5];
                        while (dataReader.Read())
                        {
                            dataReader.GetValues(fields);
                            Guid tempGuid = Guid.Empty;
                            // Guid.TryParse accepts upper- or lowercase text, so both stored forms
                            // give the same key.
                            if (Guid.TryParse((string)fields[0], out tempGuid))
                            {
                                if (!String.IsNullOrEmpty((string)fields[1]))
                                {
                                    list.Add(tempGuid, (string)fields[1]);
                                }
                            }
                        }
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Returned value equals null");
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileRetrieve: " + ex.Message);
                }
            }

            return list;
        }

        /// <summary>
        /// NOTE: This have to be inline SQL code since it deals with Binary Type.
        /// We don't have any method to convert this to a string to be send to
        /// an RPC call.
        /// </summary>
        /// <param name="tableName">table archive file to be read form</param>
        /// <param name="attachmentID">attachment id</param>
        /// <param name="iBytes">byte array of stream data</param>
        /// <param name="fileName">file name stored with the attachment</param>
        /// <returns>true on success, false otherwise</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        internal bool FileRetrieve(string tableName, string attachmentID, ref byte[] iBytes, ref string fileName)
        {
            // Reads the blob and file name for one uppercase Attachment_ID from the given table.
            // It does not switch databases itself, so callers run CheckCurrentODBC and ChangeDB to
            // sDBName first, as ConvertStbxToStbz and FileRestore do.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileRetrieve: {0}, {1}", tableName, attachmentID));
            // Reset first so every false return leaves empty data and an empty name.
            iBytes = new byte[0];
            fileName = string.Empty;
            OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture, "SELECT BinaryBlob, fileName FROM {0} WHERE Attachment_ID=?", tableName), odbcConn);
            OdbcDataReader dataReader = null;
            try
            {
                cmd.Parameters.AddWithValue("@attachmentID", attachmentID.ToUpper(ElravioMain.appCulture));
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ODBC Command: {0}", cmd.CommandText));
                dataReader = cmd.ExecuteReader();
                if (dataReader != null && dataReader.HasRows)
                {
                    object[] dataReaderResultArray = new object[5];
                    int dataReaderResult;
                    if (dataReader.Read())
                        dataReaderResult = dataReader.GetValues(dataReaderResultArray);
                    else
                        dataReaderResult = 0;

                    // Unlike GetFile_coAttachmentItems, a second row here is a failure: false is
                    // returned and the outputs stay empty.
                    if (dataReader.Read())
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileRetrieve() returned more than one file record.");
                        return false;
                    }

                    if (dataReaderResult >= 2)
                    {
                        iBytes = (byte[])dataReaderResultArray[0];
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, string.Format(ElravioMain.appCulture, "BinaryBlob: {0}", Convert.ToBase64String(iBytes)));
                        // Trim removes padding around the stored name before callers build paths
                        // from it.
                        fileName = ((string)dataReaderResultArray[1]).Trim();
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileName: {0}", fileName));
                        return true;
                    }
                }
                else
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Returned value equals null");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileRetrieve: " + ex.Message);
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Dispose();
                cmd.Dispose();
            }
            return false;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        internal bool FileDelete(string tableName, string attachmentID)
        {
            // Deletes every row with the given Attachment_ID in the system database and returns
            // true when at least one was removed. The ID is sent exactly as passed, without the
            // case change other methods apply.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileDelete: {0}, {1}", tableName, attachmentID));

            bool retVal = false;

            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);

            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture, "DELETE FROM {0} WHERE Attachment_ID=?", tableName), odbcConn))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@attachmentID", attachmentID);
                    int rows = 0;
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ODBC Command: {0}", cmd.CommandText));
                    if ((rows = cmd.ExecuteNonQuery()) > 0)
                    {
                        retVal = true;
                    }
                    else
                    {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< Execute non query returned: " + rows);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileDelete: " + ex.Message);
                }
            }
            return retVal;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool FileExists(string tableName, string attachmentID)
        {
            // Answers whether a row with this Attachment_ID exists in the system database; no row
            // gives a null scalar and false, and a query error is logged and also gives false. The
            // ID is compared as passed, so callers supply the case their table uses.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileExists: {0}, {1}", tableName, attachmentID));
            
            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);

            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture, "SELECT 1 FROM {0} WHERE Attachment_ID=?",tableName), odbcConn))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@attachmentID", attachmentID);
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ODBC Command: {0}", cmd.CommandText));
                    object retObj = cmd.ExecuteScalar();
                    if (retObj != null && (int)retObj == 1)
                        return true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileExists: " + ex.Message);
                }
            }
            return false;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool FileNameExists(string tableName, string fileName)
        {
            // Checks for a row whose ME_Check_STB_FileNEW equals fileName exactly, in the system
            // database. With no match ExecuteScalar returns null, the int cast throws and the
            // catch turns that into false.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "FileExists: {0}, {1}", tableName, fileName));

            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);

            using (OdbcCommand cmd = new OdbcCommand(string.Format(ElravioMain.appCulture, "SELECT 1 FROM {0} WHERE ME_Check_STB_FileNEW=?", tableName), odbcConn))
            {
                try
                {
                    cmd.Parameters.AddWithValue("@fileName", fileName);
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "ODBC Command: {0}", cmd.CommandText));
                    object retObj = cmd.ExecuteScalar();
                    if ((int)retObj == 1)
                        return true;
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< FileExists: " + ex.Message);
                }
            }
            return false;
        }

        internal Guid CreateGuid(string tableName)
        {
            // Draws random GUIDs until FileExists reports no row with the uppercase form, the form
            // FileSave writes. Because FileExists also returns false on query errors, an error
            // ends the loop with the current candidate.
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "CreateGuid: {0}", tableName));

            CheckCurrentODBC();
            ChangeDB(cGPConnObj.sDBName);

            Guid attachmentID;
            do
            {
                attachmentID = Guid.NewGuid();
            }
            while (FileExists(tableName, attachmentID.ToString().ToUpper(ElravioMain.appCulture)));
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "Guid returned: {0}", attachmentID));
            return attachmentID;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static byte[] ByteDataFromImage(Image image, string fileName)
        {
            // Encodes the image in the format implied by the file name's extension, compared
            // case-insensitively; an unsupported extension such as .tif returns an empty array
            // without saving, and a failed save returns whatever bytes were written before the
            // error.
            MemoryStream ms = new MemoryStream();
            ImageFormat format;
            switch (Path.GetExtension(fileName).ToLower(ElravioMain.appCulture))
            {
                case ".bmp":
                    format = ImageFormat.Bmp;
                    break;
                case ".jpg":
                    format = ImageFormat.Jpeg;
                    break;
                case ".jpeg":
                    format = ImageFormat.Jpeg;
                    break;
                case ".gif":
                    format = ImageFormat.Gif;
                    break;
                case ".png":
                    format = ImageFormat.Png;
                    break;
                default:
                    return new byte[0];
            }
            try
            {
                image.Save(ms, format);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, "<<<ERROR>> Problem saving image: " + ex.Message);
            }
            return ms.ToArray();
        }

        internal static byte[] ByteDataFromXMLString(string xmlString)
        {
            // Encoding.Unicode is UTF-16 little-endian and GetBytes adds no byte order mark;
            // XMLStringFromByteData reads these bytes back through XmlDocument.Load.
            return Encoding.Unicode.GetBytes(xmlString);
        }

        internal void SetCompanyFocus(string iDBName, string iDsnName, string iUserName, string iPassword)
        {
            // Logs in again only when no login has succeeded or any of the four values differs
            // from it; a failed login is not reported here, and the method always finishes by
            // switching to iDBName.
            if (currentGPConnObj == null ||
                (currentGPConnObj.dbName != iDBName ||
                 currentGPConnObj.dsnName != iDsnName ||
                 currentGPConnObj.userName != iUserName ||
                 currentGPConnObj.password != iPassword))
            {
                GetGPConnection(iDBName, iDsnName, iUserName, iPassword);
            }
            ChangeDB(iDBName);
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static Image ImageFromByteData(byte[] BitmapData)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ImageFromByteData");
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, string.Format(ElravioMain.appCulture, "BinaryBlob: {0}", Convert.ToBase64String(BitmapData)));

            // Decodes image bytes and returns a copy redrawn into a new 24-bit RGB bitmap, or null
            // when decoding fails. The copy matters because an image from Image.FromStream needs
            // its stream to stay open, and this stream is disposed at the end of the using block.
            Image retImage = null;
            Graphics g = null;
            try
            {
                using (MemoryStream inpt = new MemoryStream(BitmapData))
                {
                    retImage = Image.FromStream(inpt);
                    //Convert all images to 24bpp bitmap
                    Bitmap bitmap = new Bitmap(retImage.Width, retImage.Height, PixelFormat.Format24bppRgb);
                    // The 24-bit format has no alpha channel, so any transparency in the source is
                    // not kept in the copy.
                    g = Graphics.FromImage(bitmap);
                    g.DrawImage(retImage, new Rectangle(0, 0, retImage.Width, retImage.Height));
                    // The decoded image is released once copied; retImage then refers to the
                    // independent bitmap.
                    retImage.Dispose();
                    retImage = bitmap;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< ReadImageOpenUsingAttachmentID ({0}): {1}", ex.GetType(), ex.Message));
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
                if (retImage != null)
                    retImage.Dispose();
            }
            finally
            {
                if (g != null)
                    g.Dispose();
            }
            return retImage;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static string XMLStringFromByteData(byte[] XMLStringData)
        {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "XMLStringFromByteData");
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, string.Format(ElravioMain.appCulture, "BinaryBlob: {0}", Convert.ToBase64String(XMLStringData)));

            // Parses the bytes as an XML document and returns its OuterXml, so the result is the
            // document as reserialized rather than the original text; bytes that are not
            // well-formed XML give an empty string, which callers treat as failure.
            XmlDocument tempFileContent = new XmlDocument();
            try
            {
                using (Stream stream = new MemoryStream(XMLStringData))
                {
                    tempFileContent.Load(stream);
                    return tempFileContent.OuterXml;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< XMLStringFromByteData: " + ex.Message);
                return string.Empty;
            }
        }
        #endregion
    }
}
