/*
 * Collects check data through a sequence of stateful calls and prints a numbered queue of check
 * jobs. SendCategory, SendField, SendValue and SendFieldValue build the current check's categories
 * and fields, logging each call to the queue's checkData text and keeping CurrentCategory and
 * CurrentField as a cursor that the next call writes through. PrintQueue loads the queue and picks
 * the first job, then either hands off to ProcessPDF or runs ProcessCheck1, which walks the jobs
 * and prints each one from a PDF file or through a PrintDocument. When NeedOverflowPass ends up
 * set, ProcessCheck2 walks the jobs again for overflow stubs. The public methods report failure by
 * returning false with LastErrorMessage set, and the CODE_ANALYSIS and TRACE symbols are defined
 * here because SuppressMessage and the Trace calls compile only when those symbols exist.
 */
#define CODE_ANALYSIS
#define TRACE
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Diagnostics.CodeAnalysis;

namespace IxriZa
{
    /// <summary>
    /// Main entry class for the Zalvario Print Engine
    /// </summary>
    public partial class ElravioMain : IDisposable
    {
        #region Public Methods
        /// <summary>
        /// Entry method to print a queue.
        /// </summary>
        /// <param name="queue">The queue integer to print.</param>
        /// <returns>True if no errors are thrown, and the queue is printed.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintQueue(int queue)
        {
            // Any exception from loading the queue, printing or the overflow pass ends up in the
            // catch below, which turns it into a false result with LastErrorMessage set, so
            // callers never see an exception from this method.
            try
            {
                // Stays false unless a branch below sets it; an empty or missing queue returns
                // false after setting LastErrorMessage.
                bool bResult = false;
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                // Under automated testing the start banner leaves out the date and time, and the
                // end banner below leaves out the duration, so the trace carries no run-specific
                // values.
                if (AutomatedTesting)
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} start {1} {2}", queue, "Automated", "Testing"));
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} start {1} {2}", queue, DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()));
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                // Start of the duration traced at the end; QueueToTime is taken after all
                // printing, so the duration covers both passes.
                QueueFromTime = DateTime.Now;
                if (PreviewWindow != null)
                {
                    PreviewWindow.Close();
                }
                // A null result is reported below as a queue that does not exist.
                ActiveQueue = GetQueue(queue);
                if (ActiveQueue != null)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue          : " + ActiveQueue.QueueId);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Jobs in queue  : " + ActiveQueue.PrintJobs.Count);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Checks in queue: " + ActiveQueue.Checks.Count);
                    if (ActiveQueue.PrintJobs.Count > 0)
                    {
                        // JobIndex, ActiveJob and NeedOverflowPass are state shared with the print
                        // routines; they are reset here so each queue starts at its first job with
                        // no overflow pass pending.
                        JobIndex = 0;
                        ActiveJob = ActiveQueue.PrintJobs[0];
                        NeedOverflowPass = false;
                        // Only the first job's PrintToPDF flag decides the route for the whole
                        // queue: if it is set the queue goes to ProcessPDF, otherwise
                        // ProcessCheck1 walks every job. Under automated testing a PDF queue is
                        // skipped entirely and still counts as success.
                        if (ActiveJob.PrintToPDF && AutomatedTesting) 
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Automated testing skipping printing PDF.");
                            bResult = true;
                        }
                        else
                        {
                            if (ActiveJob.PrintToPDF)
                            {
                                // Print to PDF file
                                ProcessPDF();
                                // ProcessPDF returns no result, so a PDF queue counts as success
                                // once it returns; a failure there shows up only as an exception
                                // caught below.
                                bResult = true;
                            }
                            else
                            {
                                // Print the checks
                                bResult = ProcessCheck1();
                            }
                        }
                    }
                    else
                    {
                        // A queue with no jobs fails even if it holds checks.
                        LastErrorMessage = string.Format(appCulture, "Queue {0} is empty.", queue);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
                        bResult = false;
                    }
                }
                else
                {
                    LastErrorMessage = string.Format(appCulture, "Queue {0} does not exist.", queue);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, ">>>ERROR<<< " + LastErrorMessage);
                    bResult = false;
                }
                QueueToTime = DateTime.Now;
                TimeSpan duration = QueueToTime - QueueFromTime;
                if (AutomatedTesting)
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} end =================================", queue));
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} end ================================= {1}", queue, duration));

                return bResult;
            }
            catch (Exception ex)
            {
                // LastErrorMessage keeps only the message text; the exception type and stack trace
                // go to the error trace.
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< PrintQueue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// First pass: prints the jobs of ActiveQueue in order, starting from the ActiveJob set by
        /// PrintQueue and looping while ActiveJob is non-null. A PrintFromPDF job is sent to the
        /// external PDF tool on the chosen tray; any other job gets a PrintDocument whose paper
        /// sizes and sources are resolved into the job before printing. The first failing job
        /// returns false and leaves later jobs unprinted. When the pass completes and
        /// NeedOverflowPass is set, the result of ProcessCheck2 is returned instead.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool ProcessCheck1()
        {
            // The loop ends when ActiveJob becomes null; the PDF branch moves on to NextJob
            // after each job.
            while (ActiveJob != null)
            {
                // When bPreview is true a PDF job is not printed, but the queue still advances
                // past it.
                if (ActiveJob.PrintFromPDF)
                {
                    // Print the check from a PDF
                    if (bPreview == false)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterName       : " + ActiveJob.CheckPrinter);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PaperSource       : " + ActiveJob.CheckBin);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFFile           : " + ActiveJob.CheckFileName);
                        // A separate PrinterSettings named after the check printer is built only
                        // to list that printer's paper sources for the tray lookup.
                        var PSets = new PrinterSettings { PrinterName = ActiveJob.CheckPrinter };
                        int Bin = (int)PaperSourceKind.AutomaticFeed;    // DMBIN_AUTO, or don't specify a setting
                        // FindBin matches CheckBin against the printer's sources; when nothing
                        // matches, the fallback bin set above is passed on and the job does not
                        // fail.
                        PaperSource PSource = FindBin(ActiveJob.CheckBin, PSets.PaperSources);
                        if (PSource != null)
                        {
                            // Use the specified paper source
                            Bin = PSource.RawKind;
                        }
                        var ppf = new PdfFilePrinter(PdfPrintPath);
                        // Records PdfPrintPath together with the printer, bin number and file that
                        // are passed to Print on the next line.
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PDFPrintCommand          : {0} -printer \"{1}\" -chgbin {2} \"{3}\"", PdfPrintPath, ActiveJob.CheckPrinter, Bin, ActiveJob.CheckFileName));
                        string msg = ppf.Print(ActiveJob.CheckFileName, ActiveJob.CheckPrinter, Bin);
                        // A non-empty message from Print means failure: the method returns false
                        // without advancing, so later jobs in the queue are not printed in this
                        // call.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, "Result           : " + msg);
                            return false;
                        }
                        Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "================================================================================");
                    }
                    GetNextJobInQueue();
                    ActiveJob = NextJob;
                }
                else
                {
                    // Print a check from the PrintDocument
                    ActiveJob.StartingIndex = 0;
                    ActiveJob.IsOverflow = false;
                    // StartingIndex (reset just above) and bPreview are state that the print
                    // handlers wired below can read; both are reset for every PrintDocument job.
                    bPreview = false;
                    PrintDocument pd = null;
                    pd = new PrintDocument();
                    // StandardPrintController prints without the page-progress status dialog that
                    // PrintDocument shows by default.
                    pd.PrintController = new StandardPrintController();
                    // These are the first-pass handlers, and ProcessCheck2 wires the second-pass
                    // set. PrintDocument raises BeginPrint once, then QueryPageSettings and
                    // PrintPage for each page.
                    pd.PrintPage += new PrintPageEventHandler(pd_PrintPage1);
                    pd.QueryPageSettings += new QueryPageSettingsEventHandler(pd_QueryPageSettings1);
                    pd.BeginPrint += new PrintEventHandler(pd_BeginPrint1);
                    // PrinterName is set before DefaultPageSettings, PaperSizes or PaperSources
                    // are read, so all of them describe the check printer.
                    pd.PrinterSettings.PrinterName = ActiveJob.CheckPrinter;
                    if (TraceLevelSwitch.TraceInfo)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Printer");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterName       : " + pd.PrinterSettings.PrinterName);
                        // Some printers throw when these properties are read; the error is only
                        // traced, so printing still goes ahead.
                        try
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Default PaperSize : " + pd.DefaultPageSettings.PaperSize);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterResolution : " + pd.DefaultPageSettings.PrinterResolution);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Landscape         : " + pd.DefaultPageSettings.Landscape);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Color             : " + pd.DefaultPageSettings.Color);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Margins           : " + pd.DefaultPageSettings.Margins);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Bounds            : " + pd.DefaultPageSettings.Bounds);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintableArea     : " + pd.DefaultPageSettings.PrintableArea);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginX       : " + pd.DefaultPageSettings.HardMarginX);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginY       : " + pd.DefaultPageSettings.HardMarginY);
                            // The measurement graphics is created only to trace the device's
                            // scale, units and resolution, and the using block disposes it.
                            using (Graphics g = pd.PrinterSettings.CreateMeasurementGraphics())
                            {
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageScale         : " + g.PageScale);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageUnit          : " + g.PageUnit);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiX              : " + g.DpiX);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiY              : " + g.DpiY);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PixelOffsetMode   : " + g.PixelOffsetMode);
                            }
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        }
                        catch (Exception ex)
                        {
                            LastErrorMessage = ex.Message;
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< Properties not available for this printer: " + LastErrorMessage);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                        }
                    }
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int i = 0; i < pd.PrinterSettings.PaperSizes.Count; i++)
                        {
                            // Lists of sizes, resolutions and sources are left out of the trace
                            // under automated testing, so the log does not depend on the installed
                            // printer's capabilities.
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PaperSize: " + pd.PrinterSettings.PaperSizes[i]);
                        }
                    }
                    // FindSize picks the printer paper size that matches the check stub, and the
                    // result is stored on the job.
                    ActiveJob.CheckPaperSize = FindSize(ActiveJob.CheckStub, pd.PrinterSettings.PaperSizes);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check PaperSize: " + ActiveJob.CheckPaperSize);
                    // The overflow size defaults to the check size. It is looked up separately
                    // only for a same-printer job whose overflow stub differs in height or width;
                    // for example an 850 by 1100 overflow stub against an 850 by 350 check stub
                    // differs in Height and gets its own lookup. A job on another printer gets its
                    // overflow size in ProcessCheck2.
                    ActiveJob.OverflowPaperSize = ActiveJob.CheckPaperSize;
                    if (ActiveJob.SamePrinter)
                    {
                        if (ActiveJob.OverflowStub != null)
                        {
                            if (ActiveJob.OverflowStub.Height != ActiveJob.CheckStub.Height || ActiveJob.OverflowStub.Width != ActiveJob.CheckStub.Width)
                            {
                                ActiveJob.OverflowPaperSize = FindSize(ActiveJob.OverflowStub, pd.PrinterSettings.PaperSizes);
                            }
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSize: " + ActiveJob.OverflowPaperSize);
                        }
                    }
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int i = 0; i < pd.PrinterSettings.PrinterResolutions.Count; i++)
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PrinterResolution: " + pd.PrinterSettings.PrinterResolutions[i]);
                        }
                    }
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int i = 0; i < pd.PrinterSettings.PaperSources.Count; i++)
                        {
                            PaperSource p = pd.PrinterSettings.PaperSources[i];
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(appCulture, "PaperSource: {0}, {1}, {2}", p.SourceName, p.RawKind, p.Kind));
                        }
                    }
                    // A null CheckSource means no tray matched CheckBin; this is only traced and
                    // is not treated as an error.
                    ActiveJob.CheckSource = FindBin(ActiveJob.CheckBin, pd.PrinterSettings.PaperSources);
                    if (ActiveJob.CheckSource != null)
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "Check PaperSource: {0}, {1}, {2}", ActiveJob.CheckSource.SourceName, ActiveJob.CheckSource.RawKind, ActiveJob.CheckSource.Kind));
                    else
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check PaperSource is null: " + ActiveJob.CheckBin);

                    // Cleared for every job so an overflow tray from an earlier job never carries
                    // over; it stays null unless the overflow goes to the same printer.
                    ActiveJob.OverflowSource = null;
                    if (ActiveJob.SamePrinter)
                    {
                        // An overflow bin equal to the check bin reuses the check tray instead of
                        // searching again.
                        if (ActiveJob.CheckBin == ActiveJob.OverflowBin)
                        {
                            ActiveJob.OverflowSource = ActiveJob.CheckSource;
                        }
                        else
                        {
                            ActiveJob.OverflowSource = FindBin(ActiveJob.OverflowBin, pd.PrinterSettings.PaperSources);
                            if (TraceLevelSwitch.TraceInfo)
                            {
                                if (ActiveJob.OverflowSource != null)
                                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "Overflow PaperSource: {0}, {1}, {2}", ActiveJob.OverflowSource.SourceName, ActiveJob.OverflowSource.RawKind, ActiveJob.OverflowSource.Kind));
                                else
                                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSource is null: " + ActiveJob.OverflowBin);
                            }
                        }
                    }

                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "================================================================================");
                    // IsValid reports whether PrinterName names a valid printer. If not, a modal
                    // message box blocks until dismissed, the queue advances one job and the
                    // method returns false, so the rest of the queue is not printed in this call
                    // and PrintQueue reports failure.
                    if (!pd.PrinterSettings.IsValid)
                    {
                        LastErrorMessage = string.Format(appCulture, "Check Printer \"{0}\" or PaperSource \"{1}\" is not valid", ActiveJob.CheckPrinter, ActiveJob.CheckBin);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< ProcessCheck:" + LastErrorMessage);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< ProcessCheck: Skipping to next check");
                        MessageBox.Show(LastErrorMessage + "\r\rSkipping to next check");
                        pd.Dispose();
                        GetNextJobInQueue();
                        return false;
                    }
                    try
                    {
                        // Print runs on this thread and raises the handlers wired above before it
                        // returns; if it throws, the method returns false without advancing the
                        // job.
                        pd.Print();
                        pd.Dispose();
                    }
                    catch (Exception ex)
                    {
                        LastErrorMessage = ex.Message;
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< ProcessCheck1 ({0}): {1}", ex.GetType(), LastErrorMessage));
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                        pd.Dispose();
                        return false;
                    }
                }
            }
            // PrintQueue reset NeedOverflowPass to false. If it is set once every job has printed,
            // the jobs are walked again from the first one.
            if (NeedOverflowPass)
            {
                JobIndex = 0;
                ActiveJob = ActiveQueue.PrintJobs[0];
                return ProcessCheck2();
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Second pass: walks the jobs again from the first and prints only those with
        /// NeedsOverflow set, on OverflowPrinter, using the overflow stub's paper size and tray.
        /// Jobs without overflow are skipped by moving to NextJob. Unlike the first pass,
        /// exceptions from Print are not caught here and reach the catch in PrintQueue.
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool ProcessCheck2()
        {
            while (ActiveJob != null)
            {
                if (!ActiveJob.NeedsOverflow)
                {
                    // After GetNextJobInQueue, ActiveJob is taken from NextJob, which is how this
                    // pass moves past a job that needs no overflow.
                    GetNextJobInQueue();
                    ActiveJob = NextJob;
                }
                else
                {
                    PrintDocument pd = null;
                    // A job without its own overflow stub uses the check stub, so FindSize below
                    // always has a stub to match; the assignment stays on the job.
                    if (ActiveJob.OverflowStub == null)
                        ActiveJob.OverflowStub = ActiveJob.CheckStub;
                    
                    pd = new PrintDocument();
                    pd.PrintController = new StandardPrintController();
                    pd.PrintPage += new PrintPageEventHandler(pd_PrintPage2);
                    pd.QueryPageSettings += new QueryPageSettingsEventHandler(pd_QueryPageSettings2);
                    pd.BeginPrint += new PrintEventHandler(pd_BeginPrint2);
                    // PrinterName is set to the overflow printer first, so the default page
                    // settings, sizes and sources read below describe that printer.
                    pd.PrinterSettings.PrinterName = ActiveJob.OverflowPrinter;
                    if (TraceLevelSwitch.TraceInfo)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow Printer");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterName       : " + ActiveJob.OverflowPrinter);
                        try
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PaperSize         : " + pd.DefaultPageSettings.PaperSize);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterResolution : " + pd.DefaultPageSettings.PrinterResolution);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Landscape         : " + pd.DefaultPageSettings.Landscape);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Color             : " + pd.DefaultPageSettings.Color);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Margins           : " + pd.DefaultPageSettings.Margins);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Bounds            : " + pd.DefaultPageSettings.Bounds);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintableArea     : " + pd.DefaultPageSettings.PrintableArea);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginX       : " + pd.DefaultPageSettings.HardMarginX);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginY       : " + pd.DefaultPageSettings.HardMarginY);
                            using (Graphics g = pd.PrinterSettings.CreateMeasurementGraphics())
                            {
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageScale         : " + g.PageScale);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageUnit          : " + g.PageUnit);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiX              : " + g.DpiX);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiY              : " + g.DpiY);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PixelOffsetMode   : " + g.PixelOffsetMode);
                            }
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        }
                        catch (Exception ex)
                        {
                            LastErrorMessage = ex.Message;
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< Properties not available for this printer: " + LastErrorMessage);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                        }
                    }
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int i = 0; i < pd.PrinterSettings.PaperSizes.Count; i++)
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PaperSize: " + pd.PrinterSettings.PaperSizes[i]);
                        }
                    }
                    // Recomputed for every overflow job on this printer, replacing any size the
                    // first pass stored on the job.
                    ActiveJob.OverflowPaperSize = FindSize(ActiveJob.OverflowStub, pd.PrinterSettings.PaperSizes);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSize: " + ActiveJob.OverflowPaperSize);
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int i = 0; i < pd.PrinterSettings.PrinterResolutions.Count; i++)
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PrinterResolution: " + pd.PrinterSettings.PrinterResolutions[i]);
                        }
                    }
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int i = 0; i < pd.PrinterSettings.PaperSources.Count; i++)
                        {
                            PaperSource p = pd.PrinterSettings.PaperSources[i];
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(appCulture, "PaperSource: {0}, {1}, {2}", p.SourceName, p.RawKind, p.Kind));
                        }
                    }
                    // Always looked up on the overflow printer, even when the bin equals CheckBin;
                    // a null result is only traced.
                    ActiveJob.OverflowSource = FindBin(ActiveJob.OverflowBin, pd.PrinterSettings.PaperSources);
                    if (TraceLevelSwitch.TraceInfo)
                    {
                        if (ActiveJob.OverflowSource != null)
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "Overflow PaperSource: {0}, {1}, {2}", ActiveJob.OverflowSource.SourceName, ActiveJob.OverflowSource.RawKind, ActiveJob.OverflowSource.Kind));
                        else
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSource is null: " + ActiveJob.OverflowBin);
                    }
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "================================================================================");
                    // Same rule as the first pass: an invalid printer shows a message box,
                    // advances one job and ends the pass with false.
                    if (!pd.PrinterSettings.IsValid)
                    {
                        LastErrorMessage = string.Format(appCulture, "Overflow Printer \"{0}\" or PaperSource \"{1}\" is not valid", ActiveJob.OverflowPrinter, ActiveJob.OverflowBin);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< ProcessCheck:" + LastErrorMessage);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< ProcessCheck: Skipping to next check");
                        MessageBox.Show(LastErrorMessage + "\r\rSkipping to next check");
                        pd.Dispose();
                        GetNextJobInQueue();
                        return false;
                    }
                    // There is no catch here: an exception from Print leaves this method and is
                    // caught by PrintQueue, which returns false.
                    try { pd.Print(); }
                    finally { pd.Dispose(); }
                }
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Handler for start of a category.
        /// </summary>
        /// <param name="category">The name of the category.</param>
        /// <returns>True if no exception is thrown.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendCategory(string category)
        {
            // Makes the named category current in CurrentCheck and creates it on first use, so
            // following SendField calls add fields to it.
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SendCategory: " + category);
                // Every call is logged to the queue's checkData before any check, so rejected
                // calls are recorded too; a null currentQueue throws here and ends in the catch
                // below.
                currentQueue.checkData.AppendLine(string.Format(appCulture, "SendCategory: {0}", category));
                // Without a current check the call fails with LastErrorMessage set, but unlike the
                // other Send methods it writes no error trace line.
                if (CurrentCheck == null)
                {
                    LastErrorMessage = "CurrentCheck is null";
                    return false;
                }
                // Sending the current category name again changes nothing and keeps CurrentField.
                // Switching categories clears CurrentField, so a SendValue before the next
                // SendField fails instead of writing into a field of the previous category.
                if (CurrentCategory == null || CurrentCategory.Name != category)
                {
                    CurrentField = null;
                    DataCategory cat = null;
                    // An existing category is reused, so returning to a name after another
                    // category resumes it with its fields intact.
                    if (CurrentCheck.Categories.TryGetValue(category, out cat))
                    {
                        CurrentCategory = cat;
                    }
                    else
                    {
                        CurrentCategory = new DataCategory { Name = category };
                        CurrentCheck.Categories.Add(category, CurrentCategory);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< SendCategory ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Handler for a field name.
        /// </summary>
        /// <param name="field">Name of the field.</param>
        /// <returns>True if no exception is thrown.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendField(string field)
        {
            // Makes the named field current in CurrentCategory and creates it if needed, so
            // following SendValue calls append to it.
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SendField: " + field);
                currentQueue.checkData.AppendLine(string.Format(appCulture, "SendField: {0}", field));
                // A field needs a current category; before any SendCategory, or after one that
                // failed, this returns false.
                if (CurrentCategory == null)
                {
                    LastErrorMessage = "Category not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendField: " + LastErrorMessage);
                    return false;
                }
                // Sending the current field name again keeps that field; its earlier values stay
                // and new ones are appended.
                if (CurrentField == null || CurrentField.Name != field)
                {
                    DataField fld = null;
                    // An existing field is reused as is, keeping its earlier values and its
                    // original AmtFmtIndex.
                    if (CurrentCategory.Fields.TryGetValue(field, out fld))
                    {
                        CurrentField = fld;
                        return true;
                    }
                    else
                    {
                        // A new field records the AmountFormatIndex in effect at the moment it is
                        // created.
                        CurrentField = new DataField { Name = field, AmtFmtIndex = AmountFormatIndex };
                        CurrentCategory.Fields.Add(field, CurrentField);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< SendField ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Handler for a value for the current field.
        /// </summary>
        /// <param name="value">The value to add.</param>
        /// <returns>True if no exception is thrown.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendValue(string value)
        {
            // Appends one value to CurrentField; several calls give the field several values in
            // call order.
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SendValue: " + value);
                currentQueue.checkData.AppendLine(string.Format(appCulture, "SendValue: {0}", value));
                // A category switch clears CurrentField, so a value needs a SendField or
                // SendFieldValue after the latest category change.
                if (CurrentField == null)
                {
                    LastErrorMessage = "Field not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendValue: " + LastErrorMessage);
                    return false;
                }
                // Test to see if the current field is a dynamic picture on stub field                
                if (CurrentCategory.Name == "Logical Fields" && currentQueue.dynPictureFieldsOnStub.Contains(CurrentField.Name, StringComparer.InvariantCultureIgnoreCase))
                {
                    // Values of fields in the "Logical Fields" category whose names appear in
                    // dynPictureFieldsOnStub, compared without regard to case, are also collected
                    // in extFiles; here every such value is added, including empty values and
                    // repeats.
                    currentQueue.extFiles.Add(value);
                }
                // The value is stored on the field whether or not it was also added to extFiles.
                CurrentField.Values.Add(value);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< SendValue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Handler to set a single field value pair.
        /// </summary>
        /// <param name="field">The name of the field.</param>
        /// <param name="value">The value for the field.</param>
        /// <returns>True if no exception is thrown.</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendFieldValue(string field, string value)
        {
            // Selects or creates a field in CurrentCategory and appends one value in a single
            // call, leaving that field current so later SendValue calls add to it.
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture, "SendFieldValue: {0}, {1}", field, value));
                currentQueue.checkData.AppendLine(string.Format(appCulture, "SendFieldValue: {0}, {1}", field, value));
                // Test to see if the current field is a dynamic picture on stub field                
                if (CurrentCategory != null && CurrentCategory.Name == "Logical Fields")
                {
                    // This extFiles step runs before the category check and applies only when the
                    // current category is "Logical Fields". It skips empty values and values
                    // already listed, comparing field names and values without regard to case; for
                    // example "A.png" is not added when "a.png" is already listed.
                    if (!string.IsNullOrEmpty(value) && currentQueue.dynPictureFieldsOnStub.Contains(field, StringComparer.InvariantCultureIgnoreCase))
                    {
                        if (!currentQueue.extFiles.Contains(value, StringComparer.InvariantCultureIgnoreCase))
                        {
                            currentQueue.extFiles.Add(value);
                        }
                    }
                }
                // With no current category nothing is stored; the extFiles step above needs a
                // category as well, so it added nothing either.
                if (CurrentCategory == null)
                {
                    LastErrorMessage = "Category not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendFieldValue: " + LastErrorMessage);
                    return false;
                }
                // Either spelling of the check number field, matched exactly including case, sets
                // CurrentCheck.CheckNum in any category, and the last such value wins. A null
                // CurrentCheck makes this line throw, and the catch returns false.
                if (field == "Check Number") CurrentCheck.CheckNum = value;
                if (field == "Cheque Number") CurrentCheck.CheckNum = value;
                // Same select-or-create as SendField, except that the value is appended in both
                // cases.
                if (CurrentField == null || CurrentField.Name != field)
                {
                    DataField fld = null;
                    if (CurrentCategory.Fields.TryGetValue(field, out fld))
                    {
                        CurrentField = fld;
                    }
                    else
                    {
                        CurrentField = new DataField { Name = field, AmtFmtIndex = AmountFormatIndex };
                        CurrentCategory.Fields.Add(field, CurrentField);
                    }
                }
                // Values are appended, never replaced: sending the same field twice leaves two
                // values on it.
                CurrentField.Values.Add(value);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< SendFieldValue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }
    }
}
