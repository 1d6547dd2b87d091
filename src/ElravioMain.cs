/*
 * Gives the print engine's public entry points: it tunes print offsets, void text and MICR font
 * settings, converts and checks stub layout files, lists printers, paper trays and files, manages
 * numbered print queues and loads images. Each print call builds a PrintJob into the shared
 * ActiveJob field and gets or creates its queue in ActiveQueue. It then runs PrepareCheck and adds
 * the job to that queue. Queue 0 is printed and cleared at once; other queues keep their jobs
 * until they are printed or cleared later. Failures return false and set LastErrorMessage, except
 * a DynamicsException, which is kept in savedException for GetException to report.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Printing;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using PdfSharp;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Drawing;
using System.Diagnostics.CodeAnalysis;

namespace IxriZa
{
    public partial class ElravioMain : IDisposable
    {
        /// <summary>
        /// Applies one named setting and returns true, or returns false for an unknown name or any
        /// exception. PRINTX and PRINTY add the value to a fixed base, and the color and MICR cases
        /// rebuild derived objects from the stored parts.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool AdjustBaseValue(string name, string value)
        {
            // Adjust different values that configure the behavior.
            // The adjustments are sometimes negative, sometimes positive.
            // A value of zero will +27 to the offset.
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(
                    appCulture, "AdjustBaseValue: {0}, {1}", name, value));

                // Names are upper-cased with appCulture, so "printx" and "PrintX" both match; a
                // null name throws here and the catch returns false.
                switch (name.ToUpper(appCulture))
                {

                    case "PRINTX":
                        float offsetX = FloatParse(value, 0f);
                        // Example: "-5" gives AdjustX = 27 + (-5) = 22. A value of 0 gives 27,
                        // with 0 passed as the parse fallback.
                        AdjustX = 27 + offsetX;
                        break;
                    case "PRINTY":
                        float offsetY = FloatParse(value, 0f);
                        // Same scheme as PRINTX but with base 19, so "3" gives AdjustY = 22.
                        AdjustY = 19 + offsetY;
                        break;

                    case "MICRX":
                        // The MICR offsets are stored as given, with no base added and no range
                        // check.
                        MicrX = FloatParse(value, 0f);
                        break;

                    case "MICRY":
                        MicrY = FloatParse(value, 0f);
                        break;

                    case "VOIDFONTSIZE":
                        // Basic range checking
                        VoidFontSize = IntParse(value, 0);
                        // Zero is left as zero and not clamped up; any other size is clamped to
                        // 30..400, so 12 becomes 30 and 500 becomes 400.
                        if (VoidFontSize != 0)
                        {
                            if (VoidFontSize < 30) VoidFontSize = 30;
                            if (VoidFontSize > 400) VoidFontSize = 400;
                        }
                        break;

                    case "VOIDFONTCOLORA":
                        colorA = IntParse(value, 255);
                        // An out-of-range value is replaced by the default rather than clamped, so
                        // 300 becomes 255 and -1 becomes 255.
                        if (colorA < 0 || colorA > 255) colorA = 255;
                        // The color is rebuilt from all four stored components, so each call keeps
                        // the other three channels' latest values and the order of calls does not
                        // change the final color.
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;

                    case "VOIDFONTCOLORR":
                        colorR = IntParse(value, 211);
                        // Red, green and blue all fall back to 211 when out of range, for example
                        // 256 becomes 211.
                        if (colorR < 0 || colorR > 255) colorR = 211;
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;

                    case "VOIDFONTCOLORG":
                        colorG = IntParse(value, 211);
                        if (colorG < 0 || colorG > 255) colorG = 211;
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;

                    case "VOIDFONTCOLORB":
                        colorB = IntParse(value, 211);
                        if (colorB < 0 || colorB > 255) colorB = 211;
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;

                    case "HASHCOLOR":
                        HashColor = IntParse(value, 175);
                        // Values from 0 through 255 are kept and anything else becomes 175, so -4
                        // becomes 175.
                        if (HashColor < 0 || HashColor > 255) HashColor = 175; // 75 percent gray
                        break;

                    case "MICRFONTSIZE":
                        MicrFontSize = FloatParse(value, 10f);
                        // An out-of-range size resets to 10 instead of clamping, so both 4.5 and
                        // 50 become 10.
                        if (MicrFontSize < 5 || MicrFontSize > 40) MicrFontSize = 10;
                        // The MICR font is rebuilt here from the stored family, size and weight,
                        // so later text uses the new size.
                        MICRFont.Dispose();
                        MICRFont = new System.Drawing.Font(MICRff, MicrFontSize, FontStyle.Regular);
                        // 400 is the normal LOGFONT weight, so only a non-normal weight goes
                        // through the LOGFONT round trip.
                        if (MicrFontWeight != 400)
                        {
                            LOGFONT logFont = new LOGFONT();
                            // ToLogFont fills the structure from the current font, lfWeight is
                            // then overwritten, and FromLogFont builds a new font with that
                            // weight, which System.Drawing.Font cannot set directly.
                            MICRFont.ToLogFont(logFont);
                            logFont.lfWeight = MicrFontWeight;
                            Font weighted = Font.FromLogFont(logFont);
                            MICRFont.Dispose();
                            MICRFont = weighted;
                        }
                        break;

                    case "MICRFONTWEIGHT":
                        MicrFontWeight = IntParse(value, 400);
                        // Weights outside 0..1000 reset to 400, so 1200 gives a normal-weight
                        // font.
                        if (MicrFontWeight < 0 || MicrFontWeight > 1000) MicrFontWeight = 400;
                        // Both MICR cases rebuild the font from the stored size and weight, so the
                        // font matches the latest values of both, whichever was set last.
                        MICRFont.Dispose();
                        MICRFont = new System.Drawing.Font(MICRff, MicrFontSize, FontStyle.Regular);
                        if (MicrFontWeight != 400)
                        {
                            LOGFONT logFont = new LOGFONT();
                            MICRFont.ToLogFont(logFont);
                            logFont.lfWeight = MicrFontWeight;
                            Font weighted = Font.FromLogFont(logFont);
                            MICRFont.Dispose();
                            MICRFont = weighted;
                        }
                        break;

                    default:
                        // An unknown name returns false without setting LastErrorMessage, unlike
                        // the exception path below.
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or font creation are recorded in LastErrorMessage and
                // traced with the stack, and the method reports failure.
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< AdjustBaseValue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Stores the path only when it names an existing file; otherwise PdfPrintPath keeps its
        /// earlier value and false is returned.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PDF")]
        public bool InitializePDFPrinter(string pdfPrinter)
        {

            // Verify it is a real filename
            if (System.IO.File.Exists(pdfPrinter))
            {
                PdfPrintPath = pdfPrinter;
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Reads an .stb stub file with ReadStubFile, turns its XML into .stbx form and saves it
        /// beside the source with the .stbx extension. Returns true only when a new file was
        /// written.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ConvertStbToStbx(string readFile)
        {
            XmlDocument xdStubFile = new XmlDocument();

            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(
                appCulture, "ConvertStb: {0}", readFile));
            // call the readstbfile class from the read file
            ReadStubFile readstbstub = new ReadStubFile();

            // When the reader fails to open or parse the file, false is returned without its error
            // text; ValidateStb is the call that reports those errors.
            if (readstbstub.OpenFile(readFile))
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "File Open Finished");
                // The reader's parsed document replaces the empty one created above, and
                // GenerateStbx then changes it by reference.
                xdStubFile = readstbstub.xStubFile;
            }
            else
            {
                return false;
            }

            // Generate the stbx
            string stbxFile = Path.ChangeExtension(readFile, ".stbx");
            // GenerateStbx runs first, and the save happens only if it succeeds and no .stbx
            // exists yet. An existing .stbx is never overwritten, so converting "a.stb" when
            // "a.stbx" is present returns false.
            if (SaveStbxFile.GenerateStbx(stbxFile, ref xdStubFile) && !File.Exists(stbxFile))
            {
                try
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "File Write Attempted");

                    // save the stbxFile document
                    xdStubFile.Save(stbxFile);
                }
                catch (Exception ex)
                {
                    // A save failure is traced and reported as false; LastErrorMessage is not set
                    // on this path.
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                        appCulture, "File Write Failed.{0}Exception Message: {1}", Environment.NewLine, ex.Message));
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Moves a file into a directory that may not exist yet. All failures are only traced, so
        /// the caller gets no result and must check the destination itself.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void MoveFile(string sourceFileName, string destFileName)
        {
            try
            {
                if (File.Exists(sourceFileName))
                {
                    FileInfo fileInfo = new FileInfo(sourceFileName);
                    // The read-only flag is cleared before the move, so the moved file arrives
                    // writable.
                    if (fileInfo.IsReadOnly)
                    {
                        // Read only the converted files removed to new directory
                        fileInfo.IsReadOnly = false;
                    }

                    // Create the destination directory if it doesn't exist
                    if (!Directory.Exists(Path.GetDirectoryName(destFileName)))
                    {
                        // CreateDirectory builds every missing level of the destination path.
                        Directory.CreateDirectory(Path.GetDirectoryName(destFileName));
                    }

                    // Rename destFileName if a file already exist with the same name
                    destFileName = RenameFileIfNecessary(destFileName);
    
                    // The move uses the name returned by RenameFileIfNecessary, which may differ
                    // from the one the caller passed.
                    File.Move(sourceFileName, destFileName);
                }
                else
                {
                    // A missing source is not an error here; it is traced at info level and
                    // nothing else happens.
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(
                        appCulture, "Move File Failed.{0}Message: Source file doesn't exist", 
                        Environment.NewLine));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, "Move File Failed.{0}Exception Message: {1}",
                    Environment.NewLine, ex.Message));
            }
        }


        /// <summary>
        /// Parses the stub file only to check it. On failure errorMessage receives the reader's
        /// collected errors as text; on success it stays empty.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public bool ValidateStb(string readFile, out string errorMessage)
        {
            errorMessage = string.Empty;
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "ValidateStb: " + readFile);

            ReadStubFile checkStbFile = new ReadStubFile();
            if (checkStbFile.OpenFile(readFile))
            {
                return true;
            }
            else
            {
                errorMessage = checkStbFile.errors.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns the installed printer at a zero-based index, or an empty string past the end. A
        /// caller lists all printers by asking for 0, 1, 2 and so on until it gets an empty string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfPrinters(int index)
        {
            try
            {
                if (PrinterList == null)
                {
                    // The printer list is read once and cached in PrinterList, so printers added
                    // later are not seen.
                    PrinterList = PrinterSettings.InstalledPrinters;//init all available printers
                }

                // If they send anything that's out of range, just return empty string.
                string printer = "";
                // Example: with 3 printers, index 3 skips the lookup and returns "".
                if (index < PrinterList.Count)
                {
                    printer = PrinterList[index];
                }
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(
                    appCulture, "GetListOfPrinters: {0}, {1}", index, printer));
                return printer;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< GetListOfPrinters ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Returns the paper source name at an index for a printer. The tray names are read once
        /// per printer and cached in printerBins; empty or null printer names return an empty
        /// string.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfBins(int index, string printer)
        {
            if (String.IsNullOrEmpty(printer))
            {
                return string.Empty;
            }

            List<string> bins = new List<string>();
            if (printerBins.ContainsKey(printer))
            {
                // A printer already in the cache is served from its stored list with no new query
                // to the driver.
                if (!printerBins.TryGetValue(printer, out bins))
                {
                    return string.Empty;
                }
            }
            else
            {
              // get the printer bins
              using (PrintDocument testPD = new System.Drawing.Printing.PrintDocument())
              {
                try
                {
                    // Setting PrinterName makes PaperSources report that printer's trays instead
                    // of the default printer's.
                    testPD.PrinterSettings.PrinterName = printer;
                    foreach (PaperSource ps in testPD.PrinterSettings.PaperSources)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(
                            appCulture, "RetrievingBins: {0}, {1}", ps.SourceName, ps.RawKind));
                        // Sources with no name are skipped, so cached indexes count only named
                        // trays.
                        if (!string.IsNullOrEmpty(ps.SourceName)) bins.Add(ps.SourceName);
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                        appCulture, ">>>ERROR<<< RetrievingBins ({0}): {1}", ex.GetType(), ex.Message));
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                    // A failed query returns before anything is added to printerBins, so the next
                    // call for that printer queries the driver again.
                    return string.Empty;
                }

                if (bins.Count == 0)
                {
                    // A printer with no named trays caches one empty entry, so index 0 returns ""
                    // and the printer is not queried again.
                    bins.Add(string.Empty);
                }

                printerBins.Add(printer, bins);
              }
            }

            // Negative and past-the-end indexes both return an empty string, so with 2 trays only
            // 0 and 1 give names.
            if (index >= 0 && index < bins.Count)
            {
                string bin = bins[index];
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(
                    appCulture, "GetListOfBins: {0}, {1}, {2}", index, printer, bin));
                return bin;
            }
            else return string.Empty;
        }

        /// <summary>
        /// Returns the file at an index from a directory search, or an empty string past the end or
        /// when the directory is missing. The result array is cached between calls for the same
        /// directory and pattern.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfFiles(int index, string directory, string fileType)
        {
            try
            {
                string file = "";

                // Cache to improve performance if the user asked the same directory and type of file list
                if (CurDirectory != directory || CurType != fileType || index == 0)
                {
                    // The list is rebuilt when the directory or pattern changes or when index 0 is
                    // asked for. So a caller walking 0, 1, 2 reads fresh results on each new pass,
                    // and later indexes reuse that cache.
                    if (Directory.Exists(directory))
                    {
                        // The directory and pattern are stored only after a successful search, so
                        // they always describe the cached FileList.
                        FileList = Directory.GetFiles(directory, fileType);
                        CurDirectory = directory;
                        CurType = fileType;

                        // GetFiles *.STB can also find *.STBX, so let's remove the *.STBX
                        try
                        {
                            string ext = Path.GetExtension(fileType);
                            // Only a three-character extension such as ".stb" is filtered. With
                            // "*.stb" the search returns "a.stb" and "a.stbx", and the exact match
                            // below keeps "a.stb" only; a pattern like "*.*" or "*" skips the
                            // filter.
                            if (ext.Length == 4)
                            {
                                // Extensions are compared without regard to case, so "A.STB" is
                                // kept for "*.stb".
                                FileList = (from s in FileList where Path.GetExtension(s).Equals(ext, appStringComparisonIgnoreCase) == true select s).ToArray();
                            }
                        }
                        catch
                        {
                            // No extension, or wildcard extension.  Just leave it in a cache.
                            // The caller may pass a directory only and no filetype.
                        }
                    }
                    else
                    {
                      // A missing directory returns "" and leaves the previous cache and its keys
                      // unchanged.
                      return "";
                    }
                }

                // If they send anything that's out of range, just return empty string.
                if (index < FileList.GetLength(0))
                {
                    // The index reads from the cached array, which may come from an earlier call
                    // when the directory and pattern have not changed.
                    file = FileList[index];
                }
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(
                  appCulture, "GetListOfFiles: {0}, {1}, {2}, {3}", index, directory, fileType, file));
                return file;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< GetListOfFiles ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Finds a queue by its id with a linear search, or returns null. As a side effect it
        /// writes the queue's list position into Index, which DeleteQueue uses to remove it.
        /// </summary>
        private PrintQueue GetQueue(int queue)
        {
            PrintQueue printQueue;
            for (int i = 0; i < QueueList.Count; i++)
            {
                printQueue = QueueList[i];
                if (printQueue.QueueId == queue)
                {
                    // Index is correct only until QueueList changes, so it must be read right
                    // after this lookup.
                    printQueue.Index = i;
                    return printQueue;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the queue with the given id and creates an empty one, appended to QueueList,
        /// when none exists. Repeated calls with the same id return the same object.
        /// </summary>
        internal PrintQueue AddQueue(int queue)
        {
            PrintQueue printQueue = GetQueue(queue);
            if (printQueue == null)  // does not exist, we need to create one
            {
                printQueue = new PrintQueue();
                printQueue.QueueId = queue;
                QueueList.Add(printQueue);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Create queue: " + queue.ToString());
            }

            return printQueue;
        }

        /// <summary>
        /// Makes a queue current, creating it first if needed, and stores it in currentQueue rather
        /// than the ActiveQueue field the print calls set.
        /// </summary>
        public void SetCurrentQueue(int queue)
        {
            currentQueue = AddQueue(queue);
        }

        /// <summary>
        /// Empties a queue but keeps it in QueueList: checks, jobs, images, stub and extra files,
        /// picture fields and the check-data text are all cleared. Returns false with a message
        /// when the queue does not exist.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ClearQueue(int queue)  // Queue
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "ClearQueue: " + queue.ToString());
                // Any open preview is closed first, since it may show content from the queue being
                // cleared.
                if (PreviewWindow != null) PreviewWindow.Close();
                PrintQueue printQueue = GetQueue(queue);
                if (printQueue != null)  // Exists
                {
                    printQueue.Checks.Clear();
                    printQueue.PrintJobs.Clear();
                    printQueue.ClearImages();
                    printQueue.stubFiles.Clear();
                    printQueue.extFiles.Clear();
                    printQueue.dynPictureFieldsOnStub.Clear();
                    // Removing the whole length empties the check-data builder in place.
                    printQueue.checkData.Remove(0, printQueue.checkData.Length);

                    // The zoom is shared by all queues and is reset to 100% whenever any queue is
                    // cleared.
                    fZoom = 1.0f;

                    return true;
                }
                else
                {
                    LastErrorMessage = String.Format(appCulture, "Queue {0} does not exist.", queue);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< ClearQueue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Removes only the queued print jobs and keeps the queue's checks, images and stub files.
        /// It also resets the current category and field whether or not the queue exists.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ClearJobsInQueue(int queue)  // Queue
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "ClearJobsInQueue: " + queue.ToString());
                if (PreviewWindow != null) PreviewWindow.Close();
                CurrentCategory = null;
                CurrentField = null;
                PrintQueue printQueue = GetQueue(queue);
                if (printQueue != null)  // Exists
                {
                    // Only the job list is emptied, so jobs can be queued again against the same
                    // prepared data.
                    printQueue.PrintJobs.Clear();

                    return true;
                }
                else
                {
                    LastErrorMessage = String.Format(appCulture, "Queue {0} does not exist.", queue);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< ClearJobsInQueue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Clears a queue's jobs, checks, images, stub files and data and then removes it from QueueList,
        /// except queue 0, which is emptied but always kept. Returns false with a message when the
        /// queue does not exist.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool DeleteQueue(int queue)  // Queue
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DeleteQueue: " + queue.ToString());
                if (PreviewWindow != null) PreviewWindow.Close();
                PrintQueue printQueue = GetQueue(queue);
                if (printQueue != null)  // Exists
                {
                    printQueue.Checks.Clear();
                    printQueue.PrintJobs.Clear();
                    printQueue.ClearImages();
                    printQueue.stubFiles.Clear();
                    printQueue.extFiles.Clear();
                    printQueue.dynPictureFieldsOnStub.Clear();
                    printQueue.checkData.Remove(0, printQueue.checkData.Length);

                    fZoom = 1.0f;

                    if (queue != 0)
                    {
                        // printQueue.Index was set by the GetQueue call above, and nothing
                        // changes QueueList in between, so it still points at this queue.
                        QueueList.RemoveAt(printQueue.Index);
                    }

                    return true;
                }
                else
                {
                    LastErrorMessage = String.Format(appCulture, "Queue {0} does not exist.", queue);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
                    return false;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< DeleteQueue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Converts the first two characters of a hex string to 0..255, case-insensitively, or
        /// returns -1 if either is not a hex digit. Only two characters are read, and a shorter
        /// string throws. Example: "7f" becomes "7F", giving 112 + 15 = 127.
        /// </summary>
        private static int Hex2I(string s)
        {
            s = s.ToUpper(appCulture);
            int i = 0;
            // The first digit sets the high nibble, its value times 16, so 'C' gives 192.
            if (s[0] == '0') i = 0;
            else if (s[0] == '1') i = 16;
            else if (s[0] == '2') i = 32;
            else if (s[0] == '3') i = 48;
            else if (s[0] == '4') i = 64;
            else if (s[0] == '5') i = 80;
            else if (s[0] == '6') i = 96;
            else if (s[0] == '7') i = 112;
            else if (s[0] == '8') i = 128;
            else if (s[0] == '9') i = 144;
            else if (s[0] == 'A') i = 160;
            else if (s[0] == 'B') i = 176;
            else if (s[0] == 'C') i = 192;
            else if (s[0] == 'D') i = 208;
            else if (s[0] == 'E') i = 224;
            else if (s[0] == 'F') i = 240;
            else return -1;

            // The second digit adds the low nibble, so "C3" gives 192 + 3 = 195, and "G3" returns
            // -1 above.
            if (s[1] == '0') i = i;
            else if (s[1] == '1') i = i + 1;
            else if (s[1] == '2') i = i + 2;
            else if (s[1] == '3') i = i + 3;
            else if (s[1] == '4') i = i + 4;
            else if (s[1] == '5') i = i + 5;
            else if (s[1] == '6') i = i + 6;
            else if (s[1] == '7') i = i + 7;
            else if (s[1] == '8') i = i + 8;
            else if (s[1] == '9') i = i + 9;
            else if (s[1] == 'A') i = i + 10;
            else if (s[1] == 'B') i = i + 11;
            else if (s[1] == 'C') i = i + 12;
            else if (s[1] == 'D') i = i + 13;
            else if (s[1] == 'E') i = i + 14;
            else if (s[1] == 'F') i = i + 15;
            else return -1;

            // Both digits valid gives a result from 0 ("00") through 255 ("FF").
            return i;
        }

        /// <summary>
        /// Reports the DynamicsException saved by the most recent PrintCheck, PrintCheckToPDF or
        /// PrintCopy. Each of those calls starts with a fresh SavedException, so an old failure is
        /// not reported again after a later call.
        /// </summary>
        public void GetException(out string category, out int code, out string message)
        {
            // Fill in .NET version, which can get triggered by DynamicsException
            category = savedException.Category;
            code = savedException.Code;
            message = savedException.Message;
        }

        /// <summary>
        /// Queues one original check for a printer and tray, with a separate printer, tray and stub
        /// file for overflow. Queue 0 prints at once and returns the print result; other queues
        /// only add the job.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintCheck(int queue, int checkId, string product, 
            string checkPrinter, string checkBin, string checkStubFileName,
            string overflowPrinter, string overflowBin, string overflowStubFileName,
            string voidValue
            )
        {
            // Reset before anything else, so GetException after this call never reports an earlier
            // call's failure.
            savedException = new SavedException();

            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, 
                    "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintCheck");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, 
                    "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue: " + queue.ToString());
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "CheckID: " + checkId.ToString());

                if (PreviewWindow != null) PreviewWindow.Close();
                bPreview = false;

                // A new job object is built for every call, because queued jobs keep a reference
                // to it.
                ActiveJob = new PrintJob();

                ActiveJob.IsCopy = false;
                ActiveJob.CheckId = checkId;
                ActiveJob.Product = product;
                ActiveJob.CheckPrinter = checkPrinter;
                ActiveJob.CheckBin = checkBin;
                ActiveJob.CheckFileName = checkStubFileName;
                ActiveJob.OverflowPrinter = overflowPrinter;
                ActiveJob.OverflowBin = overflowBin;
                ActiveJob.OverflowFileName = overflowStubFileName;
                // An original check is marked as not a copy and uses a copy count of 0.
                ActiveJob.NumberOfCopies = 0;
                ActiveJob.VoidString = voidValue;

                // PrepareCheck takes no arguments and works on the ActiveJob and ActiveQueue
                // fields, so both must be set before it runs.
                ActiveQueue = AddQueue(queue);

                // Throws DynamicsException
                // A job that fails preparation is never added to the queue.
                if (!PrepareCheck()) return false;

                ActiveQueue.PrintJobs.Add(ActiveJob);

                // Queue 0 means print immediately: the queue is printed, then emptied whether or
                // not printing succeeded, and the print result is returned.
                if (queue == 0)
                {
                    bool print = PrintQueue(0);
                    ClearQueue(0);
                    return print;
                }

                // For any other queue the job waits in PrintJobs, so true means queued, not
                // printed.
                return true;
            }
            catch (DynamicsException ex)
            {
                // Save this, so we can throw when COM calls back for the exception.
                savedException = new SavedException();
                // A DynamicsException is stored for GetException instead of being traced, and
                // LastErrorMessage is left unchanged.
                savedException.Category = ex.Category;
                savedException.Code = ex.Code;
                savedException.Message = ex.Message;

                return false;
            }
            catch (Exception ex)
            {
                // Other exceptions are traced with their type and stack and put in
                // LastErrorMessage.
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< PrintCheck ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Queues one check for output to PDF rather than a printer, with its own path and file
        /// name. It follows the same prepare, queue and queue-0 print-now flow as PrintCheck.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintCheckToPDF(int queue, int checkId, string product, string PDFPath, 
            string PDFFileName, string checkStubFileName, string overflowStubFileName,
            string voidValue
            )
        {
            savedException = new SavedException();

            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo,
                    "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintCheckToPDF");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo,
                    "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFPath:     " + PDFPath);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFFileName: " + PDFFileName);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue:       " + queue.ToString());
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "CheckID:     " + checkId.ToString());

                if (PreviewWindow != null) PreviewWindow.Close();
                bPreview = false;

                // A blank path or file name fails before any job or queue is created, setting only
                // LastErrorMessage.
                if (String.IsNullOrEmpty(PDFPath))
                {
                    LastErrorMessage = "PDFPath can not be blank";
                    return false;
                }

                if (String.IsNullOrEmpty(PDFFileName))
                {
                    LastErrorMessage = "PDFFileName can not be blank";
                    return false;
                }

                ActiveJob = new PrintJob();

                // The PDF flag marks the job for PDF output, and the printer and tray fields are
                // left empty because no printer is used.
                ActiveJob.PrintToPDF = true;
                ActiveJob.IsCopy = false;
                ActiveJob.CheckId = checkId;
                ActiveJob.Product = product;
                ActiveJob.CheckPrinter = string.Empty;
                ActiveJob.CheckBin = string.Empty;
                ActiveJob.CheckFileName = checkStubFileName;
                ActiveJob.OverflowPrinter = string.Empty;
                ActiveJob.OverflowBin = string.Empty;
                ActiveJob.OverflowFileName = overflowStubFileName;
                ActiveJob.NumberOfCopies = 0;
                ActiveJob.VoidString = voidValue;
                ActiveJob.PDFPath = PDFPath;
                ActiveJob.PDFFileName = PDFFileName;

                ActiveQueue = AddQueue(queue);

                // Throws DynamicsException
                if (!PrepareCheck()) return false;

                ActiveQueue.PrintJobs.Add(ActiveJob);

                // As in PrintCheck, queue 0 prints at once and is then cleared, and its print
                // result is returned.
                if (queue == 0)
                {
                    bool print = PrintQueue(0);
                    ClearQueue(0);
                    return print;
                }

                return true;
            }
            catch (DynamicsException ex)
            {
                // Save this, so we can throw when COM calls back for the exception.
                savedException = new SavedException();
                savedException.Category = ex.Category;
                savedException.Code = ex.Code;
                savedException.Message = ex.Message;

                return false;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< PrintCheckToPDF ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Queues one or more copies of a check. The check is prepared once, and the same job is
        /// then added to the queue once for each copy.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintCopy(int queue, int checkId, string product, 
            string checkPrinter, string checkBin, string checkStubFileName,
            string overflowPrinter, string overflowBin, string overflowStubFileName,
            int numberOfCopies,
            string voidValue
            )
        {

            savedException = new SavedException();

            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo,
                    "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintCopy");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo,
                    "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue: " + queue.ToString());
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "CheckID: " + checkId.ToString());
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Copies: " + numberOfCopies.ToString());

                if (PreviewWindow != null) PreviewWindow.Close();

                // Zero or a negative count does nothing and still returns true, although any open
                // preview has already been closed above.
                if (numberOfCopies > 0)
                {
                    bPreview = false;

                    ActiveJob = new PrintJob();

                    ActiveJob.IsCopy = true;
                    ActiveJob.CheckId = checkId;
                    ActiveJob.Product = product;
                    ActiveJob.CheckPrinter = checkPrinter;
                    ActiveJob.CheckBin = checkBin;
                    ActiveJob.CheckFileName = checkStubFileName;
                    ActiveJob.OverflowPrinter = overflowPrinter;
                    ActiveJob.OverflowBin = overflowBin;
                    ActiveJob.OverflowFileName = overflowStubFileName;
                    ActiveJob.NumberOfCopies = numberOfCopies;
                    ActiveJob.VoidString = voidValue;

                    ActiveQueue = AddQueue(queue);

                    // Throws DynamicsException
                    if (!PrepareCheck()) return false;

                    // The one PrintJob instance is added once per copy, so 3 copies give three
                    // list entries that refer to the same object and share its state.
                    for (int i = 0; i < ActiveJob.NumberOfCopies; i++)
                    {
                        ActiveQueue.PrintJobs.Add(ActiveJob);
                    }

                    // Queue 0 prints all the copies at once and clears the queue; for other queues
                    // the copies wait like any queued job.
                    if (queue == 0)
                    {
                        bool print = PrintQueue(0);
                        ClearQueue(0);
                        return print;
                    }
                }
                // Reached both after queuing copies to a numbered queue and when no copies were
                // asked for.
                return true;
            }
            catch (DynamicsException ex)
            {
                // Save this, so we can throw when COM calls back for the exception.
                savedException = new SavedException();
                savedException.Category = ex.Category;
                savedException.Code = ex.Code;
                savedException.Message = ex.Message;

                return false;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< PrintCopy ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns an image for an attachment id, using the active queue's image cache first and
        /// loading and caching it on a miss. ActiveQueue must already be set.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal Image ReadImageUsingAttachmentID(string attachmentID)
        {
            // First look in cache, then go off and download graphic.
            Image foundImage = null;
            // The cache belongs to ActiveQueue, so the same attachment is loaded again for a
            // different queue.
            if (ActiveQueue.tempImageFile.TryGetValue(attachmentID, out foundImage) == false)
            {
                // Cannot find in cache...
                // Verify the file type is an image type
                string tempFileName = string.Empty;
                foundImage = ReadImageAttachment(attachmentID, out tempFileName);
                // A failed load is not cached, so a later call with the same id tries again; it
                // returns null meanwhile.
                if (foundImage != null)
                {
                    ActiveQueue.tempImageFile.Add(attachmentID, foundImage);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "ReadImage, cached image: " + attachmentID);
                }
            }

            return foundImage;
        }

        /// <summary>
        /// Fetches an attachment's bytes and the file name FileRetrieve reports, and builds an
        /// image only when bytes came back and that name has a supported image extension. Otherwise
        /// it traces the id and name and returns null.
        /// </summary>
        internal Image ReadImageAttachment(string attachmentID, out string tempFileName)
        {
            tempFileName = string.Empty;

            // Get image bytes
            byte[] imageBytes = new byte[0];

            // The extension is checked only when bytes were returned, because && stops at an empty
            // result.
            bool isImage = (imageBytes = FileRetrieve(attachmentID, out tempFileName)).Length != 0 &&
                isImageExtension(Path.GetExtension(tempFileName));
            if (isImage)
            {
                // Decodes the bytes into an image; the name the retrieval reported is returned to
                // the caller through tempFileName.
                return Zalvario.GPConnNet.ImageFromByteData(imageBytes);  // Returns a Bitmap
            }
            else
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(
                    appCulture, ">>>ERROR<<< Image file guid {0} returned unknown image file {1}", attachmentID, tempFileName));
                return null;
            }
        }

        /// <summary>
        /// Accepts only .bmp, .jpg, .png and .gif, compared in lower case. So ".JPG" passes while
        /// ".jpeg" and an empty extension return false.
        /// </summary>
        internal static bool isImageExtension(string extension)
        {
            // Only load bitmap, jpg, png, gif since the Image.Load decompresses the image to memory.
            var ext = extension.ToLower(appCulture);
            if (ext == ".bmp" || ext == ".jpg" || ext == ".png" || ext == ".gif")
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Returns an image for a file name, using the active queue's image cache first and loading
        /// it with GetImage on a miss. Only a successful load is cached.
        /// </summary>
        internal Image ReadImage(string imageFilename)
        {
            // Look in temp cache first (most frequent case should be here)
            Image foundImage = null;
            string tempFileName = string.Empty;
            // The cache key is the name exactly as given, so two spellings of the same path are
            // cached as two entries.
            if (ActiveQueue.tempImageFile.TryGetValue(imageFilename, out foundImage) == false)
            {
                // GetImage returns its image and file name through ref parameters; foundImage
                // stays null when nothing was loaded.
                GetImage(imageFilename, ref foundImage, ref tempFileName);
                // A null result is not cached, so a missing image is looked up again on every
                // call.
                if (foundImage != null)
                {
                    ActiveQueue.tempImageFile.Add(imageFilename, foundImage);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "ReadImage, cached image: " + imageFilename);
                }
            }

            return foundImage;
        }

    }
}
