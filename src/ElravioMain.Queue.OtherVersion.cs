/*
 * Prints a queue of check jobs and collects per-check data through a category, field and value
 * call sequence. PrintQueue picks the queue, makes its first job active and chooses among PDF
 * output, a skipped PDF run under automated testing, and a first printing pass, ProcessCheck1.
 * ProcessCheck1 prints each job either by handing a PDF file to PdfFilePrinter or through a
 * PrintDocument wired to the pd_*1 handlers; if NeedOverflowPass is set afterwards, ProcessCheck2
 * restarts from the first job and prints overflow for jobs flagged NeedsOverflow. SendCategory,
 * SendField and SendValue must be called in that order, each narrowing the CurrentCheck,
 * CurrentCategory and CurrentField state that the next one uses, while SendFieldValue combines the
 * last two steps. Failures come back as a false return, in most paths with LastErrorMessage set.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Runtime.ExceptionServices;
using System.Security;

namespace IxriZa
{
    public partial class ElravioMain : System.Windows.Forms.UserControl
    {
        #region Public Interface
        //=================================================================================
        // PrintQueue
        //---------------------------------------------------------------------------------
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool PrintQueue(int queue)
        {
            // Any exception thrown in either printing pass, including one from ProcessCheck2's
            // pd.Print, which has no catch of its own, ends up in the catch below and becomes a
            // false return with LastErrorMessage set.
            try
            {
                // Stays false unless one of the branches below sets it; every branch assigns it
                // before the return.
                bool bResult = false;

                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                // Automated runs log fixed words instead of the date and time, and the closing
                // line below leaves out the duration, so the trace text comes out the same on
                // every run.
                if (AutomatedTesting)
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} start {1} {2}", queue, "Automated", "Testing"));
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} start {1} {2}", queue, DateTime.Now.ToShortDateString(), DateTime.Now.ToLongTimeString()));
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
                // The start time is taken after the banner is written and is subtracted from
                // QueueToTime at the end to give the duration that is logged.
                QueueFromTime = DateTime.Now;

                // An open preview window is closed before a real print begins.
                if (PreviewWindow != null)
                    PreviewWindow.Close();

                // A null result means the queue number is unknown and leads to the "does not
                // exist" branch; a queue with no jobs leads to the "is empty" branch.
                ActiveQueue = GetQueue(queue);
                if (ActiveQueue != null)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue          : " + ActiveQueue.QueueId);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Jobs in queue  : " + ActiveQueue.PrintJobs.Count);
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Checks in queue: " + ActiveQueue.Checks.Count);

                    // Only the first job's flags are read here, so the PrintToPDF setting of job 0
                    // decides how the whole queue is handled.
                    if (ActiveQueue.PrintJobs.Count > 0)
                    {
                        // JobIndex, ActiveJob and NeedOverflowPass must be reset before either
                        // pass runs; ProcessCheck1 reads NeedOverflowPass once its loop ends, so a
                        // flag left over from an earlier queue would start an overflow pass that
                        // was not asked for.
                        JobIndex = 0;
                        ActiveJob = ActiveQueue.PrintJobs[0];
                        NeedOverflowPass = false;

                        // With PrintToPDF set during automated testing, nothing is produced and
                        // the queue still reports success.
                        if (ActiveJob.PrintToPDF && AutomatedTesting)
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Automated testing skipping printing PDF.");
                            bResult = true;
                        }
                        else
                        {
                            // ProcessPDF gives no result, so this path always reports success
                            // unless it throws.
                            if (ActiveJob.PrintToPDF)
                            {
                                ProcessPDF();
                                bResult = true;
                            }
                            else
                                // Check pass (also handles overflow in the same pass)
                                bResult = ProcessCheck1();
                        }
                    }
                    else
                    {
                        // LastErrorMessage holds the reason after a false return; callers of
                        // PrintQueue read it there.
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
                // The end time and duration are computed on every path that reaches this point,
                // including both error branches above.
                QueueToTime = DateTime.Now;
                TimeSpan Duration = QueueToTime - QueueFromTime;
                if (AutomatedTesting)
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} end =================================", queue));
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PrintQueue {0} end ================================= {1}", queue, Duration));
                return bResult;
            }
            catch (Exception Err)
            {
                LastErrorMessage = Err.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< PrintQueue ({0}): {1}", Err.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                return false;
            }
        }
        //---------------------------------------------------------------------------------
        // PrintQueue
        //=================================================================================

        //---------------------------------------------------------------------------------
        // ProcessCheck1
        //=================================================================================
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool ProcessCheck1()
        {
            // Loop for all checks in queue
            while (ActiveJob != null)
            {
                // PDF jobs are sent to the printer by PdfFilePrinter and never go through
                // PrintDocument.
                if (ActiveJob.PrintFromPDF)
                {
                    // Print from PDF file to Printer
                    // This is used for Multiple checks per page with different amounts and spacings
                    // Not handled by current ELRAVIO software
                    if (!bPreview)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterName       : " + ActiveJob.CheckPrinter);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PaperSource       : " + ActiveJob.CheckBin);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFFile           : " + ActiveJob.CheckFileName);
                        // A PrinterSettings object for the named printer is built only so its
                        // PaperSources can be searched for the configured bin.
                        PrinterSettings ps = new PrinterSettings { PrinterName = ActiveJob.CheckPrinter };
                        // This value is used whenever FindBin finds no source with the configured
                        // bin name.
                        int iRawSource = 7; // default to Manual envelope feed

                        // When a source matches, its RawKind replaces the default and is handed to
                        // the PDF printer as the bin number.
                        PaperSource PSource = FindBin(ActiveJob.CheckBin, ps.PaperSources);
                        if (PSource != null)
                            iRawSource = PSource.RawKind;

                        PdfFilePrinter printer = new PdfFilePrinter(PdfPrintPath);

                        // The logged command line is put together here from the same values passed
                        // to Print, so it shows what was asked for, not what PdfFilePrinter
                        // actually ran.
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "PDFPrintCommand          : {0} -printer \"{1}\" -chgbin {2} \"{3}\"", PdfPrintPath, ActiveJob.CheckPrinter, iRawSource, ActiveJob.CheckFileName));
                        // An empty or null result means success; any other text is treated as the
                        // error output.
                        string rslt = printer.Print(ActiveJob.CheckFileName, ActiveJob.CheckPrinter, iRawSource);
                        // A failed PDF print returns false at once without setting
                        // LastErrorMessage, and the jobs after it in the queue are not processed.
                        if (!string.IsNullOrEmpty(rslt))
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, "Result           : " + rslt);
                            return false;
                        }
                        Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "================================================================================");
                    }
                    // Advancing happens here, outside the preview test, so previewed PDF jobs
                    // still move the loop forward.
                    GetNextJobInQueue();
                }
                else
                {
                    // Use PrintDoucment
                    ActiveJob.StartingIndex = 0;
                    // Nothing in this branch moves ActiveJob forward itself; the while loop
                    // depends on work done during pd.Print through the registered handlers to
                    // advance ActiveJob or set it to null.
                    bPreview = false;
                    PrintDocument pd = null;

                    // A new PrintDocument is made for each job and disposed on every exit from
                    // this branch.
                    pd = new PrintDocument();

                    // The controller is set before Print so that pages are spooled through
                    // StandardPrintController instead of whatever controller the document would
                    // fall back to.
                    pd.PrintController = new StandardPrintController();

                    // PrintDocument raises BeginPrint once, then QueryPageSettings and PrintPage
                    // for each page; the pass-one handlers depend on the ActiveJob fields filled
                    // in below, all of which are set before pd.Print is called.
                    pd.PrintPage += new PrintPageEventHandler(this.pd_PrintPage1);
                    pd.QueryPageSettings += new QueryPageSettingsEventHandler(this.pd_QueryPageSettings1);
                    pd.BeginPrint += new PrintEventHandler(this.pd_BeginPrint1);

                    // The printer name has to be set before DefaultPageSettings, PaperSizes and
                    // PaperSources are read, because those properties describe whichever printer
                    // is named.
                    pd.PrinterSettings.PrinterName = ActiveJob.CheckPrinter;
                    // Start Debug
                    if (TraceLevelSwitch.TraceInfo)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Printer");
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterName       : " + pd.PrinterSettings.PrinterName);
                        // The diagnostic block is kept in its own try so that a printer that
                        // cannot report these properties only logs the error; printing goes on,
                        // although LastErrorMessage is left holding that text.
                        try
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Default PaperSize : " + pd.DefaultPageSettings.PaperSize);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterResolution : " + pd.DefaultPageSettings.PrinterResolution);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Landscape         : " + pd.DefaultPageSettings.Landscape.ToString());
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Color             : " + pd.DefaultPageSettings.Color.ToString());
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Margins           : " + pd.DefaultPageSettings.Margins);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Bounds            : " + pd.DefaultPageSettings.Bounds);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintableArea     : " + pd.DefaultPageSettings.PrintableArea);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginX       : " + pd.DefaultPageSettings.HardMarginX);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginY       : " + pd.DefaultPageSettings.HardMarginY);
                            // The measurement graphics gives the printer's resolution and units
                            // and is disposed as soon as the using block ends.
                            using (Graphics g = pd.PrinterSettings.CreateMeasurementGraphics()) // GDI+ graphics for the printer
                            {
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageScale         : " + g.PageScale);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageUnit          : " + g.PageUnit);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiX              : " + g.DpiX);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiY              : " + g.DpiY);
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PixelOffsetMode   : " + g.PixelOffsetMode);
                            }
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                        }
                        catch (Exception Err)
                        {
                            LastErrorMessage = Err.Message;
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< Properties not available for this printer: " + LastErrorMessage);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                        }
                    }
                    // Each verbose listing is turned off completely during automated testing by
                    // the extra condition on every line it writes.
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int iPaperSize = 0; iPaperSize < pd.PrinterSettings.PaperSizes.Count; iPaperSize++)
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PaperSize: " + pd.PrinterSettings.PaperSizes[iPaperSize]);
                        }
                    }

                    // Find check PaperSize

                    ActiveJob.CheckPaperSize = FindSize(ActiveJob.CheckStub, pd.PrinterSettings.PaperSizes);
                    // The system scales the paperheight and width by 100 when filling in the 
                    // PrinterSettings.PaperSizes and then divide it by 100 to get the value in inches.
                    // Due to rounding of the paper size to inches, the ActiveJob.CheckStubHeight and the Height get out of sync.

                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check PaperSize: " + ActiveJob.CheckPaperSize);

                    // Need to check the overflow printer's PaperSize

                    ActiveJob.OverflowPaperSize = ActiveJob.CheckPaperSize;
                    // The overflow size starts out equal to the check size and is looked up again
                    // only when overflow shares this printer and its stub differs in height or
                    // width; for example, an overflow stub with the same width but a different
                    // height gets its own FindSize lookup.
                    if (ActiveJob.SamePrinter)
                    {
                        // When no overflow stub is set, the overflow size stays the same as the
                        // check size; ProcessCheck2 later uses the check stub in its place.
                        if (ActiveJob.OverflowStub != null)
                        {
                            if ((ActiveJob.OverflowStub.Height != ActiveJob.CheckStub.Height) ||
                                (ActiveJob.OverflowStub.Width != ActiveJob.CheckStub.Width))
                            {
                                ActiveJob.OverflowPaperSize = FindSize(ActiveJob.OverflowStub, pd.PrinterSettings.PaperSizes);
                            }
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSize: " + ActiveJob.OverflowPaperSize);
                        }
                    }

                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int iResolution = 0; iResolution < pd.PrinterSettings.PrinterResolutions.Count; iResolution++)
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PrinterResolution: " + pd.PrinterSettings.PrinterResolutions[iResolution]);
                        }
                    }
                    if (TraceLevelSwitch.TraceVerbose)
                    {
                        for (int iPaperSource = 0; iPaperSource < pd.PrinterSettings.PaperSources.Count; iPaperSource++)
                        {
                            PaperSource Source = pd.PrinterSettings.PaperSources[iPaperSource];
                            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(appCulture, "PaperSource: {0}, {1}, {2}", Source.SourceName, Source.RawKind, Source.Kind));
                        }
                    }

                    // Find PaperSource

                    ActiveJob.CheckSource = FindBin(ActiveJob.CheckBin, pd.PrinterSettings.PaperSources);
                    // A null CheckSource does not stop printing; it is only logged, and the job
                    // carries on with that null value.
                    if (ActiveJob.CheckSource != null)
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "Check PaperSource: {0}, {1}, {2}", ActiveJob.CheckSource.SourceName, ActiveJob.CheckSource.RawKind, ActiveJob.CheckSource.Kind));
                    else
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check PaperSource is null: " + ActiveJob.CheckBin);

                    // Need to check the overflow printer PaperSource

                    ActiveJob.OverflowSource = null;
                    // OverflowSource remains null when overflow goes to a different printer, and
                    // ProcessCheck2 resolves it against that printer.
                    if (ActiveJob.SamePrinter)
                    {
                        // When the bin names are equal, the check's source object is reused
                        // instead of searching the list a second time.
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

                    // Check PrinterSettings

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

                    // pd.Print runs the whole job synchronously through the handlers registered
                    // above; the document is disposed afterwards on both the success path and the
                    // exception path.
                    try
                    {
                        pd.Print();
                        pd.Dispose();
                    }
                    catch (Exception Err)
                    {
                        LastErrorMessage = Err.Message;
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< ProcessCheck1 ({0}): {1}", Err.GetType(), LastErrorMessage));
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                        pd.Dispose();
                        // A print exception stops the pass with no further advance, so later jobs
                        // and the overflow pass are not run.
                        return false;

                    }
                }
            }

            // NeedOverflowPass is not set anywhere in this method, so it can only turn true
            // through code that runs during pd.Print; the second pass then starts again from job 0
            // with JobIndex reset to match.
            if (NeedOverflowPass)
            {
                JobIndex = 0;
                ActiveJob = ActiveQueue.PrintJobs[0];
                return ProcessCheck2();
            }
            else
                return true;
        }
        //---------------------------------------------------------------------------------
        // ProcessCheck1
        //=================================================================================

        //---------------------------------------------------------------------------------
        // ProcessCheck2 (For overflow)
        //=================================================================================
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private bool ProcessCheck2()
        {

            // Loop for overflow checks in queue
            while (ActiveJob != null)
            {
                // Jobs that do not need overflow are passed over: GetNextJobInQueue advances and
                // NextJob becomes the active job, so the loop ends once NextJob is null.
                if (!ActiveJob.NeedsOverflow)
                {
                    GetNextJobInQueue();
                    ActiveJob = NextJob;
                    continue;
                }

                // Use PrintDoucment
                PrintDocument pd = null;
                // If no overflow stub was configured, the check stub is used instead, so FindSize
                // below always gets a stub and the overflow page has the same size as the check.
                if (ActiveJob.OverflowStub == null)
                    ActiveJob.OverflowStub = ActiveJob.CheckStub;

                // Apart from using the overflow printer, bin and stub and the pass-two handlers,
                // the setup mirrors the first pass.
                pd = new PrintDocument();

                pd.PrintController = new StandardPrintController();

                pd.PrintPage += new PrintPageEventHandler(this.pd_PrintPage2);
                pd.QueryPageSettings += new QueryPageSettingsEventHandler(this.pd_QueryPageSettings2);
                pd.BeginPrint += new PrintEventHandler(this.pd_BeginPrint2);

                // This is the overflow printer, which may differ from the check printer; all of
                // the size and source lookups below are made against it.
                pd.PrinterSettings.PrinterName = ActiveJob.OverflowPrinter;
                // Start Debug
                if (TraceLevelSwitch.TraceInfo)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow Printer");
                    Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterName       : " + ActiveJob.OverflowPrinter);
                    try
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PaperSize         : " + pd.DefaultPageSettings.PaperSize);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrinterResolution : " + pd.DefaultPageSettings.PrinterResolution);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Landscape         : " + pd.DefaultPageSettings.Landscape.ToString());
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Color             : " + pd.DefaultPageSettings.Color.ToString());
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Margins           : " + pd.DefaultPageSettings.Margins);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Bounds            : " + pd.DefaultPageSettings.Bounds);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintableArea     : " + pd.DefaultPageSettings.PrintableArea);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginX       : " + pd.DefaultPageSettings.HardMarginX);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "HardMarginY       : " + pd.DefaultPageSettings.HardMarginY);
                        using (Graphics g = pd.PrinterSettings.CreateMeasurementGraphics()) // GDI+ graphics for the printer
                        {
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageScale         : " + g.PageScale);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PageUnit          : " + g.PageUnit);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiX              : " + g.DpiX);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "DpiY              : " + g.DpiY);
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PixelOffsetMode   : " + g.PixelOffsetMode);
                        }
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "================================================================================");
                    }
                    catch (Exception Err)
                    {
                        LastErrorMessage = Err.Message;
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< Properties not available for this printer: " + LastErrorMessage);
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                    }
                }
                // Each verbose listing is switched off during automated testing by the extra
                // condition inside its loop.
                if (TraceLevelSwitch.TraceVerbose)
                {
                    for (int iPaperSize = 0; iPaperSize < pd.PrinterSettings.PaperSizes.Count; iPaperSize++)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PaperSize: " + pd.PrinterSettings.PaperSizes[iPaperSize]);
                    }
                }

                // Find overflow PaperSize

                ActiveJob.OverflowPaperSize = FindSize(ActiveJob.OverflowStub, pd.PrinterSettings.PaperSizes);
                // The system scales the paperheight and width by 100 when filling in the 
                // PrinterSettings.PaperSizes and then divide it by 100 to get the value in inches.
                // Due to rounding of the paper size to inches, the ActiveJob.CheckStubHeight and the Height get out of sync.

                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSize: " + ActiveJob.OverflowPaperSize);

                if (TraceLevelSwitch.TraceVerbose)
                {
                    for (int iResolution = 0; iResolution < pd.PrinterSettings.PrinterResolutions.Count; iResolution++)
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, "PrinterResolution: " + pd.PrinterSettings.PrinterResolutions[iResolution]);
                    }
                }
                if (TraceLevelSwitch.TraceVerbose)
                {
                    for (int iPaperSource = 0; iPaperSource < pd.PrinterSettings.PaperSources.Count; iPaperSource++)
                    {
                        PaperSource Source = pd.PrinterSettings.PaperSources[iPaperSource];
                        Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, string.Format(appCulture, "PaperSource: {0}, {1}, {2}", Source.SourceName, Source.RawKind, Source.Kind));
                    }
                }

                // Find PaperSource

                ActiveJob.OverflowSource = FindBin(ActiveJob.OverflowBin, pd.PrinterSettings.PaperSources);
                // A null OverflowSource is only logged and does not stop the job from printing.
                if (TraceLevelSwitch.TraceInfo)
                {
                    if (ActiveJob.OverflowSource != null)
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture, "Overflow PaperSource: {0}, {1}, {2}", ActiveJob.OverflowSource.SourceName, ActiveJob.OverflowSource.RawKind, ActiveJob.OverflowSource.Kind));
                    else
                        Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSource is null: " + ActiveJob.OverflowBin);

                }
                // As in the first pass, ActiveJob is not advanced here after printing, so the loop
                // depends on the pass-two handlers to move it forward.
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "================================================================================");

                // Check PrinterSettings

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

                // The finally block disposes the document, but the exception itself is left to
                // travel up to PrintQueue's catch.
                try { pd.Print(); }
                finally { pd.Dispose(); }
            }
            // Reached only once ActiveJob becomes null, meaning every job in the queue has been
            // visited.
            return true;

        }
        //---------------------------------------------------------------------------------
        // ProcessCheck2 (For overflow)
        //=================================================================================

        //---------------------------------------------------------------------------------
        // SendCategory
        //=================================================================================
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendCategory(string category)
        {
            // The Send methods share CurrentCheck, CurrentCategory and CurrentField; each call
            // narrows the selection that the next call depends on.
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SendCategory: " + category);

                // Each call is written to the queue's checkData log before it is validated, so
                // calls that fail are recorded as well.
                currentQueue.checkData.AppendLine(String.Format(appCulture, "SendCategory: {0}", category));

                // The check has to be set up before any category can be chosen; here the failure
                // is not traced, it is only stored in LastErrorMessage.
                if (this.CurrentCheck == null)
                {
                    LastErrorMessage = "CurrentCheck is null";
                    return false;
                }

                // Sending the same category name again leaves both the category and the current
                // field as they are; a different name clears CurrentField, so SendValue fails
                // until a field in the new category is chosen.
                if (this.CurrentCategory == null ||
                    this.CurrentCategory.Name != category)
                {
                    this.CurrentField = null;
                    DataCategory dataCategoryInCheck;
                    // A category name that already exists on the check is reused, so categories
                    // stay unique per check; the first time a name is seen, an empty category is
                    // created and added under that name.
                    if (this.CurrentCheck.Categories.TryGetValue(category, out dataCategoryInCheck))
                    {
                        this.CurrentCategory = dataCategoryInCheck;
                    }
                    else
                    {
                        this.CurrentCategory = new DataCategory { Name = category };
                        this.CurrentCheck.Categories.Add(category, this.CurrentCategory);
                    }
                }
                return true;
            }
            catch (Exception Err)
            {
                LastErrorMessage = Err.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< SendCategory ({0}): {1}", Err.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                return false;
            }
        }
        //---------------------------------------------------------------------------------
        // SendCategory
        //=================================================================================


        //---------------------------------------------------------------------------------
        // SendField
        //=================================================================================
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendField(string field)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SendField: " + field);

                currentQueue.checkData.AppendLine(String.Format(appCulture, "SendField: {0}", field));

                // SendField fails until SendCategory has succeeded at least once.
                if (this.CurrentCategory == null)
                {
                    LastErrorMessage = "Category not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendField: " + LastErrorMessage);
                    return false;
                }

                // Selecting the current field again changes nothing, so its values and format
                // index are kept.
                if (this.CurrentField == null ||
                    this.CurrentField.Name != field)
                {
                    DataField dataFieldInCategory;
                    if (this.CurrentCategory.Fields.TryGetValue(field, out dataFieldInCategory))
                    {
                        // The existing field keeps the AmtFmtIndex it was given when it was
                        // created, even if AmountFormatIndex has since changed.
                        this.CurrentField = dataFieldInCategory;
                        return true;
                    }
                    // A new field takes a snapshot of AmountFormatIndex as it stands right now, so
                    // that index must be set before the field is first sent.
                    this.CurrentField = new DataField { Name = field, AmtFmtIndex = this.AmountFormatIndex };
                    this.CurrentCategory.Fields.Add(field, this.CurrentField);
                }
                return true;
            }
            catch (Exception Err)
            {
                LastErrorMessage = Err.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< SendField ({0}): {1}", Err.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                return false;
            }
        }
        //---------------------------------------------------------------------------------
        // SendField
        //=================================================================================

        //---------------------------------------------------------------------------------
        // SendValue
        //=================================================================================
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendValue(string value)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SendValue: " + value);

                currentQueue.checkData.AppendLine(String.Format(appCulture, "SendValue: {0}", value));

                // A field has to be chosen through SendField or SendFieldValue first; a failed
                // SendValue still appears in checkData.
                if (this.CurrentField == null)
                {
                    LastErrorMessage = "Field not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendValue: " + LastErrorMessage);
                    return false;
                }

                // Values of fields listed in dynPictureFieldsOnStub under the "Logical Fields"
                // category are also collected into extFiles; here they are added without any check
                // for empty or duplicate values.
                if ((this.CurrentCategory.Name == "Logical Fields"))
                {
                    if (currentQueue.dynPictureFieldsOnStub.Contains(CurrentField.Name))
                    {
                        currentQueue.extFiles.Add(value);
                    }
                }

                // Values build up in a list, so calling SendValue three times on the same field
                // leaves three entries, in the order they were sent.
                this.CurrentField.Values.Add(value);
                return true;
            }
            catch (Exception Err)
            {
                LastErrorMessage = Err.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< SendValue ({0}): {1}", Err.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                return false;
            }
        }
        //---------------------------------------------------------------------------------
        // SendValue
        //=================================================================================


        //---------------------------------------------------------------------------------
        // SendFieldValue
        //=================================================================================
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendFieldValue(string field, string value)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, String.Format(appCulture, "SendFieldValue: {0}, {1}", field, value));

                currentQueue.checkData.AppendLine(String.Format(appCulture, "SendFieldValue: {0}, {1}", field, value));

                // The extFiles step runs before the category check, and only for non-empty values
                // that are not already in the list; for example, sending the same path twice adds
                // it only once.
                if (this.CurrentCategory != null && this.CurrentCategory.Name == "Logical Fields")
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        if (currentQueue.dynPictureFieldsOnStub.Contains(field))
                        {
                            if (!currentQueue.extFiles.Contains(value))
                            {
                                currentQueue.extFiles.Add(value);
                            }
                        }
                    }
                }

                // Since the Logical Fields test above requires a non-null category, nothing is
                // added to extFiles when this check fails.
                if (this.CurrentCategory == null)
                {
                    LastErrorMessage = "Category not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendFieldValue: " + LastErrorMessage);
                    return false;
                }

                // In case it has not already been set
                if (field == "Check Number") this.CurrentCheck.CheckNum = value;
                if (field == "Cheque Number") this.CurrentCheck.CheckNum = value;

                // Unlike SendField, this method always goes on to add the value, and it leaves the
                // chosen field current, so later SendValue calls add to the same field.
                if (this.CurrentField == null ||
                    this.CurrentField.Name != field)
                {
                    DataField dataFieldInCategory;
                    if (this.CurrentCategory.Fields.TryGetValue(field, out dataFieldInCategory))
                    {
                        this.CurrentField = dataFieldInCategory;
                    }
                    else
                    {
                        this.CurrentField = new DataField { Name = field, AmtFmtIndex = this.AmountFormatIndex };
                        this.CurrentCategory.Fields.Add(field, this.CurrentField);
                    }
                }

                // Repeated calls with the same field build up a list of values rather than
                // replacing the previous one.
                this.CurrentField.Values.Add(value);
                return true;
            }
            catch (Exception Err)
            {
                LastErrorMessage = Err.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture, ">>>ERROR<<< SendFieldValue ({0}): {1}", Err.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, Err.StackTrace);
                return false;
            }
        }
        //---------------------------------------------------------------------------------
        // SendFieldValue
        //=================================================================================
        #endregion
    }
}
