/*
 * Gives COM callers a set of file and folder operations on the local file system. Each one reports
 * failure by returning false or an empty string and filling its errorMessage out parameter with
 * the exception details, instead of throwing. Most methods are stateless wrappers over System.IO.
 * The exceptions are GetListOfFiles and GetListOfFolders, which cache a directory listing in
 * instance fields so a caller can walk it one index per call. GetUserFolder maps an integer code
 * to a special folder path, using ReplaceLastOccurrence for one derived path, and GenerateZipFile
 * packs a whole folder into an optionally password-protected archive with DotNetZip.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Authentication;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Drawing.Text;
using Ionic.Zip;


namespace IxriZa
{
    /// <summary>
    /// AutoDual exposes every public member of the class through a dual COM interface, so both
    /// late-bound and early-bound callers can reach it. The fixed GUID gives the class the same COM
    /// identity each time it is registered.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [GuidAttribute("AF834CCA-5E59-3C81-83B6-90F94045AD4C")]
    public class FileHandler
    {
        /// <summary>
        /// Result of the last file scan. GetListOfFiles reuses it while the directory and pattern
        /// stay the same and index is not 0.
        /// </summary>
        private String[] FileList;
        /// <summary>
        /// Result of the last folder scan, reused by GetListOfFolders in the same way while the
        /// directory stays the same and index is not 0.
        /// </summary>
        private String[] FolderList;
        /// <summary>
        /// Directory that the cached FileList was read from. It starts empty, so the first call
        /// with a real directory always rescans.
        /// </summary>
        private String CurFileDirectory = String.Empty;
        /// <summary>
        /// Directory that the cached FolderList was read from. It is kept apart from the file
        /// cache, so file and folder walks can be interleaved without disturbing each other.
        /// </summary>
        private String CurFolderDirectory = String.Empty;
        /// <summary>
        /// Search pattern of the cached FileList; together with CurFileDirectory it decides whether
        /// the cache can be reused.
        /// </summary>
        private String CurType = String.Empty;
        /// <summary>
        /// Returns one entry of the file listing per call: a caller asks for index 0, 1, 2 and so
        /// on until an empty string comes back. The directory is scanned again only when index is 0
        /// or the directory or pattern differs from the cached one. So each walk that starts at 0
        /// sees current contents, while later indexes read the cached array. Entries are full
        /// paths, as Directory.GetFiles returns them.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfFiles(int index, string directory, string fileType, out string errorMessage)
        {
            errorMessage = string.Empty;
            string listOfFiles;
            try
            {
                String fileName = String.Empty;
                // Directory and pattern are both compared with
                // ElravioMain.appStringComparisonIgnoreCase; index 0 forces a rescan even when
                // both match.
                if (!CurFileDirectory.Equals(directory, ElravioMain.appStringComparisonIgnoreCase) || !CurType.Equals(fileType, ElravioMain.appStringComparisonIgnoreCase) || index == 0)
                {
                    FileList = Directory.GetFiles(directory, fileType);
                    CurFileDirectory = directory;
                    CurType = fileType;
                    // If file type has extension only, remove wildcard file types
                    // Mainly needed for *.htm since Directory.GetFiles uses 3 character expression
                    try
                    {
                        // Example: for "*.htm" extType is ".htm" (length 4), so a file "a.html"
                        // that GetFiles also matched is dropped. For "*.*" extType is ".*" (length
                        // 2), so the list stays unfiltered. If getting the extension throws, the
                        // empty inner catch keeps the unfiltered list.
                        String extType = Path.GetExtension(fileType);
                        if (extType.Length == 4)
                            FileList = FileList.Where(s => Path.GetExtension(s).Equals(extType, ElravioMain.appStringComparisonIgnoreCase)).ToArray();
                    }
                    catch
                    {
                    }
                }
                // An index at or past the end leaves fileName empty, which is the end-of-list
                // signal, and no error text is set. A negative index throws on the array access
                // and is reported through errorMessage.
                if (index < FileList.GetLength(0))
                {
                    fileName = FileList[index];
                }
                listOfFiles = fileName;
            }
            catch (Exception excep)
            {
                // Error text is the method name with the exception type in brackets, then the
                // message, a newline and the stack trace; most other methods here build their text
                // the same way.
                errorMessage = String.Format(ElravioMain.appCulture, "GetListofFiles({0}): {1}{2}{3}", excep.GetType(), excep.Message, 
                       Environment.NewLine,
                       excep.StackTrace);
                listOfFiles = "";
            }
            return listOfFiles;
        }

        /// <summary>
        /// Deletes one file. File.Delete does not throw when the file is already absent, so a
        /// missing file still returns true. A missing folder in the path, or a locked or read-only
        /// file, returns false with the error text.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Delete(string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                File.Delete(fileName);
                return true;
            }
            catch (Exception e)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "Delete({0}): {1}{2}{3}", e.GetType(), e.Message,
                    Environment.NewLine,
                    e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Sets a file's last-write time from text. The text is parsed by DateTime.TryParse under
        /// the current culture and applied as local time. Checks run in order: a parse failure,
        /// then a missing file, each returning false with its own message, and only then is the
        /// file touched. The exception message carries the file name and input text but no stack
        /// trace.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SetFileModifyDate(string fileName, string modifyDateTime, out string errorMessage)
        {
            // The DateTime.Now starting value never reaches the file, because TryParse overwrites
            // dt before it is used.
            DateTime dt = DateTime.Now;
            errorMessage = string.Empty;

            if (!DateTime.TryParse(modifyDateTime, out dt))
            {
                errorMessage = String.Format(ElravioMain.appCulture,
                    "SetFileModifyDate({0}, {1}): Invalid Date and Time.", fileName, modifyDateTime);
                return false;
            }
            if (!File.Exists(fileName))
            {
                errorMessage = String.Format(ElravioMain.appCulture,
                    "SetFileModifyDate({0}, {1}): File doesn't exist.", fileName, modifyDateTime);
                return false;
            }
            try
            {
                File.SetLastWriteTime(fileName, dt);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = String.Format(ElravioMain.appCulture,
                     "SetFileModifyDate({0}, {1})  Exception: {2}", fileName, modifyDateTime, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Moves a file, creating the destination folder first if needed. With overwrite true, an
        /// existing destination is deleted before the move. With overwrite false, an existing
        /// destination makes File.Move throw, so the method returns false with the error text and
        /// the source stays in place.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Move(string fileName, string newFileName, bool overwrite, out string errorMessage)
        {
            errorMessage = String.Empty;
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(newFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
                }
                // The non-short-circuit & evaluates File.Exists every time, but deletion still
                // happens only when the target exists and overwrite is true.
                if (File.Exists(newFileName) & overwrite)
                {
                    // The delete must come before File.Move, because File.Move on this framework
                    // has no overwrite option and throws when the target exists.
                    File.Delete(newFileName);
                }
                File.Move(fileName, newFileName);
                return true;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "Move({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Copies a file, creating the destination folder first if needed. File.Copy handles
        /// overwrite itself: when the target exists and overwrite is false it throws, which is
        /// reported as false with the error text. The source is never changed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Copy(string fileName, string newFileName, bool overwrite, out string errorMessage)
        {
            errorMessage = String.Empty;
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(newFileName)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(newFileName));
                }
                File.Copy(fileName, newFileName, overwrite);
                return true;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "Copy({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Renaming is done as a Move, so the new name may point to another folder, which is
        /// created if missing, and the overwrite rules of Move apply.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public bool Rename(string fileName, string newFileName, bool overwrite, out string errorMessage)
        {
            return Move(fileName, newFileName, overwrite, out errorMessage);
        }

        /// <summary>
        /// Checks for files only; a folder path gives false, and FolderExists answers for folders.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        public bool Exists(string fileName)
        {
            return (File.Exists(fileName));
        }
        // GetUserFolder(folderType)
        //  0 - USER_HOME_FOLDER -  Folder denoted by UserProfile
        //  1 - USER_PERSONAL_FOLDER -  Folder denoted by UserProfile e.g. x:\My Documents  or User Folders for Vista
        //       Folder name really is "Documents" for Vista
        //  2 - USER_MUSIC_FOLDER -  Folder My Music
        //  3 - USER_MY_PICTURES_FOLDER -  Folder My Pictures
        //  4 - USER_MY_VIDEOS_FOLDER -  Folder My Videos
        //  5 - USER_APPLICATION_DATA_FOLDER -  Folder denoted by User Application Data 
        //  6 - USER_COOKIES_FOLDER -  Folder denoted by User Cookies Folder
        //  7 - USER_LOCAL_APP_DATA_FOLDER - Folder denoted by User Local Applicaiton Data 
        //  8 - USER_NETWORK_SHORTCUTS_FOLDER -  Folder NetworkShortcuts
        //  9 - USER_PRINTER_SHORTCUTS_FOLDER -  Folder Printers
        // 10 - USER_RECENT_FOLDER - Folder Recent
        // 11 - USER_SEND_TO_FOLDER -  Folder SendTo
        // 12 - USER_START_MENU_FOLDER -  Folder Start Menu
        // 13 - USER_TEMPLATES_FOLDER -  Folder Templates
        // 14 - USER_LOCAL_APPLICATION_DATA_FOLDER - Folder LocalApplicationData (Good for reports and spreadsheets)
        // 15 - USER_RECENT-APP_DATA_FOLDER - Folder History
        // 16 - USER_INTERNET_CACHE_FOLDER - Folder Internet Cache
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Globalization", "CA1302:DoNotHardcodeLocaleSpecificStrings", MessageId = "\\Application Data")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetUserFolder(int folderType, out string errorMessage) // 0=UserHome, 1-16= as defined above.
        {
            // Every listed code returns from inside the switch. An unknown code, or code 24 when
            // the ProfileList key is missing, falls out with pathName still empty, so the caller
            // gets an empty string and no error message.
            errorMessage = string.Empty;
            string pathName = string.Empty;
            try
            {
                // The OS version is read once, for the NT 5.x checks in codes 7 and 24.
                OperatingSystem osInfo = Environment.OSVersion;
                switch (folderType)
                {
                    // Folder denoted by UserProfile
                    case 0:
                        return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    // Folder denoted by UserProfile e.g. x:\My Documents  or User Folders for Vista
                    case 1:
                        return Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // Folder My Music
                    case 2:
                        return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                    // Folder My Pictures
                    case 3:
                        return Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                    // Folder My Videos
                    case 4:
                        return Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                    // Folder denoted by User Application Data 
                    case 5:
                        return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    // Folder denoted by User Cookies Folder
                    case 6:
                        return Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
                    // Folder denoted by User Local Applicaiton Data 
                    case 7:
                        // On NT 5.x with a nonzero minor version, the Replace removes every
                        // \Application Data segment, e.g. x:\...\Local Settings\Application Data
                        // becomes x:\...\Local Settings. On any other version the path comes back
                        // unchanged, the same as code 14.
                        pathName = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        // Windows XP uses "\Local Settings\Application Data" here.  
                        if ((osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.Major == 5) && (osInfo.Version.Minor != 0))
                            return pathName.Replace("\\Application Data", string.Empty);
                        return pathName;
                    // Folder NetworkShortcuts
                    case 8:
                        return Environment.GetFolderPath(Environment.SpecialFolder.NetworkShortcuts);
                    // Folder Printers
                    case 9:
                        return Environment.GetFolderPath(Environment.SpecialFolder.PrinterShortcuts);
                    // Folder Recent
                    case 10:
                        return Environment.GetFolderPath(Environment.SpecialFolder.Recent);
                    // Folder SendTo
                    case 11:
                        return Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
                    // Folder Start Menu
                    case 12:
                        return Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
                    // Folder Templates
                    case 13:
                        return Environment.GetFolderPath(Environment.SpecialFolder.Templates);
                    // Folder LocalApplicationData (Good for reports and spreadsheets)
                    case 14:
                        return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    // Folder History
                    case 15:
                        return Environment.GetFolderPath(Environment.SpecialFolder.History);
                    // Folder Internet Cache
                    case 16:
                        return Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
                    // Folder for storing General User Application data
                    case 17:
                        // Code 17 removes every \Application Data segment from the all-users
                        // application data path; where the path holds none, the result equals code
                        // 18.
                        pathName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        return pathName.Replace("\\Application Data", string.Empty);
                    case 18:
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    // Folder on desktop visible to all users
                    case 19:
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
                    // Documents folder all users share
                    case 20:
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                    // Favorites folder for all users
                    case 21:
                        // Favorites for all users is derived rather than looked up: the last
                        // "Documents" in the shared documents path is swapped, so
                        // x:\Users\Public\Documents gives x:\Users\Public\Favorites. If the path
                        // has no "Documents", ReplaceLastOccurrence returns an empty string.
                        pathName = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
                        return ReplaceLastOccurrence(pathName, "Documents", "Favorites");
                    // Start Menu folder for all users
                    case 22:
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
                    // Templates folder for all users
                    case 23:
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonTemplates);
                    // Reads local default user directory - use primitive methods if Windows XP - use the registry if rest.
                    case 24:
                        // if XP see pathaname of CommonApplicationData and replace All User\Application Data with Default User
                        if ((osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.Major == 5) && (osInfo.Version.Minor != 0))
                        {
                            // Turns the all-users application data path into the default profile
                            // path by replacing the All Users\Application Data part with Default
                            // User. If that text is absent, the path comes back unchanged.
                            pathName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                            return pathName.Replace("All Users\\Application Data", "Default User");
                        }
                        // Vista and Newer just read from the registry.
                        using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList"))
                        {
                            // Returns the Default value under ProfileList in the local machine
                            // hive. If the key is missing, nothing is returned here and pathName
                            // stays empty. If the value is missing, the call ends in the catch
                            // with an error message.
                            if (regKey != null) return regKey.GetValue("Default").ToString();
                        }
                        break;
                }
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "GetUserFolder({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                   Environment.NewLine,
                   excep.StackTrace);
                return string.Empty;
            }
            return pathName;
        }
        /// <summary>
        /// Replaces only the final match of find within source, locating it with
        /// ElravioMain.appStringComparison. It returns an empty string, not source, when source or
        /// find is empty or when find does not occur. Example: with source "a\Documents\Documents",
        /// find "Documents" and replace "Favorites", place is 12, giving "a\Documents\Favorites".
        /// </summary>
        public static string ReplaceLastOccurrence(string source, string find, string replace)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(find)) return string.Empty;
            int place = source.LastIndexOf(find, ElravioMain.appStringComparison);
            if (place == -1) return string.Empty;
            // Removing and then inserting at the same index lets replace differ in length from
            // find without shifting the wrong text.
            return source.Remove(place, find.Length).Insert(place, replace);
        }
        /// <summary>
        /// Succeeds when the folder already exists or is created; Directory.CreateDirectory also
        /// builds any missing parent folders. The error text puts the folder name first, as
        /// argument {4}.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool FolderCreate(string folderName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (!Directory.Exists(folderName))
                {
                    Directory.CreateDirectory(folderName);
                }
                return true;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "CreateFolder({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, folderName);
                return false;
            }
        }

        /// <summary>
        /// True only for an existing folder; a path to a file gives false.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool FolderExists(string folderName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                return (Directory.Exists(folderName));
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "FolderExists({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, folderName);
                return false;
            }
        }
        /// <summary>
        /// Counts only files directly in the folder, so a folder holding nothing but subfolders
        /// counts as empty. A missing folder returns false with no error message, the same answer
        /// as a folder that contains files.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool FolderEmpty(string folderName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (Directory.Exists(folderName))
                {
                    // Empty if No Files
                    return Directory.GetFiles(folderName).Length == 0;
                }
                return false;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "FolderEmpty({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, folderName);
                return false;
            }
        }

        /// <summary>
        /// Deletes the folder and all its contents recursively, then confirms it is gone. A folder
        /// that never existed also returns true, so true means the folder is absent afterwards, not
        /// that anything was deleted.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool FolderDelete(string folderName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (Directory.Exists(folderName))
                {
                    Directory.Delete(folderName, true);
                    return !(Directory.Exists(folderName));
                }
                return true;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "FolderDelete({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, folderName);
                return false;
            }
        }

        /// <summary>
        /// Sets or clears only the read-only attribute, through FileInfo.IsReadOnly, leaving other
        /// attributes as they were. A missing file returns false with errorMessage left empty; only
        /// exceptions fill it.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SetReadOnly(string fileName, bool value, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (File.Exists(fileName))
                {
                    FileInfo fileInfo = new FileInfo(fileName);
                    fileInfo.IsReadOnly = value;
                    return true;
                }
                return false;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "SetReadOnly({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, fileName);
                return false;
            }
        }

        /// <summary>
        /// A missing file is turned into a FileNotFoundException so it lands in the catch and fills
        /// errorMessage. A false result therefore means either not read-only or an error, told
        /// apart by whether errorMessage is empty.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool GetReadOnly(string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (!File.Exists(fileName))
                {
                    throw new FileNotFoundException(String.Format(ElravioMain.appCulture, "Could not find file '{0}'.", fileName));
                }
                FileInfo fileInfo = new FileInfo(fileName);

                return fileInfo.IsReadOnly;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "GetReadOnly({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, fileName);
                return false;
            }
        }
        /// <summary>
        /// Changes the Hidden bit only when it differs from value, keeping every other attribute
        /// bit by masking. Example: Archive|Hidden with value false becomes Archive, and with value
        /// true nothing is written. A missing file returns false with no message.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SetHide(string fileName, bool value, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                if (File.Exists(fileName))
                {
                    FileAttributes attributes = File.GetAttributes(fileName);
                    if (((attributes & FileAttributes.Hidden) == FileAttributes.Hidden) && (!value))
                    {
                        File.SetAttributes(fileName, attributes & ~FileAttributes.Hidden);
                    }
                    else if (((attributes & FileAttributes.Hidden) != FileAttributes.Hidden) && value)
                    {
                        File.SetAttributes(fileName, attributes | FileAttributes.Hidden);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "SetHide({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, fileName);
                return false;
            }
        }

        /// <summary>
        /// Reads attributes with no existence check, so it also answers for folders. A missing path
        /// throws into the catch and returns false with the error text.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool GetHide(string fileName, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                FileAttributes attributes = File.GetAttributes(fileName);
                return (((attributes & FileAttributes.Hidden) == FileAttributes.Hidden));
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "GetHide({4}) ({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace, fileName);
                return false;
            }
        }

        /// <summary>
        /// Works like GetListOfFiles but for subfolders: index 0 or a new directory triggers a
        /// rescan, each call returns the full path at index, and an empty string marks the end of
        /// the list.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfFolders(int index, string directory, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                String folderName = String.Empty;
                if (!CurFolderDirectory.Equals(directory, ElravioMain.appStringComparisonIgnoreCase) || index == 0)
                {
                    FolderList = Directory.GetDirectories(directory);
                    CurFolderDirectory = directory;
                }
                if (index < FolderList.GetLength(0))
                {
                    folderName = FolderList[index];
                }
                return folderName;
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "GetListofFolders({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace);
                return string.Empty;
            }
        }
        /// <summary>
        /// Compares two files byte by byte. Different lengths return false at once without reading
        /// any content. Otherwise the loop stops at the first differing pair or when both reach end
        /// of file, where ReadByte gives -1. Example: "AB" against "AC" stops on 66 vs 67, and 66 -
        /// 67 is not 0, so false. A file that cannot be opened also returns false, told apart by a
        /// filled errorMessage.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "2#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool Compare(string fileName1, string fileName2, out string errorMessage)
        {
            errorMessage = string.Empty;
            FileStream fs1 = null;
            FileStream fs2 = null;
            try
            {
                fs1 = new FileStream(fileName1, FileMode.Open, FileAccess.Read);
                fs2 = new FileStream(fileName2, FileMode.Open, FileAccess.Read);

                // Check the file sizes. If they are not the same, the files 
                // are not the same.
                if (fs1.Length != fs2.Length)
                {
                    return false;
                }

                int file1byte = -1;
                int file2byte = -1;
                do
                {
                    // Read one byte from each file.
                    file1byte = fs1.ReadByte();
                    file2byte = fs2.ReadByte();
                }
                while ((file1byte == file2byte) && (file1byte != -1));
                // Because the lengths already match, both streams reach -1 together, so a zero
                // difference here means every byte matched.
                return ((file1byte - file2byte) == 0);
            }
            catch (Exception excep)
            {
                errorMessage = String.Format(ElravioMain.appCulture, "Compare({0}): {1}{2}{3}", excep.GetType(), excep.Message,
                    Environment.NewLine,
                    excep.StackTrace);
                return false;
            }
            finally
            {
                // Closes whichever streams were opened, including after the early return for
                // unequal lengths or when only the first open succeeded.
                if (fs1 != null)
                {
                    fs1.Close();
                }
                if (fs2 != null)
                {
                    fs2.Close();
                }
            }
        }
        /// <summary>
        /// Packs the whole folder tree into a new zip archive saved at fileName. A null or empty
        /// password leaves the entries unencrypted.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "3#")]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool GenerateZipFile(string folder, string fileName, string password, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                using (ZipFile zipFile = new ZipFile())
                {
                    // The password is set before AddDirectory because DotNetZip applies
                    // ZipFile.Password only to entries added after it is set.
                    if (!string.IsNullOrEmpty(password))
                        zipFile.Password = password;
                    // The empty in-archive path puts the folder's contents at the archive root
                    // instead of under the folder's own name.
                    zipFile.AddDirectory(folder, "");
                    // Save is where the archive is actually written; the using block then disposes
                    // the ZipFile on both success and failure.
                    zipFile.Save(fileName);
                    return true;
                }
            }
            catch (Exception ex)
            {
                errorMessage = String.Format(ElravioMain.appCulture,
                  "GenerateZipFile({4},{5}) {0}: {1}{2}{3}", ex.GetType(), ex.Message, Environment.NewLine, ex.StackTrace, folder, fileName);
                return false;
            }
        }
    }
}
