/*
 * Collects checks into numbered print queues, loads stub layout definitions and turns queued
 * checks into jobs that are previewed, printed or written to PDF. BeginCheck adds an empty
 * CheckObj to a queue, and GetValue, GetCheckIds and the count methods read the queues back.
 * PrintCopyToPDF and PrintPDF build a PrintJob in the shared ActiveJob and ActiveQueue fields.
 * PrintCopyToPDF then calls PrepareCheck, which resolves the check and its stubs through
 * GetStubFile, a per-queue cache filled by OpenStubFileUsingAttachmentID. Queue 0 is printed and
 * cleared at once, while other queues only collect jobs. Most public methods report failure
 * through a false or -1 result plus LastErrorMessage, and stub load failures are reported through
 * savedException.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Collections;
using System.Collections.Generic;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;

namespace IxriZa
{
    public partial class ElravioMain : IDisposable
    {
        #region Class Methods

        /// <summary>
        /// Loads an image file and redraws it onto a new 24-bit RGB bitmap of the same pixel size,
        /// returned through rdImage. The loaded source image and the Graphics are disposed in the
        /// finally block, so the caller owns only the converted copy. Image.FromFile keeps its file
        /// locked while the image lives, and disposing it here releases that lock. Formats with
        /// alpha or palettes come back as plain 24-bit RGB. On any failure rdImage stays null and
        /// the message is kept in LastErrorMessage.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static void GetImage(String imageFileName, ref Image rdImage, ref String tempString)
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "GetImage: {0}",imageFileName));

            Image img = null;
            // Outputs are reset before the try so that a failed load leaves rdImage null and
            // tempString empty rather than holding earlier values.
            rdImage = null;
            tempString = string.Empty;

            Graphics imgGraphics = null;

            try
            {
                img = Image.FromFile(imageFileName);
                var converted = new System.Drawing.Bitmap(img.Width, img.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                imgGraphics = System.Drawing.Graphics.FromImage(converted);
                
                // Drawing into an explicit rectangle sized in pixels fills the bitmap exactly,
                // whatever resolution the source file records.
                imgGraphics.DrawImage(img, new Rectangle(0, 0, img.Width, img.Height));
                rdImage = converted;
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< GetImage ({0}): {1}", e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
            }
            finally
            {
                if(img != null) img.Dispose();             
                if(imgGraphics != null)imgGraphics.Dispose();
            }
        }

        /// <summary>
        /// Queues a one-copy, PDF-bound print of a check that BeginCheck already placed in the
        /// queue. savedException is replaced at entry, so after the call it only describes errors
        /// from this call. Blank path or file name, an unknown check id or a blank check stub name
        /// gives false with LastErrorMessage. A stub that cannot be loaded gives false with
        /// savedException filled.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PDF")]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Pdf")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintCopyToPDF(int queue, Int32 checkId, String product, String pdfPath, String PdfFileName, string checkStubFileName, string overflowStubFileName, String voidValue)
        {
            savedException = new SavedException();
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintCopyToPDF");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFPath:     " + pdfPath);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFFileName: " + PdfFileName);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue:       " + queue.ToString());
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "CheckID:     " + checkId.ToString());

                if (PreviewWindow != null) PreviewWindow.Close();

                // Any open preview is closed and preview mode is cleared before the job is built,
                // so the print path below does not run in preview mode.
                bPreview = false;

                if (string.IsNullOrEmpty(pdfPath))
                {
                    LastErrorMessage = "PDFPath can not be blank";
                    return false;
                }

                if (string.IsNullOrEmpty(PdfFileName))
                {
                    LastErrorMessage = "PDFFileName can not be blank";
                    return false;
                }                

                // Printer and bin fields are empty because the output goes to a PDF file.
                // PrepareCheck copies these empty values onto the overflow side and then treats
                // printer and bin as the same.
                ActiveJob = new PrintJob
                {
                    PrintToPDF = true,
                    IsCopy = true,
                    CheckId = checkId,
                    Product = product,
                    CheckPrinter = string.Empty,
                    CheckBin        = string.Empty,
                    CheckFileName = checkStubFileName,
                    OverflowPrinter = string.Empty,
                    OverflowBin     = string.Empty,
                    OverflowFileName = overflowStubFileName,
                    NumberOfCopies  = 1,
                    VoidString      = voidValue,
                    PDFPath         = pdfPath,
                    PDFFileName     = PdfFileName
                };
                // ActiveQueue must be set before PrepareCheck, which reads its QueueId and passes
                // it to GetStubFile as the cache owner.
                ActiveQueue = AddQueue(queue);

                if (!PrepareCheck())
                {
                    return false;
                }

                // The same PrintJob instance is added NumberOfCopies times, so with the count
                // fixed at 1 the queue gains exactly one entry.
                for (int i = 0; i < ActiveJob.NumberOfCopies; i++)
                {
                    ActiveQueue.PrintJobs.Add(ActiveJob);
                }
                // Queue 0 works as an immediate queue: it is printed, emptied and its print status
                // returned in this call. Any other queue number just keeps the job, and the method
                // returns true.
                if (queue == 0)
                {
                    bool status = PrintQueue(0);
                    ClearQueue(0);
                    return status;
                }
                return true;
            }
            catch (DynamicsException e)
            {
                // A DynamicsException, such as the one GetStubFile throws for an unloadable stub,
                // is reported through savedException with its category, code and message.
                // LastErrorMessage is not touched on this path.
                savedException = new SavedException
                {
                    Category = e.Category,
                    Code = e.Code,
                    Message = e.Message
                };
                return false;
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< PrintCopyToPDF ({0}): {1}", e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Queues a job that prints from PDF, with voucherId carried in CheckFileName, to the given
        /// printer and bin. No PrepareCheck runs, so no check or stub lookup happens here, and
        /// savedException is left as it was.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PDF")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintPDF(int queue, String voucherId, String pdfPrinter, String pdfPrinterBin)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintPDF");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue        : " + queue.ToString());
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "voucherID    : " + voucherId);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "pdfPrinter   : " + pdfPrinter);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "pdfPrinterBin: " + pdfPrinterBin);

                if (PreviewWindow != null) PreviewWindow.Close();

                bPreview = false;

                ActiveJob = new PrintJob
                {
                    CheckPrinter    = pdfPrinter,
                    CheckBin        = pdfPrinterBin,
                    CheckFileName   = voucherId,
                    PrintFromPDF    = true
                };

                // Only one job is added. As in PrintCopyToPDF, queue 0 is printed and cleared at
                // once, while other queues keep the job.
                ActiveQueue = AddQueue(queue);
                ActiveQueue.PrintJobs.Add(ActiveJob);
                if (queue == 0)
                {
                    bool status = PrintQueue(0);
                    ClearQueue(0);
                    return status;
                }
                return true;
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< PrintPDF ({0}): {1}", e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// List.Find returns the first match or null. If BeginCheck was called twice with the same
        /// id, the check added first wins.
        /// </summary>
        private CheckObj GetCheck(Int32 queue, Int32 checkId)
        {
            return GetQueue(queue).Checks.Find(x => x.CheckId == checkId);
        }

        /// <summary>
        /// Ids come back in the order the checks were added, duplicates included.
        /// </summary>
        public List<Int32> GetCheckIds(Int32 queue)
        {
            var checks = new List<Int32>();
            PrintQueue currentQueue = GetQueue(queue);
            foreach (CheckObj check in currentQueue.Checks)
            {
                checks.Add(check.CheckId);
            }
            return checks;
        }

        /// <summary>
        /// Completes ActiveJob for printing: it finds the check, loads the check and overflow
        /// stubs, sets MaxLines and decides whether both stubs share a printer and bin. ActiveQueue
        /// and ActiveJob must already be set. Returns false only for an unknown check id or a blank
        /// check stub name.
        /// </summary>
        private bool PrepareCheck()
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue              : " + ActiveQueue.QueueId.ToString());
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "CheckID            : " + ActiveJob.CheckId.ToString());
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Product            : " + ActiveJob.Product);
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Void string        : " + ActiveJob.VoidString);
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Stub File    : " + ActiveJob.CheckFileName);
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow Stub File : " + ActiveJob.OverflowFileName);
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Printer    : " + ActiveJob.CheckPrinter);
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Bin        : " + ActiveJob.CheckBin);
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow Printer : " + ActiveJob.OverflowPrinter);
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "OverFlow Bin     : " + ActiveJob.OverflowBin);

            // GetCheck looks up the check in the queue, and a null result means the id was never
            // added to this queue.
            ActiveJob.Check = GetCheck(ActiveQueue.QueueId, ActiveJob.CheckId);

            if (ActiveJob.Check == null)
            {
                LastErrorMessage = "Check identifier is invalid: " + ActiveJob.CheckId.ToString();
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< PrepareCheck:" + LastErrorMessage);
                return false;
            }

            // GetStubFile returns null only for an empty name. A name that fails to load throws
            // DynamicsException instead, which passes out of this method to the caller.
            ActiveJob.CheckStub = GetStubFile(ActiveQueue, ActiveJob.CheckFileName, null, false);
            if (ActiveJob.CheckStub == null)
            {
                LastErrorMessage = "Check stub file is not valid: " + ActiveJob.CheckFileName;
                return false;
            }

            // The overflow stub is optional: an empty OverflowFileName leaves OverflowStub null,
            // and this path has no error.
            ActiveJob.OverflowStub = GetStubFile(ActiveQueue, ActiveJob.OverflowFileName, null, false);

            // Printing starts on the check stub. CurrentStub is the field that points at whichever
            // stub is in use.
            ActiveJob.CurrentStub = ActiveJob.CheckStub;

            ActiveJob.MaxLines = CountLines(ActiveJob.Check.Categories, ActiveJob.CheckStub, ActiveJob.OverflowStub);

            // Without an overflow stub everything prints on the check stub's printer and bin, so
            // both flags are true.
            if (ActiveJob.OverflowStub == null)
            {
                ActiveJob.SamePrinter   = true;
                ActiveJob.SameBin       = true;
            }
            else
            {
                // An empty overflow printer inherits the check printer. For example, CheckPrinter
                // "P1" with OverflowPrinter "" becomes "P1", and SamePrinter is true. The
                // comparison is an exact, case-sensitive string match.
                if (string.IsNullOrEmpty(ActiveJob.OverflowPrinter))
                {
                    ActiveJob.OverflowPrinter = ActiveJob.CheckPrinter;
                }
                ActiveJob.SamePrinter = ActiveJob.CheckPrinter == ActiveJob.OverflowPrinter;

                if (string.IsNullOrEmpty(ActiveJob.OverflowBin))
                {
                    //only set the overflow bin to the check bin if the printers are the same
                    //otherwise there may not be a matching bin on the overflow printer - the check printers's bin numbers would be meaningless
                    if (ActiveJob.SamePrinter) 
                    {
                        ActiveJob.OverflowBin = ActiveJob.CheckBin;
                    }
                }
                // Worked cases: same printer with CheckBin "2" and an empty OverflowBin inherits
                // "2", so SameBin is true. Different printers always give SameBin false. A PDF
                // copy with all four values empty ends with both flags true.
                if (ActiveJob.SamePrinter)
                {
                    ActiveJob.SameBin = (ActiveJob.CheckBin == ActiveJob.OverflowBin);
                }
                else
                {
                    ActiveJob.SameBin = false;
                }
            }
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo,"=======================================================================================");
            return true;
        }

        /// <summary>
        /// Reads a string value named subkey from the registry key path MyRegistryKey + key. A
        /// missing key, a missing value or any read error yields defaultvalue. A value that is not
        /// a string fails the cast, which is caught and also yields the default.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static String GetReg(string key, string subkey, String defaultvalue)
        {
            string strvalue = defaultvalue;

            try
            {
                strvalue = (string)Registry.GetValue(ElravioMain.MyRegistryKey + key, subkey, defaultvalue);

                // Registry.GetValue returns null when the key path itself does not exist, so the
                // default is applied here as well.
                if (strvalue == null)
                {
                    strvalue = defaultvalue;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, "GetReg ({0}): {1}", e.GetType(), e.Message));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, "Unable to read from registry : {0}, {1}", key, subkey));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                strvalue = defaultvalue;
            }
            return strvalue;
        }

        /// <summary>
        /// Starts a new, empty check in the given queue and makes it CurrentCheck. Resetting
        /// AmountFormatIndex, CurrentCategory and CurrentField stops later data calls from carrying
        /// state over from the previous check. Duplicate check ids are not rejected, and the call
        /// is also logged to the queue's checkData.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool BeginCheck(Int32 queue, Int32 checkId)
        {
            try
            {
                PrintQueue currentQueue = AddQueue(queue);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "BeginCheck: {0}, {1}", queue, checkId));
                currentQueue.checkData.AppendLine(string.Format(ElravioMain.appCulture, "BeginCheck: {0}, {1}", queue, checkId));
                // The local shares its name with the field, so the this. prefix is what stores the
                // queue for later calls.
                this.currentQueue = currentQueue;

                CurrentCheck = new CheckObj { CheckId = checkId };
                currentQueue.Checks.Add(CurrentCheck); 

                AmountFormatIndex = -1;
                CurrentCategory = null;
                CurrentField = null;

                return true;
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< BeginCheck ({0}): {1}", e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns -1 for an unknown queue or an error, so 0 means the queue exists but holds no
        /// checks.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public Int32 GetCheckCount(Int32 queue)
        {
            try
            {
                PrintQueue currentQueue = GetQueue(queue);
                if (currentQueue != null)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "GetCheckCount: " + currentQueue.Checks.Count.ToString());
                    return currentQueue.Checks.Count;
                }
                else
                {
                    LastErrorMessage = "Queue not found: " + queue.ToString();
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< GetCheckCount: " + LastErrorMessage);
                    return -1;
                }
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< GetCheckCount ({0}): {1}",e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Counts list entries, so a job added N times for N copies counts as N. As with
        /// GetCheckCount, -1 means the queue was not found or an error occurred.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public Int32 GetPrintJobCount(Int32 queue)
        {
            try
            {
                PrintQueue currentQueue = GetQueue(queue);
                if (currentQueue != null)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "GetPrintJobCount: " + currentQueue.PrintJobs.Count.ToString());
                    return currentQueue.PrintJobs.Count;
                }
                else
                {
                    LastErrorMessage = "Queue not found: " + queue.ToString();
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< GetPrintJobCount: " + LastErrorMessage);
                    return -1;
                }
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< GetPrintJobCount ({0}): {1}", e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                return -1;
            }
        }

        /// <summary>
        /// Opens a modeless ElravioPreview for a queue that already exists, and returns as soon as
        /// the window is shown. It uses GetQueue rather than AddQueue, so an unknown queue number
        /// gives false instead of creating a queue.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PreviewCheck(Int32 queue, String product, String checkFileName, String overflowFileName, bool enablePrintButton, String voidValue)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PreviewCheck =================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue              : " + queue.ToString());

                ActiveQueue = GetQueue(queue);

                if (ActiveQueue == null)
                {
                    LastErrorMessage = "Queue not found: " + queue.ToString();
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< PreviewCheck: " + LastErrorMessage);
                    return false;
                }
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Checks in Queue    : " + ActiveQueue.Checks.Count.ToString());
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Jobs in Queue    : " + ActiveQueue.PrintJobs.Count.ToString());

                bPreview = true;
                bEnablePrintButton = enablePrintButton;

                // Only one preview is kept: an earlier window is closed before the new one
                // replaces the reference.
                if (PreviewWindow != null) PreviewWindow.Close();
                PreviewWindow = new ElravioPreview(this);
                PreviewWindow.Show();

                // In automated testing the preview is printed at once to a PDF-bound job with
                // empty printer and bin. This path relies on ActiveJob already being set.
                if (AutomatedTesting)
                {
                    ActiveJob.PDFFileName = "_checkcopyinquiry";
                    PrintPreviewCheck(string.Empty, string.Empty);
                }
                return true;
            }
            catch (Exception e)
            {
                // On failure a window that was already created is closed and its reference
                // cleared, so a later PreviewClose has nothing left to close.
                if (PreviewWindow != null)
                {
                    PreviewWindow.Close();
                    PreviewWindow = null;
                }
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< PreviewCheck ({0}): {1}",e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Shows the preview modally, so the call blocks until the user closes the window.
        /// </summary>
        public void PreviewInquiry(bool enablePrintButton)
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PreviewCheckSetProperties =================================");

            bPreview = true;
            bEnablePrintButton = enablePrintButton;

            if (PreviewWindow != null) PreviewWindow.Close();
            PreviewWindow = new ElravioPreview(this) { Text = "Zalvario MICR Check Inquiry" };
            // A closed modal window is only hidden, so it is disposed here.
            using (PreviewWindow) PreviewWindow.ShowDialog();
        }

        /// <summary>
        /// Returns true when no preview is open or the open one closes. If Close throws, it returns
        /// false and keeps the reference.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PreviewClose()
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PreviewClose =================================");

            if (PreviewWindow != null)
            {
                try
                {
                    PreviewWindow.Close();
                    PreviewWindow = null;
                    return true;
                }
                catch (Exception e)
                {
                    LastErrorMessage = e.Message;
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< PreviewCheck ({0}): {1}", e.GetType(), LastErrorMessage));
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Prints every job in ActiveQueue to the printer and bin picked in the preview, after
        /// leaving preview mode and setting fZoom back to 1.0. Unlike the queue 0 path in
        /// PrintCopyToPDF, the queue is not cleared afterwards.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool PrintPreviewCheck(String checkPrinter, String checkBin)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "PrintPreviewCheck: {0}, {1}", checkPrinter, checkBin));
                bPreview = false;
                PrintJob SavedJob = ActiveJob;
                fZoom = 1.0f;
                ActiveJob.CheckPrinter = checkPrinter;
                ActiveJob.CheckBin = checkBin;
                if (AutomatedTesting)
                {
                    ActiveJob.PDFFileName = SavedJob.PDFFileName;
                    ActiveJob.PrintFromPDF = true;
                }
                bool status = PrintQueue(ActiveQueue.QueueId);
                ActiveJob = SavedJob;
                return status;
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< PrintPreviewCheck ({0}): {1}", e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// This Method Returns a StubFile based on the string passed in of either a filename of a stix/xml file or the Dynamics GP Attachment ID.
        /// Before this method opens the file, it first checks to see if the stubFile exists in CurrentQueue.stubFiles List Object.  If is does exists, this method
        /// returns the StubFile, and if is does not exist, this method then opens the XML File and returns a new StubFile Object.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        internal StubFile GetStubFile(PrintQueue currentQueue, String stubName, XmlDocument stubXML, bool useImportedXML)
        {
            // An empty name means no stub and returns null, which PrepareCheck uses for an
            // optional overflow stub.
            if (String.IsNullOrEmpty(stubName))
            {
                return null;
            }

            // Matching uses appStringComparisonIgnoreCase, so names that differ only in letter
            // case share one cached StubFile per queue.
            foreach (StubFile s in currentQueue.stubFiles)
            {
                if (s.Name.Equals(stubName, appStringComparisonIgnoreCase))
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, String.Format(ElravioMain.appCulture, "Stub file \"{0}\" already loaded", stubName));
                    return s;
                }
            }
            StubFile stub;
            // Imported XML is parsed directly. Otherwise the name is treated as an attachment id
            // and fetched through OpenStubFileUsingAttachmentID.
            if (useImportedXML)
            {
                stub = StubReader.OpenStubFile(stubName, stubXML);
            }
            else
            {
                stub = OpenStubFileUsingAttachmentID(stubName, currentQueue);
            }
            if (stub == null)
            {
                //This means the supplied stubname was not a valid stix/xml file OR not a valid dynamics document attachment ID
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(ElravioMain.appCulture, ">>>ERROR<<< Stub file \"{0}\" is not valid", stubName));
                throw new DynamicsException("The format you are trying to use is temporarily unavailable. Please try again or log out of Dynamics GP then back in and try again.", 10003, "GetStubFile");
            }
            // A stub is cached only after it loads, so a name that failed is tried again on the
            // next call instead of being remembered as bad.
            currentQueue.stubFiles.Add(stub);
            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, String.Format(ElravioMain.appCulture, "Stub file \"{0}\" loaded", stubName));
            // The last-write-time line is not written while AutomatedTesting is set.
            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, String.Format(ElravioMain.appCulture, "Stub file \"{0}\" last updated on {1}", stubName, File.GetLastWriteTime(stubName)));
            return stub;
        }

        /// <summary>
        /// Loads a stub by attachment id and rebuilds stubFields as a list of unique field names.
        /// The order is each region's "Category:Field" names, then a MICR entry for any region with
        /// a MICR line, then signature lines and dynamic pictures under "Logical Fields". Returns
        /// the list size, which is the top index GetStbxFieldName accepts. On failure the list is
        /// left empty, the result is 0 and savedException carries code 10003.
        /// </summary>
        public Int32 LoadStbxForParse(Int32 queue, string attachmentId)
        {
            ActiveQueue = AddQueue(queue);
            // The queue argument is null, so no stock pictures are added to any queue's
            // tempImageFile during this parse.
            StubFile s = OpenStubFileUsingAttachmentID(attachmentId, null);
            stubFields = new List<string>();

            if (s != null)
            {             
                foreach (StubRegion r in s.Regions)
                {
                    foreach (KeyValuePair<string, StubCategory> stubCategory in r.Categories) 
                    {
                        foreach (KeyValuePair<string, List<StubField>> stubField in stubCategory.Value.Fields)
                        {
                            // A category "Payee" with field "Name" gives the entry "Payee:Name".
                            string fieldName = string.Format(ElravioMain.appCulture, "{0}:{1}", stubCategory.Key, stubField.Key);
                            AddStubField(fieldName, stubFields);
                        }
                    }
                    // A MICR line in several regions still gives one entry, because AddStubField
                    // skips names already present.
                    if (r.bMICRLine) AddStubField("General Information:MICR", stubFields);
                }
                foreach (StubLine stubLine in s.SigLines)
                {
                    string fieldName = string.Format(ElravioMain.appCulture, "{0}:{1}", "Logical Fields", stubLine.Name);
                    AddStubField(fieldName, stubFields);
                }
                foreach (StubPicture dynPic in s.DynPics)
                {
                    string fieldName = string.Format(ElravioMain.appCulture, "{0}:{1}", "Logical Fields", dynPic.Name);
                    AddStubField(fieldName, stubFields);
                        // The bare picture name also goes into ActiveQueue.dynPictureFieldsOnStub.
                        // That list belongs to the queue and is not reset here, so it keeps names
                        // from earlier calls for the same queue.
                        AddStubField(dynPic.Name, ActiveQueue.dynPictureFieldsOnStub);
                }
                return stubFields.Count;
            }
            else
            {
                savedException = new SavedException
                {
                    Category = "LoadStbxForParse",
                    Code = 10003,
                    Message = "The format you are trying to use is temporarily unavailable. Please try again or log out of Dynamics GP then back in and try again."
                };
                return 0;
            }
        }

        /// <summary>
        /// Adds the name only if it is not already present, keeping first-seen order. The Contains
        /// check is a linear scan of the list.
        /// </summary>
        private void AddStubField(string stubField, List<string> mFields)
        {
            if (!mFields.Contains(stubField))
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Adding StubField => " + stubField);
                mFields.Add(stubField);
            }
            else
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Skipping StubField => " + stubField);
            }
        }

        /// <summary>
        /// Takes a 1-based index. With three fields, index 1 returns stubFields[0] and index 3
        /// returns stubFields[2], while 0 or 4 returns an empty string and logs an error.
        /// </summary>
        public String GetStbxFieldName(Int32 index)
        {
            index--; 
            if (index < 0 || index >= stubFields.Count)
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(ElravioMain.appCulture, ">>>ERROR<<< GetStbxFieldName index \"{0}\" is outside of range.", index+1));
                return string.Empty;
            }
            else
            {
                return stubFields[index];
            }
        }

        /// <summary>
        /// Matches ".stbx" or ".stbz" with the leading dot, as Path.GetExtension returns it, in any
        /// letter case. ".STBX" passes, while "stbx" without the dot does not.
        /// </summary>
        internal static bool isStbExtension(string extension)
        {
            string lowercasedextension = extension.ToLower(ElravioMain.appCulture);
            return lowercasedextension == ".stbx" ||
                   lowercasedextension == ".stbz";
        }

        /// <summary>
        /// This Method returns a StubFile based on the attachmentID values supplied by Dynamics GP.  
        /// This attachmentID is randomly generated by Dynamics GP and can not be tied to a specific value in the XML.  
        /// </summary>
        private StubFile OpenStubFileUsingAttachmentID(string attachmentID, PrintQueue currentQueue)
        {
            String fileName = String.Empty;
            byte[] documentAttachmentBytes = FileRetrieve(attachmentID, out fileName);

            bool bValidDocumentAttachmentBytes = documentAttachmentBytes.Length > 0 && isStbExtension(Path.GetExtension(fileName));

            if (bValidDocumentAttachmentBytes)
            {
                XmlDocument xmlStubDoc = new XmlDocument();
                // With no resolver, XmlDocument does not fetch external resources that the stub
                // document refers to.
                xmlStubDoc.XmlResolver = null;

                using (Stream stream = new MemoryStream(documentAttachmentBytes))
                {
                    xmlStubDoc.Load(stream);

                    StubFile stub = StubReader.OpenStubFile(attachmentID, xmlStubDoc);

                    // With a queue supplied, the stub's embedded images are read into the queue's
                    // tempImageFile. The first image for each key is kept, and later duplicates
                    // are disposed because nothing else holds them.
                    if(currentQueue != null)
                    {
                        Dictionary<string, Image> stockpics = new Dictionary<string, Image>();
                        ReadStubFile.ReadXML(xmlStubDoc, out stockpics);
                        foreach (KeyValuePair<string, Image> kvp in stockpics)
                        {
                            if (!currentQueue.tempImageFile.ContainsKey(kvp.Key)) currentQueue.tempImageFile.Add(kvp.Key, kvp.Value);
                            else kvp.Value.Dispose();
                        }
                    }
                    return stub; 
                }
            }
            else
            {

                Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(ElravioMain.appCulture, ">>>ERROR<<< Retrieved file \"{0}\" is not valid.  The extension is {1}.", attachmentID, Path.GetExtension(fileName).ToLower(ElravioMain.appCulture)));
                return null;
            }
        }


        /// <summary>
        /// Returns the index-th value (0-based) of a field in a check's category, and through
        /// remaining how many values follow it. With 3 values, index 0 gives remaining 2 and index
        /// 2 gives remaining 0. Index 5 computes -3, clamps it to -1 and returns "". A missing
        /// check, category or field, or any exception, returns "" with remaining -1.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public String GetValue(out Int32 remaining, Int32 queue, int checkId, String category, String field, Int32 index)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(ElravioMain.appCulture, "GetValue: {0}, {1}, {2}, {3}, {4}", queue, checkId, category, field, index));
                CheckObj check = GetCheck(queue, checkId);
                if (check == null)
                {
                    LastErrorMessage = string.Format(ElravioMain.appCulture, "GetValue unable to locate check: {0}, in queue: {1}", checkId, queue);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< " + LastErrorMessage);
                    remaining = -1;
                    return "";
                }
                DataCategory dataCategory;
                if (check.Categories.TryGetValue(category, out dataCategory))
                {
                    DataField dataField;
                    if (dataCategory.Fields.TryGetValue(field, out dataField))
                    {
                        string value = "";
                        remaining = dataField.Values.Count - index - 1;
                        if (remaining < -1) remaining = -1;
                        if (index < dataField.Values.Count)
                        {
                            // Date fields are recognised by the type name "IxriZa.DataDate". They
                            // are rebuilt through DataDate and returned as month/day/year, while
                            // every other type returns its stored text unchanged.
                            if (dataField.dataType.ToString() == "IxriZa.DataDate")
                            {
                                var dataDate = new DataDate(dataField.Values[index]);
                                value = String.Format(ElravioMain.appCulture, "{0}/{1}/{2}", dataDate.Month,dataDate.Day,dataDate.Year);
                            }
                            else
                            {
                                value = dataField.Values[index];
                            }
                        }
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "GetValue: " + value);
                        return value;
                    }
                    LastErrorMessage = "GetValue unable to locate field: " + field;
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< " + LastErrorMessage);
                    remaining = -1;
                    return "";
                }
                LastErrorMessage = "GetValue unable to locate category: " + category;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< " + LastErrorMessage);
                remaining = -1;
                return "";
            }
            catch (Exception e)
            {
                LastErrorMessage = e.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< GetValue ({0}): {1}",e.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, e.StackTrace);
                remaining = -1;
                return "";
            }
        }
        #endregion
    }
}
