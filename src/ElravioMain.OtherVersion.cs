/*
 * Lets a host drive check printing through public methods that return success flags or strings. It
 * adjusts print offsets, the MICR font and void-text settings by name, converts .stb stub files to
 * .stbx, moves files, and lists printers, paper bins and files one index at a time. Numbered print
 * queues are kept in QueueList. PrintCheck, PrintCheckToPDF and PrintCopy build ActiveJob, bind
 * ActiveQueue and call PrepareCheck before adding the job, and queue 0 is printed and cleared at
 * once. Images are loaded from files or attachments and cached per queue in
 * ActiveQueue.tempImageFile. Most public methods trap exceptions, store the message in
 * LastErrorMessage, trace it and return false or "".
 */
#define CODE_ANALYSIS
#define TRACE
namespace IxriZa
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Diagnostics;		
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Drawing.Printing;
	using System.IO;
	using System.Windows.Forms;
	using System.Xml;
	using System.Linq;
	using Ionic.Zip;
	using PdfSharp;
	using PdfSharp.Pdf;
	using PdfSharp.Pdf.IO;
	// ----------------------------------------------------------------------------
	
	public partial class ElravioMain : System.Windows.Forms.UserControl
	{
		#region Public Functions
		//------------------------------
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool AdjustBaseValue(string name, string value)
		{
			// Setting names are matched exactly and case-sensitively. An unknown name returns
			// false without touching any state, and any exception is logged and also returns
			// false.
			try
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo,string.Format(appCulture,"AdjustBaseValue: {0}, {1}", name, value));
				switch(name)
				{
					case "PrintX":
                        // The parsed value is an offset added to a fixed base, so "PrintX" with
                        // "3" gives AdjustX = 27 + 3 = 30.
                        float aX = FloatParse(value, 0);
						AdjustX = 27 + aX;
						break;
					case "PrintY":
                        float aY = FloatParse(value, 0);
						AdjustY = 19 + aY;
						break;		
					case "MICRX":
                        // MICR offsets are stored as parsed, with no base added and no range
                        // check.
                        MicrX = FloatParse(value, 0);
						break;	
					case "MICRY":
                        MicrY = FloatParse(value, 0);
						break;		
					case "VoidFontSize":
						// Zero is kept as is. Any other value is clamped to 30..400, so 10 becomes
						// 30, -5 becomes 30 and 500 becomes 400.
						VoidFontSize = IntParse(value, 0);
						if (VoidFontSize != 0)
						{
							if (VoidFontSize < 30)
								VoidFontSize = 30;
							if (VoidFontSize > 400)
								VoidFontSize = 400;
						}
						break;			
                    case "VoidFontColorA":
                        // Each channel is stored in its own field, and VoidFontColor is rebuilt
                        // from all four. Setting one channel keeps the others, so the four names
                        // can be sent in any order.
                        colorA = IntParse(value, 255);
                        // An out-of-range alpha falls back to 255. An out-of-range red, green or
                        // blue falls back to 211.
                        if (colorA < 0 || colorA > 255)
                            colorA = 255;
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;
                    case "VoidFontColorR":
                        colorR = IntParse(value, 211);
                        if (colorR < 0 || colorR > 255)
                            colorR = 211;
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;
                    case "VoidFontColorG":
                        colorG = IntParse(value, 211);
                        if (colorG < 0 || colorG > 255)
                            colorG = 211;
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;
                    case "VoidFontColorB":
                        colorB = IntParse(value, 211);
                        if (colorB < 0 || colorB > 255)
                            colorB = 211;
                        VoidFontColor = Color.FromArgb(colorA, colorR, colorG, colorB);
                        break;
					case "HashColor":
						// Values outside 0..255 reset to 175.
						HashColor = IntParse(value,175);
						if (HashColor < 0 || HashColor > 255)
							HashColor = 175;
						break;
					case "MICRFontSize":
                        // Sizes outside 5..40 reset to 10. For example, 4 or 41 both give 10.
                        MicrFontSize = FloatParse(value, 10);
						if (MicrFontSize < 5 || MicrFontSize > 40)
							MicrFontSize = 10;
						// The old font is disposed before it is replaced. Otherwise its GDI handle
						// would stay alive until finalization.
						MICRFont.Dispose();
						MICRFont = new Font(MICRff, MicrFontSize,System.Drawing.FontStyle.Regular);
						// Font has no weight parameter, so a weight other than 400 is applied by
						// copying the font into a LOGFONT, setting lfWeight and creating a new
						// Font from it. The plain font is then disposed.
						if (MicrFontWeight != 400)
						{
							LOGFONT lf = new LOGFONT();
							MICRFont.ToLogFont(lf);
							lf.lfWeight = MicrFontWeight;
							Font weighted = Font.FromLogFont(lf);
							MICRFont.Dispose();
							MICRFont = weighted;
						}
						break;
					case "MICRFontWeight":
						// Weights outside 0..1000 reset to 400. The font is rebuilt from the
						// current size and weight just as in the size case, so the two settings
						// can be sent in either order and both take effect.
						MicrFontWeight = IntParse(value,400);
						if (MicrFontWeight < 0 || MicrFontWeight > 1000)
							MicrFontWeight = 400;
						MICRFont.Dispose();
						MICRFont = new Font(MICRff, MicrFontSize,System.Drawing.FontStyle.Regular);
						if (MicrFontWeight != 400)
						{
							LOGFONT lf = new LOGFONT();
							MICRFont.ToLogFont(lf);
							lf.lfWeight = MicrFontWeight;
							Font weighted = Font.FromLogFont(lf);
							MICRFont.Dispose();
							MICRFont = weighted;
						}
						break;			
					default:
						return false;
				}
                return true;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< AdjustBaseValue ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
			}
		}
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PDF")]
        public bool InitializePDFPrinter(string pdfPrinter)
        {
            // The path is stored only when the file exists, and PdfPrintPath keeps its earlier
            // value on false.
            if(File.Exists(pdfPrinter))
            {
                PdfPrintPath = pdfPrinter;                
                return true;
            }
            else
                return false;          
        }
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ConvertStbToStbx(string readFile)
        {
           
            // This empty document is replaced by the parsed stub when the file opens. On failure
            // the method returns before it is used.
            XmlDocument xDoc = new XmlDocument();
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(appCulture,"ConvertStb: {0}", readFile));
            ReadStubFile rStub = new ReadStubFile();
            // Test for open stb file
            if (rStub.OpenFile(readFile))
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Finished");
                xDoc = rStub.xStubFile;
            }
            else
            {
                return false;
            }
            // The output sits next to the input with only the extension changed, so
            // "C:\a\check.stb" becomes "C:\a\check.stbx".
            string writeFile = Path.ChangeExtension(readFile,".stbx");
            // GenerateStbx runs first and can change xDoc through ref. The save happens only if it
            // succeeds and no .stbx exists yet, so an existing file is never overwritten and the
            // method returns false in that case.
            if (SaveStbxFile.GenerateStbx(writeFile, ref xDoc) && !File.Exists(writeFile))
            {
                try
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Write Attempted");
                    xDoc.Save(writeFile);
                }
                catch (Exception ex)
                {
                    // Save errors are traced but not stored in LastErrorMessage.
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,"File Write Failed.{0}Exception Message: {1}", Environment.NewLine, ex.Message));
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void MoveFile(string sourceFileName, string destFileName)
        {
            // Nothing is returned and every error is only traced, so a caller cannot tell whether
            // the move happened.
            try
            {
                if (File.Exists(sourceFileName))
                {
                    FileInfo finfo = new FileInfo(sourceFileName);
                    if (finfo.IsReadOnly)
                    {
                        // The read-only flag is cleared on the source before the move.
                        finfo.IsReadOnly = false;
                    }
                    if (!Directory.Exists(Path.GetDirectoryName(destFileName)))
                    {
                        // Missing destination folders are created, including intermediate ones,
                        // since Directory.CreateDirectory builds the whole path.
                        Directory.CreateDirectory(Path.GetDirectoryName(destFileName));
                    }
                    // The file is moved to whatever name RenameFileIfNecessary returns, which may
                    // differ from destFileName.
                    destFileName = RenameFileIfNecessary(destFileName);
                    File.Move(sourceFileName, destFileName);
                }
                else
                {
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(appCulture,"Move File Failed.{0}Message: Source file doesn't exist", Environment.NewLine));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,"Move File Failed.{0}Exception Message: {1}", Environment.NewLine, ex.Message));
            }
        }
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        public bool ValidateStb(string readFile, out string errorMessage)
        {
            // errorMessage is empty on success and holds rStub.errors as text on failure.
            errorMessage = string.Empty;
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ValidateStb: " + readFile);
            ReadStubFile rStub = new ReadStubFile();
            // Test for open stb file
            if (rStub.OpenFile(readFile))
            {
                return true;
            }
            else
            {
                errorMessage = rStub.errors.ToString();
                return false;
            }

        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfPrinters(int index)
		{
			// Callers enumerate by calling with 0, 1, 2 and so on until "" comes back.
			try
			{
				// The installed-printer list is read once and cached in PrinterList. Printers
				// added later are not seen until PrinterList is set back to null.
				if (PrinterList == null)
				{
					PrinterList = PrinterSettings.InstalledPrinters;
				}
				string p = "";
				// An index past the end gives "". A negative index makes the collection indexer
				// throw, which is caught and also gives "".
				if (index < PrinterList.Count)
				{
					p = PrinterList[index];
				}
                // Verbose tracing is suppressed while AutomatedTesting is set.
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(appCulture, "GetListOfPrinters: {0}, {1}", index, p));
				return p;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< GetListOfPrinters ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				return "";
			}
		}
		
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfBins(int index, string printer) 
		{				
			// Bins are cached per printer name in printerBins, so each printer's driver is queried
			// only once.
			if(string.IsNullOrEmpty(printer))
			{
				return string.Empty;	
			}
			var binList = new List<string>();
			if (printerBins.ContainsKey(printer))
			{
				// ContainsKey has already passed, so this branch only guards the lookup itself.
				if(!printerBins.TryGetValue(printer, out binList))
				{
					return string.Empty;
				}							
			}
			else
			{	
				// First query for this printer: the PrintDocument is used only to read the paper
				// sources of the named printer, and it is disposed afterwards.
				using(var document = new PrintDocument())	
				{						
					try
					{
						document.PrinterSettings.PrinterName = printer;
						foreach(PaperSource paperSource in document.PrinterSettings.PaperSources)
						{
							Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, string.Format(appCulture, "RetrievingBins: {0}, {1}", paperSource.SourceName, paperSource.RawKind));								
							// Sources with an empty name are skipped.
							if(!string.IsNullOrEmpty(paperSource.SourceName))
								binList.Add(paperSource.SourceName);
						}
					}
					catch (Exception ex)
					{		
						string _errorMessage = ex.Message;
						Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< RetrievingBins ({0}): {1}", ex.GetType(), _errorMessage));							
						Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
						// On failure nothing is cached, so the next call for this printer queries
						// the driver again.
						return string.Empty;
					}
					// A printer with no named bins gets a single empty entry. Index 0 then returns
					// "" while the cache still records that the printer was queried.
					if(binList.Count == 0)
					{
						binList.Add(string.Empty);
					}					
					printerBins.Add(printer, binList);					
				}				
			}
			// An index past the end returns "". For a printer with bins "Tray 1" and "Tray 2",
			// index 2 gives "".
			if (index < binList.Count)			
			{
				string _bin = binList[index];
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, string.Format(appCulture, "GetListOfBins: {0}, {1}, {2}", index, printer, _bin));				
				return _bin;
			}
			return string.Empty;
		}
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public string GetListOfFiles(int index, string directory, string fileType)
        {
            try
            {
                string s = "";
                // The file list is re-read when the directory or pattern changes, or when index is
                // 0, so starting each enumeration at 0 picks up new files. Later indexes read the
                // cached FileList.
                if ((CurDirectory != directory || CurType != fileType) || index == 0)
                {
                    if (Directory.Exists(directory))
                    {
                        // With a three-letter extension, a Directory.GetFiles pattern also matches
                        // longer extensions, so "*.stb" returns "a.stbx" too.
                        FileList = Directory.GetFiles(directory, fileType);
                        CurDirectory = directory;
                        CurType = fileType;
                        try
                        {
                            string ext = Path.GetExtension(fileType);
                            // For a pattern such as "*.stb", ext is ".stb" (four characters), and
                            // only files whose extension equals it exactly are kept, which drops
                            // "a.stbx". Errors while filtering are ignored and the unfiltered list
                            // stays.
                            if (ext.Length == 4)
                            {
                                FileList = (from s1 in FileList where Path.GetExtension(s1) == ext select s1).ToArray();
                            }
                        }
                        catch { }
                    }
                    else
                    {
                        // A missing directory returns "" and leaves the cached directory, pattern
                        // and list unchanged.
                        return "";
                    }
                }
                if (index < FileList.GetLength(0))
                {
                    s = FileList[index];
                }
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(appCulture, "GetListOfFiles: {0}, {1}, {2}, {3}", index, directory, fileType, s));
                return s;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< GetListOfFiles ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				return "";
            }
        }
        #endregion
        #region Queue Level Functions
		/// <summary>
		/// Linear search by QueueId. On a match the position is written into p.Index, which
		/// DeleteQueue then passes to RemoveAt. It returns null when no queue has that id.
		/// </summary>
		private PrintQueue GetQueue(int queue)
		{
			PrintQueue p;
			for (int i = 0; i < QueueList.Count; i++)
			{
				p = QueueList[i];
				if (p.QueueId == queue)
				{
					p.Index = i;
					return p;
				}
			}
			return null;
		}
		/// <summary>
		/// Get-or-create: an existing queue is returned unchanged, and a new empty one is appended
		/// to QueueList otherwise.
		/// </summary>
		internal PrintQueue AddQueue(int queue)
		{
			PrintQueue p = GetQueue(queue);
			if (p == null)
			{
				p = new PrintQueue();
				p.QueueId = queue;
				QueueList.Add(p);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "Create queue: " + queue);
			}				
			return p;
		}

		public void SetCurrentQueue(int queue)
        {
            // Only currentQueue is set here. The print methods bind ActiveQueue on their own.
            PrintQueue p = AddQueue(queue);
            currentQueue = p;
        }
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ClearQueue(int queue)
		{
			try
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ClearQueue: " + queue);
				// make sure all Preview Windows are closed
				if (PreviewWindow != null)
					PreviewWindow.Close();
				// The queue stays in QueueList with all its contents emptied, and the preview zoom
				// is reset to 1.
				PrintQueue p = GetQueue(queue);
				if (p != null)
				{
					p.Checks.Clear();
					p.PrintJobs.Clear();
					p.ClearImages();				
					p.stubFiles.Clear();
					p.extFiles.Clear();
					p.dynPictureFieldsOnStub.Clear();
					// checkData is emptied by removing its whole length.
					p.checkData.Remove(0, p.checkData.Length);
					fZoom = 1;
					return true;
				}
                LastErrorMessage = string.Format(appCulture, "Queue {0} does not exist.", queue);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
				return false;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< ClearQueue ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool ClearJobsInQueue(int queue)
        {
            try
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ClearJobsInQueue: " + queue);
                // make sure all Preview Windows are closed
                if (PreviewWindow != null)
                    PreviewWindow.Close();
                // The current category and field are reset even when the queue does not exist.
                CurrentCategory = null;
                CurrentField = null;
                PrintQueue p = GetQueue(queue);
                if (p != null)
                {
                    // Only the jobs are removed. Checks, images, stub files and checkData are
                    // kept.
                    p.PrintJobs.Clear();
                    return true;
                }
                LastErrorMessage = string.Format(appCulture, "Queue {0} does not exist.", queue);
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
                return false;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< ClearJobsInQueue ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool DeleteQueue(int queue)
		{
			try
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "DeleteQueue: " + queue);
				// make sure all Preview Windows are closed
				if (PreviewWindow != null)
					PreviewWindow.Close();
				// This clears the same content as ClearQueue, and then also removes the queue
				// itself.
				PrintQueue p = GetQueue(queue);
				if (p != null)
				{
					p.Checks.Clear();
					p.PrintJobs.Clear();
					p.ClearImages();	
					p.stubFiles.Clear();
					p.extFiles.Clear();
					p.dynPictureFieldsOnStub.Clear();
					p.checkData.Remove(0, p.checkData.Length);
					fZoom = 1;
					// Queue 0 is emptied but stays in QueueList. p.Index was just set by GetQueue,
					// so it points to the queue's current position.
					if (queue != 0)
					{
						QueueList.RemoveAt(p.Index);
					}
					return true;
				}
                LastErrorMessage = string.Format(appCulture, "Queue {0} does not exist.", queue);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
				return false;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< DeleteQueue ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
		#endregion		
		#region Print Check
		//------------------------------
		private static int Hex2I(string	s)
		{			
			// Reads the first two characters of a hex pair as one byte value. For example, "1f"
			// becomes "1F", giving 16 + 15 = 31. Any character that is not a hex digit returns -1,
			// characters after the second are ignored, and a string shorter than two characters
			// throws.
			s = s.ToUpper(appCulture);
			int i = 0;
			//first digit
			if (s[0] == '0')
				i = 0;
			else if (s[0] == '1')
				i = 16;
			else if (s[0] == '2')
				i = 32;
			else if (s[0] == '3')
				i = 48;
			else if (s[0] == '4')
				i = 64;
			else if (s[0] == '5')
				i = 80;
			else if (s[0] == '6')
				i = 96;
			else if (s[0] == '7')
				i = 112;
			else if (s[0] == '8')
				i = 128;
			else if (s[0] == '9')
				i = 144;
			else if (s[0] == 'A')
				i = 160;
			else if (s[0] == 'B')
				i = 176;
			else if (s[0] == 'C')
				i = 192;
			else if (s[0] == 'D')
				i = 208;
			else if (s[0] == 'E')
				i = 224;
			else if (s[0] == 'F')
				i = 240;
			else
				return -1;
			//second digit
			if (s[1] == '0')
				i = i;
			else if (s[1] == '1')
				i = i + 1;
			else if (s[1] == '2')
				i = i + 2;
			else if (s[1] == '3')
				i = i + 3;
			else if (s[1] == '4')
				i = i + 4;
			else if (s[1] == '5')
				i = i + 5;
			else if (s[1] == '6')
				i = i + 6;
			else if (s[1] == '7')
				i = i + 7;
			else if (s[1] == '8')
				i = i + 8;
			else if (s[1] == '9')
				i = i + 9;
			else if (s[1] == 'A')
				i = i + 10;
			else if (s[1] == 'B')
				i = i + 11;
			else if (s[1] == 'C')
				i = i + 12;
			else if (s[1] == 'D')
				i = i + 13;
			else if (s[1] == 'E')
				i = i + 14;
			else if (s[1] == 'F')
				i = i + 15;
			else
				return -1;
			
			// The result is always in 0..255 unless -1 was returned.
			return i;
		}
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintCheck(int queue, int checkId, string product, string checkPrinter, string checkBin, string checkStubFileName, string overflowPrinter, string overflowBin, string overflowStubFileName, string voidValue)
		{
			try
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "PrintCheck");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Queue: " + queue);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "CheckID: " + checkId);
				// make sure all Preview Windows are closed
				if (PreviewWindow != null)
					PreviewWindow.Close();
				// bPreview is cleared so that the job is prepared and printed as a real print, not
				// a preview.
				bPreview = false;
				
				// ActiveJob and ActiveQueue must both be set before PrepareCheck runs, which reads
				// them through these shared fields.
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
				ActiveJob.NumberOfCopies = 0;
				ActiveJob.VoidString = voidValue;
				
				// A queue id seen for the first time creates a new queue.
				ActiveQueue = AddQueue(queue);
				bool p = PrepareCheck();
				if (!p)
					return false;
				// The job is queued only after PrepareCheck succeeds, so a failed preparation
				// leaves the queue's job list unchanged.
				ActiveQueue.PrintJobs.Add(ActiveJob);
				// Queue 0 prints immediately and is then cleared whether printing succeeded or
				// not, and the print result is returned. Other queues keep the job until they are
				// printed later.
				if (queue == 0)
				{
					bool ret = PrintQueue(0);
					ClearQueue(0);
					return ret;
				}
				return true;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< PrintCheck ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        bool PrintCheckToPDF(int queue, int checkId, string product,  string PDFPath, string PDFFileName, string checkStubFileName, string overflowStubFileName, string voidValue)
		{
			try
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "PrintCheckToPDF");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "PDFPath:     " + PDFPath);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "PDFFileName: " + PDFFileName);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Queue:       " + queue);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "CheckID:     " + checkId);
				
				// make sure all Preview Windows are closed
				if (PreviewWindow != null)
					PreviewWindow.Close();
				bPreview = false;

                // Both the path and the file name are checked before any state changes, so a blank
                // value returns false without creating a job.
                if (string.IsNullOrEmpty(PDFPath))
                {
                    ElravioMain.LastErrorMessage = "PDFPath can not be blank";
                    return false;
                }
                if (string.IsNullOrEmpty(PDFFileName))
                {
                    ElravioMain.LastErrorMessage = "PDFFileName can not be blank";
                    return false;
                }
                
				ActiveJob = new PrintJob();
				// Printer and bin fields are left empty because the output goes to PDFPath and
				// PDFFileName instead of a printer.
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
				bool p = PrepareCheck();
				if (!p)
					return false;
				ActiveQueue.PrintJobs.Add(ActiveJob);
				// As in PrintCheck, queue 0 is printed and cleared at once.
				if (queue == 0)
				{
					bool ret = PrintQueue(0);
					ClearQueue(0);
					return ret;
				}
				return true;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< PrintCheckToPDF ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintCopy(int queue, int checkId, string product, string checkPrinter, string checkBin, string checkStubFileName, string overflowPrinter, string overflowBin, string overflowStubFileName, int numberOfCopies, string voidValue)
		{
			try
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "PrintCopy");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Queue: " + queue);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "CheckID: " + checkId);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Copies: " + numberOfCopies);
				// make sure all Preview Windows are closed
				if (PreviewWindow != null)
					PreviewWindow.Close();
				// Zero or negative copies do nothing and return true.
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
					bool p = PrepareCheck();
					if (!p)
						return false;
					// The same PrintJob object is added once per copy, so 3 copies give three list
					// entries that all refer to one job.
					for (int i = 0; i < ActiveJob.NumberOfCopies; i++)
					{
						ActiveQueue.PrintJobs.Add(ActiveJob);
					}
					// For queue 0, all copies print immediately and the queue is then cleared.
					if (queue == 0)
					{
						bool ret = PrintQueue(0);
						ClearQueue(0);
						return ret;
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< PrintCopy ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
		#endregion
		#region Image Functions
		//---------------------
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal Image ReadImageUsingAttachmentID(string attachmentID)
		{
            // Images are cached per queue in ActiveQueue.tempImageFile, keyed by the attachment
            // id. ActiveQueue must already be set.
            Image fimg = null;
			if (!ActiveQueue.tempImageFile.TryGetValue(attachmentID, out fimg))
			{
				string temp = string.Empty;
				fimg = ReadImageAttachment(attachmentID, out temp);
				// A failed read is not cached, so the next request for the same id tries again.
				if (fimg != null)
				{
					ActiveQueue.tempImageFile.Add(attachmentID, fimg);
					Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ReadImage, cached image: " + attachmentID);
				}			
			}								
			return fimg;
		}
		internal Image ReadImageAttachment(string attachmentID, out string tempFileName)
		{			
			tempFileName = string.Empty;
			byte[] fileData = new Byte[0];
            // The image is valid only when FileRetrieve returns at least one byte and its
            // temporary file name has an image extension. Otherwise null is returned and the id
            // and name are traced.
            bool isValid = ((fileData = FileRetrieve(attachmentID, out tempFileName)).Length != 0 
                && isImageExtension(Path.GetExtension(tempFileName)));
			if(isValid)
			{
				return Zalvario.GPConnNet.ImageFromByteData(fileData);				
			}
			else
			{
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< Image file guid {0} returned unknown image file {1}", attachmentID, tempFileName));
			    return null;							
			}
		}
        internal static bool isImageExtension(string extension)
        {
            // The check ignores case, so ".PNG" is accepted. Only these four extensions count, so
            // ".jpeg" is rejected.
            string _ext = extension.ToLower(appCulture);
            if(_ext == ".bmp" || _ext == ".jpg" || _ext == ".png" || _ext == ".gif")
            {
                return true;
            }
            return false;
        }
		/// <summary>
		/// This shares the tempImageFile cache with attachment images, but here the key is the file
		/// path.
		/// </summary>
		internal Image ReadImage(string imageFilename)
		{			
			Image fimg = null;
			string temp = string.Empty;
			if (!ActiveQueue.tempImageFile.TryGetValue(imageFilename, out fimg))
			{
				GetImage(imageFilename, ref fimg, ref temp);
				if (fimg != null)
				{
					ActiveQueue.tempImageFile.Add(imageFilename, fimg);
					Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "ReadImage, cached image: " + imageFilename);
				}			
			}					
			return fimg;
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal static void GetImage(string imageFileName, ref Image rdImage, ref string tempString)
		{	
			Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, string.Format(appCulture, "GetImage: {0}", imageFileName));
			
			Image InsImage = null;				
			// The ref outputs are reset first, so a failure leaves rdImage null and tempString
			// empty.
			rdImage = null;
			tempString = string.Empty;

			Graphics imgGraphics = null;
			
			try
			{
				// The file is copied into a new 24-bit RGB bitmap of the same size. The loaded
				// image can then be disposed, which releases the lock Image.FromFile holds on the
				// file. Any alpha channel is lost in the copy.
				InsImage = Image.FromFile(imageFileName);					
				Bitmap bmpNew = new Bitmap(InsImage.Width, InsImage.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);					
				imgGraphics = Graphics.FromImage(bmpNew);
				imgGraphics.DrawImage(InsImage, new Rectangle(0, 0, InsImage.Width, InsImage.Height));
				rdImage = bmpNew;								
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(appCulture,">>>ERROR<<< GetImage ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
			}
			finally
			{
				// The source image and the Graphics object are disposed in every case. Only the
				// copied bitmap reaches the caller.
				if (InsImage != null)					
					InsImage.Dispose();
				if (imgGraphics != null)
					imgGraphics.Dispose();
			}
		}
		#endregion
	}
}
