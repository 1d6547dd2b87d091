/*
 * Records check data that the calling accounting system sends (dates and currency formats), drives
 * the two-pass printing of checks and their overflow pages through PrintDocument event handlers,
 * draws single preview pages, and maps System.Drawing types to their PdfSharp equivalents. The
 * Send methods write into CurrentField and CurrentCategory, and they also log each call in
 * currentQueue.checkData. During printing, pd_PrintPage1 works through ActiveQueue.PrintJobs in
 * order, using JobIndex, ActiveJob and NextJob as a cursor. It prints check pages and any overflow
 * that can go to the same printer. It sets NeedOverflowPass when the overflow has to go to a
 * different printer. pd_PrintPage2 then prints only the jobs still marked NeedsOverflow. Before
 * each page, the QueryPageSettings handlers pick the paper size and tray from the flags that the
 * page handlers set on the previous page.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Linq;
using Ionic.Zip;                        // Used for DotNetZip functions.
using PdfSharp.Drawing;

namespace IxriZa
{
    public partial class ElravioMain : IDisposable
    {
        /// <summary>
        /// Stores one date on CurrentField, which an earlier call must already have selected, and
        /// sets the field's data type to DataDate. Returns false on a missing field or on any
        /// exception, with the message left in LastErrorMessage.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendDateValue(string month, string day, string year)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture,
                    "SendDateValue: {0}/{1}/{2}", month, day, year));
                // The call is logged in checkData before any validation, so rejected calls are
                // recorded as well. If currentQueue is null, the exception is caught below and the
                // method returns false.
                currentQueue.checkData.AppendLine(string.Format(appCulture,
                    "SendDateValue: {0}/{1}/{2}", month, day, year));
                // The field must be set first.
                if (CurrentField == null)
                {
                    // A caller can read this message after a false return.
                    LastErrorMessage = "Field not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendDateValue: " + LastErrorMessage);
                    return false;
                }
                DataDate dValue = new DataDate();

                // IntParse gives 0 for text that is not a number. Its result is checked only for
                // its range, and the month is then forced to a sentinel rather than rejected.
                dValue.Month = IntParse(month);
                if (dValue.Month < 1)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError,
                        string.Format(appCulture, ">>>ERROR<<< SendDateValue: Month is < 1 ({0})", month));
                    // Any month below 1 becomes 0. For example, "-3" and a month that parses to 0
                    // both end up stored as 0.
                    dValue.Month = 0;
                }
                if (dValue.Month > 12)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError,
                        string.Format(appCulture, ">>>ERROR<<< SendDateValue: Month is > 12 ({0})", month));
                    // Any month above 12 becomes 13, so a stored month is always between 0 and 13.
                    // Day and year are stored with no range check.
                    dValue.Month = 13;
                }

                dValue.Day = IntParse(day);
                dValue.Year = IntParse(year);
                // Values is appended to, never replaced, so repeated calls on the same field build
                // up a list of dates in the order they were sent.
                CurrentField.Values.Add(dValue.ToString());
                CurrentField.dataType = typeof(DataDate);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture,
                    ">>>ERROR<<< SendDateValue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Like SendDateValue, but it first selects the named field in CurrentCategory, creating
        /// that field if it is missing. A category must already be set, or the call fails with
        /// "Category not set".
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendFieldDateValue(string field, string month, string day, string year)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture,
                    "SendFieldDateValue: {0}, {1}/{2}/{3}", field, month, day, year));
                // As in SendDateValue, the call is logged before the category check, so failed
                // calls are also recorded.
                currentQueue.checkData.AppendLine(string.Format(appCulture,
                    "SendFieldDateValue: {0}, {1}/{2}/{3}", field, month, day, year));
                // The category must be set first.
                if (CurrentCategory == null)
                {
                    LastErrorMessage = "Category not set";
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendFieldDateValue: " + LastErrorMessage);
                    return false;
                }
                // The lookup is skipped when the field is already current, so consecutive values
                // for the same field skip the dictionary lookup.
                if (CurrentField == null || CurrentField.Name != field)
                {
                    DataField cField;
                    // An existing field keeps its own AmtFmtIndex. Only fields created here take
                    // the format index that is active right now.
                    if (CurrentCategory.Fields.TryGetValue(field, out cField))
                    {
                        CurrentField = cField;
                    }
                    else
                    {
                        CurrentField = new DataField();
                        CurrentField.Name = field;
                        // The new field is tied to the most recent format sent through
                        // SendAmountFormat. A later SendAmountFormat call does not change a field
                        // that already exists.
                        CurrentField.AmtFmtIndex = AmountFormatIndex;
                        CurrentCategory.Fields.Add(field, CurrentField);
                    }
                }
                DataDate dValue = new DataDate();

                // Day and Year are parsed first, so the sum test below sees all three parts.
                dValue.Day = IntParse(day);
                dValue.Year = IntParse(year);
                dValue.Month = IntParse(month);
                if (dValue.Month < 1)
                {
                    // Avoid "You gave us a bogus date" if field is empty
                    if ((TraceLevelSwitch.TraceError) && (dValue.Year + dValue.Month + dValue.Day != 0))
                    {
                        Trace.WriteLineIf(TraceLevelSwitch.TraceError,
                            string.Format(appCulture, ">>>ERROR<<< SendFieldDateValue: Month is < 1 ({0})", month));
                    }
                    // The 0 sentinel is stored whether or not an error was traced, so an empty
                    // month and a bad month look the same in Values.
                    dValue.Month = 0;
                }
                if (dValue.Month > 12)
                {
                    Trace.WriteLineIf(TraceLevelSwitch.TraceError,
                        string.Format(appCulture, ">>>ERROR<<< SendFieldDateValue: Month is > 12 ({0})", month));
                    dValue.Month = 13;
                }

                CurrentField.Values.Add(dValue.ToString());
                CurrentField.dataType = typeof(DataDate);
                return true;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture,
                    ">>>ERROR<<< SendFieldDateValue ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Adds a new currency format to AmountFormats and makes it the active one. Every argument
        /// is copied exactly as given, with no validation. A negative decimalPlaces or empty
        /// symbols are stored unchanged.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendAmountFormat(string currencySymbol, bool currencySymbolBeforeAmount,
            bool currencySymbolSpace, int decimalPlaces, string decimalSymbol, string thousandsSymbol,
            string negationSymbol, bool negativeBeforeAmount, bool negativeBeforeCurrency)
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture, "SendAmountFormat: {0}, {1}, {2}",
                        currencySymbol, currencySymbolBeforeAmount, currencySymbolSpace));
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture, "                : {0}, {1}, {2}",
                        decimalPlaces, decimalSymbol, thousandsSymbol));
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture, "                : {0}, {1}, {2}",
                    negationSymbol, negativeBeforeAmount, negativeBeforeCurrency));
                currentQueue.checkData.AppendLine(string.Format(appCulture, "SendAmountFormat: {0}, {1}, {2}",
                    currencySymbol, currencySymbolBeforeAmount, currencySymbolSpace));
                currentQueue.checkData.AppendLine(string.Format(appCulture, "                : {0}, {1}, {2}",
                    decimalPlaces, decimalSymbol, thousandsSymbol));
                currentQueue.checkData.AppendLine(string.Format(appCulture, "                : {0}, {1}, {2}",
                    negationSymbol, negativeBeforeAmount, negativeBeforeCurrency));
                // A new object is built on every call, so sending the same settings twice adds two
                // list entries. Fields created earlier keep pointing at their old index.
                AmountFormat amtFmt = new AmountFormat();
                amtFmt.CurrencySymbol = currencySymbol;
                amtFmt.CurrencySymbolBeforeAmount = currencySymbolBeforeAmount;
                amtFmt.CurrencySymbolSpace = currencySymbolSpace;
                amtFmt.DecimalPlaces = decimalPlaces;
                amtFmt.DecimalSymbol = decimalSymbol;
                amtFmt.ThousandsSymbol = thousandsSymbol;
                amtFmt.NegationSymbol = negationSymbol;
                amtFmt.NegativeBeforeAmount = negativeBeforeAmount;
                amtFmt.NegativeBeforeCurrency = negativeBeforeCurrency;
                AmountFormats.Add(amtFmt);
                // The newest format is always the active one. For example, after the third
                // successful call AmountFormats.Count is 3 and AmountFormatIndex becomes 2.
                AmountFormatIndex = AmountFormats.Count - 1;
                return true;
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, string.Format(appCulture,
                    ">>>ERROR<<< SendAmountFormat ({0}): {1}", ex.GetType(), LastErrorMessage));
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Fires once when the first print pass starts. It only writes a trace line.
        /// </summary>
        private void pd_BeginPrint1(object sender, PrintEventArgs ev)
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_BeginPrint1: ");
        }

        /// <summary>
        /// Runs before every page of the first pass. It reads ActiveJob.IsOverflow, which
        /// pd_PrintPage1 set while printing the previous page, to choose between the check paper
        /// and tray and the overflow paper and tray.
        /// </summary>
        private void pd_QueryPageSettings1(object sender, QueryPageSettingsEventArgs ev)
        // Assign the paper size and source of the check or the overflow page.
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Default PaperSize1: " + ev.PageSettings.PaperSize);
            if ((TraceLevelSwitch.TraceVerbose) && (ev.PageSettings.PaperSource.Kind == 0))
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Default PaperSource1 is 0");
            else
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose,
                    string.Format(appCulture, "Default PaperSource1: {0}, {1}, {2}", ev.PageSettings.PaperSource.SourceName,
                    ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
            // The trace lines above only log the printer's defaults. Whatever size and source the
            // page had before are always overwritten here.
            if (ActiveJob.IsOverflow)
            {
                ev.PageSettings.PaperSize = ActiveJob.OverflowPaperSize;
                ev.PageSettings.PaperSource = ActiveJob.OverflowSource;
            }
            else
            {
                ev.PageSettings.PaperSize = ActiveJob.CheckPaperSize;
                ev.PageSettings.PaperSource = ActiveJob.CheckSource;
            }
        }

        private void pd_BeginPrint2(object sender, PrintEventArgs ev)
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_BeginPrint2: ");
        }

        /// <summary>
        /// Runs before every page of the second pass. No check pages are printed in this pass.
        /// </summary>
        private void pd_QueryPageSettings2(object sender, QueryPageSettingsEventArgs ev)
        // The overflow pass always uses the overflow paper size and source.
        {
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Default PaperSize2: " + ev.PageSettings.PaperSize);
            if ((TraceLevelSwitch.TraceVerbose) && (ev.PageSettings.PaperSource.Kind == 0))
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Default PaperSource2 is 0");
            else
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose,
                    string.Format(appCulture, "Default PaperSource2: {0}, {1}, {2}", ev.PageSettings.PaperSource.SourceName,
                    ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
            // If FindBin found no tray for the job, OverflowSource is null, and null is what gets
            // assigned here.
            ev.PageSettings.PaperSize = ActiveJob.OverflowPaperSize;
            ev.PageSettings.PaperSource = ActiveJob.OverflowSource;
        }

        /// <summary>
        /// First-pass page handler. Each call draws one page for ActiveJob, then decides whether
        /// the next page is this job's overflow, the next job in the queue, or the end of the pass.
        /// Exceptions are traced and swallowed, so an error does not stop PrintDocument, and
        /// HasMorePages keeps whatever value it had when the error occurred.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void pd_PrintPage1(object sender, PrintPageEventArgs ev)
        // Print the each page of the first job and determine what follows - are the subsequent jobs still in the queue?
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_PrintPage1: =================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "CheckId      : " + ActiveJob.CheckId);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SamePrinter  : " + ActiveJob.SamePrinter);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SameBin      : " + ActiveJob.SameBin);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "NeedOverflow : " + ActiveJob.NeedsOverflow);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "IsOverflow   : " + ActiveJob.IsOverflow);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "IsCopy       : " + ActiveJob.IsCopy);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "JobIndex     : " + JobIndex);
                // DrawPage draws on the shared gPage field, so it must be set to this page's
                // Graphics before drawing.
                this.gPage = ev.Graphics;
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Assigned PaperSize1: " + ev.PageSettings.PaperSize);
                if ((TraceLevelSwitch.TraceVerbose) && (ev.PageSettings.PaperSource.Kind == 0))
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Assigned PaperSource1 is 0");
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose,
                        string.Format(appCulture, "Assigned PaperSource1: {0}, {1}, {2}", ev.PageSettings.PaperSource.SourceName,
                        ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));

                // SamePrinter means the overflow pages can go to the printer that prints the
                // checks. In that case check and overflow pages are interleaved in this single
                // pass.
                if (ActiveJob.SamePrinter)      // Print jobs until they're done (all pages), or they need Overflow information
                {
                    // IsOverflow tells DrawPage whether to lay out a check page or a continuation
                    // page. DrawPage sets NeedsOverflow when stub data is left over.
                    DrawPage(ActiveJob.IsOverflow);
                    if (ActiveJob.NeedsOverflow)
                    {
                        // Asking for another page makes PrintDocument raise QueryPageSettings
                        // again, and pd_QueryPageSettings1 will now see IsOverflow as true and
                        // switch to the overflow paper.
                        ev.HasMorePages = true;
                        // StartingIndex is where the next page resumes in the stub data. For
                        // example, with StartingIndex 0 and OverflowSize 12, the overflow page
                        // starts at item 12.
                        ActiveJob.StartingIndex += ActiveJob.CurrentStub.OverflowSize;      // Skip the data already printed on the stub
                        // Setting IsOverflow and clearing NeedsOverflow ends this step. If
                        // DrawPage finds still more data on the overflow page, it can set
                        // NeedsOverflow again, and the job gets another overflow page.
                        ActiveJob.IsOverflow = true;
                        ActiveJob.NeedsOverflow = false;
                    }
                    else
                    {
                        GetNextJob1(ev);
                    }
                }
                else
                {
                    // When the printers differ, only the check page is printed in this pass, so
                    // IsOverflow is ignored.
                    DrawPage(false);
                    if (ActiveJob.NeedsOverflow)
                    {
                        // NeedsOverflow is not cleared here. pd_PrintPage2 relies on that flag to
                        // pick this job out of the queue in the second pass.
                        NeedOverflowPass = true;     // The overflow is printed in a second pass on the other printer.
                        ActiveJob.StartingIndex += ActiveJob.CurrentStub.OverflowSize;      // Skip the data already printed on the stub
                    }
                    // The queue moves on whether or not this job has overflow. Its overflow waits
                    // for the second pass.
                    GetNextJob1(ev);
                }
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage HasMorePages: " + ev.HasMorePages);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "End PrintPage PaperSize1: " + ev.PageSettings.PaperSize);
                if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0)
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage PaperSource1 is 0");
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose,
                        string.Format(appCulture, "End PrintPage PaperSource1: {0}, {1}, {2}", ev.PageSettings.PaperSource.SourceName,
                        ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< DrawPage: " + ex.Message);
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves ActiveJob to the next job in the queue. The pass continues only if the next job
        /// prints on the same printer and neither job goes to PDF. When the pass continues, the
        /// next job's paper sizes and trays are resolved before its first QueryPageSettings event.
        /// </summary>
        private void GetNextJob1(PrintPageEventArgs ev)
        // Determine the next job in the queue and set its paper sizes and sources, so printing
        // goes on until the jobs run out or need a different printer.
        {
            // This advances JobIndex. When the pass stops because of a printer change, JobIndex
            // and ActiveJob are still left on the next job, so a later pass starts there.
            GetNextJobInQueue();
            if (NextJob == null)
            {     // Done for printing - The printer cycle is over.
                ev.HasMorePages = false;
            }
            else
            {   // More Jobs Available, see if they can be printed now.
                // Each job's stub data starts at item 0 on its check page.
                NextJob.StartingIndex = 0;
                NextJob.IsOverflow = false;
                // Jobs that print from PDF end this pass, and the next job is not prepared here.
                if (NextJob.PrintFromPDF)
                {
                    // Done for printing - The printer cycle is over.
                    ev.HasMorePages = false;
                }
                else if (ActiveJob.CheckPrinter == NextJob.CheckPrinter)
                {         // Printers are identical so paper size should be the same
                    // Check File Name Reset Sizes if the same file is to be used...
                    if (ActiveJob.CheckFileName == NextJob.CheckFileName)
                    {
                        // The same check file on the same printer gives the same paper size, so
                        // the size search is skipped.
                        NextJob.CheckPaperSize = ActiveJob.CheckPaperSize; // Because File is the same ...
                    }
                    else
                    {
                        // The size is looked up on the printer that is being used for this pass.
                        NextJob.CheckPaperSize = FindSize(NextJob.CheckStub, ev.PageSettings.PrinterSettings.PaperSizes);
                    }
                    // Overflow File Reset Sizes if the same file is to be used
                    if (NextJob.SamePrinter)
                    {
                        // Overflow paper is resolved only when the overflow prints on this
                        // printer. Otherwise the second pass resolves it.
                        if (ActiveJob.OverflowFileName == NextJob.OverflowFileName)
                        {
                            NextJob.OverflowPaperSize = ActiveJob.OverflowPaperSize; // Because File is the same ...
                        }
                        else
                        {
                            // A job that has no overflow stub keeps whatever OverflowPaperSize it
                            // already had.
                            if (NextJob.OverflowStub != null)
                            {
                                NextJob.OverflowPaperSize = FindSize(NextJob.OverflowStub, ev.PageSettings.PrinterSettings.PaperSizes);
                            }
                        }
                    }
                    // Equal bin names reuse the PaperSource that was already resolved. This avoids
                    // calling FindBin and avoids losing a tray that was found earlier.
                    if (ActiveJob.CheckBin == NextJob.CheckBin)
                    {
                        NextJob.CheckSource = ActiveJob.CheckSource;
                    }
                    else
                    {
                        // FindBin returns null when no tray matches. The null is stored and
                        // traced, and it reaches the page settings later.
                        NextJob.CheckSource = FindBin(NextJob.CheckBin, ev.PageSettings.PrinterSettings.PaperSources);
                        if (TraceLevelSwitch.TraceInfo)
                            if (NextJob.CheckSource != null)
                                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture,
                                    "Set Check PaperSource : {0}, {1}, {2}",
                            NextJob.CheckSource.SourceName, NextJob.CheckSource.RawKind, NextJob.CheckSource.Kind));
                            else
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check PaperSource is null: " + NextJob.CheckBin);
                    }
                    // The overflow tray is resolved even when the overflow goes to another
                    // printer, because it is matched against this printer's tray list.
                    if (ActiveJob.OverflowBin == NextJob.OverflowBin)
                    {
                        NextJob.OverflowSource = ActiveJob.OverflowSource;
                    }
                    else
                    {
                        NextJob.OverflowSource = FindBin(NextJob.OverflowBin, ev.PageSettings.PrinterSettings.PaperSources);
                        if (TraceLevelSwitch.TraceInfo)
                            if (NextJob.OverflowSource != null)
                                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture,
                                    "Set Overflow PaperSource : {0}, {1}, {2}",
                            NextJob.OverflowSource.SourceName, NextJob.OverflowSource.RawKind, NextJob.OverflowSource.Kind));
                            else
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSource is null: " + NextJob.OverflowBin);
                    }
                    // The pass continues only if the finished job was not going to PDF. The check
                    // here reads ActiveJob, which at this point is still the job that just
                    // finished.
                    ev.HasMorePages = !ActiveJob.PrintToPDF; // Ready for new jobs
                }
                else
                { // We have to Print the First Pass through the Queue Before Doing Anything Else
                    // Done for printing - The printer cycle is over.
                    ev.HasMorePages = false;
                }
            }
            // Set PrintJob for Next Page up one notch
            ActiveJob = NextJob;
        }

        /// <summary>
        /// Advances JobIndex by one and loads that job into NextJob. At the end of the queue it
        /// sets NextJob to null and leaves JobIndex unchanged, so calling it again keeps returning
        /// null.
        /// </summary>
        private void GetNextJobInQueue()
        {
            // For example, with 3 jobs, JobIndex 1 moves to 2, and JobIndex 2 gives null.
            if (JobIndex < (ActiveQueue.PrintJobs.Count - 1))
            {
                JobIndex++;
                NextJob = ActiveQueue.PrintJobs[JobIndex];
            }
            else
            {
                NextJob = null;
            }

        }

        /// <summary>
        /// Second-pass page handler. It prints only overflow pages, for jobs whose overflow could
        /// not share the check printer. It uses the same StartingIndex and NeedsOverflow steps as
        /// the first pass, and exceptions are traced and swallowed in the same way.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void pd_PrintPage2(object sender, PrintPageEventArgs ev)
        // Print the each page of the second job and determine what follows - are the subsequent jobs still in the queue?
        {
            try
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_PrintPage2: =================================");
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "CheckId      : " + ActiveJob.CheckId);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "IsCopy       : " + ActiveJob.IsCopy);
                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "JobIndex     : " + JobIndex);
                this.gPage = ev.Graphics;
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Assigned PaperSize2: " + ev.PageSettings.PaperSize);
                if ((TraceLevelSwitch.TraceVerbose) && (ev.PageSettings.PaperSource.Kind == 0))
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Assigned PaperSource2 is 0");
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose,
                        string.Format(appCulture, "Assigned PaperSource2: {0}, {1}, {2}", ev.PageSettings.PaperSource.SourceName,
                        ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));

                // Every page in this pass is drawn as an overflow page. StartingIndex was already
                // advanced past the stub data during the first pass.
                DrawPage(true);
                // DrawPage sets this flag again when more data remains than fits on one overflow
                // page, which produces further pages for the same job.
                if (ActiveJob.NeedsOverflow)
                {
                    ev.HasMorePages = true;
                    // For example, if the stub holds 12 items, the first overflow page starts at
                    // 12. If that page holds 12 as well, the next one starts at 24.
                    ActiveJob.StartingIndex += ActiveJob.CurrentStub.OverflowSize;      // Skip the data already printed on the stub
                    ActiveJob.IsOverflow = true;
                    ActiveJob.NeedsOverflow = false;
                }
                else
                {
                    GetNextJob2(ev);
                }

                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage HasMorePages: " + ev.HasMorePages);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "End PrintPage PaperSize2: " + ev.PageSettings.PaperSize);
                if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0)
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage PaperSource2 is 0");
                else
                    Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose,
                        string.Format(appCulture, "End PrintPage PaperSource2: {0}, {1}, {2}", ev.PageSettings.PaperSource.SourceName,
                        ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< pd_PrintPage2: " + ex.Message);
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
            }
        }

        /// <summary>
        /// Skips every remaining job that is not marked NeedsOverflow. The pass continues only when
        /// the next flagged job uses the same overflow printer. The flagged job's overflow paper
        /// and tray are resolved against this printer before the job becomes ActiveJob.
        /// </summary>
        private void GetNextJob2(PrintPageEventArgs ev)
        {
            GetNextJobInQueue();
            // Jobs with no pending overflow are passed over, so the second pass never prints check
            // pages.
            while (NextJob != null)
            {
                if (NextJob.NeedsOverflow)
                    break;
                GetNextJobInQueue();
            }
            if (NextJob == null)
            {     // Done for printing - The printer cycle is over.
                ev.HasMorePages = false;
            }
            else
            {   // More Jobs Available, see if they can be printed now.
                // A flagged job on a different overflow printer stops this pass, and it is still
                // left in place as ActiveJob.
                if (ActiveJob.OverflowPrinter == NextJob.OverflowPrinter)
                {           // And There's An Overflow
                    // Same File Reused - sizes don't change.
                    if (ReferenceEquals(ActiveJob.OverflowStub, NextJob.OverflowStub))
                    {
                        // This compares stub objects, not file names. Only the very same StubFile
                        // instance is taken to mean the same size.
                        NextJob.OverflowPaperSize = ActiveJob.OverflowPaperSize; // Because File is the same ...
                    }
                    else
                    {
                        // If the next job has no overflow stub of its own, the size is taken from
                        // the active job's stub instead.
                        NextJob.OverflowPaperSize = FindSize(
                            NextJob.OverflowStub ?? ActiveJob.OverflowStub, ev.PageSettings.PrinterSettings.PaperSizes);
                    }
                    // Matching bin names reuse the PaperSource that is already resolved, as in
                    // GetNextJob1.
                    if (ActiveJob.OverflowBin == NextJob.OverflowBin)
                    {
                        NextJob.OverflowSource = ActiveJob.OverflowSource;
                    }
                    else
                    {
                        NextJob.OverflowSource = FindBin(NextJob.OverflowBin, ev.PageSettings.PrinterSettings.PaperSources);
                        if (TraceLevelSwitch.TraceInfo)
                            if (NextJob.OverflowSource != null)
                                Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, string.Format(appCulture,
                                    "Set Overflow PaperSource : {0}, {1}, {2}", NextJob.OverflowSource.SourceName,
                                    NextJob.OverflowSource.RawKind, NextJob.OverflowSource.Kind));
                            else
                                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSource is null: " + NextJob.OverflowBin);
                    }
                    // The check reads ActiveJob before it is replaced, so PDF output from the job
                    // just finished ends the pass.
                    ev.HasMorePages = !ActiveJob.PrintToPDF;
                }
                else
                {
                    // Done for printing - The printer cycle is over.
                    ev.HasMorePages = false;
                }
            }
            // This is null when the queue is exhausted.
            ActiveJob = NextJob;
        }

        /// <summary>
        /// Finds the printer paper size whose height and width both equal the stub's dimensions, so
        /// the stub's values must use the PaperSize units of hundredths of an inch. If nothing
        /// matches, it builds a new PaperSize with those dimensions.
        /// </summary>
        private PaperSize FindSize(StubFile stub, PrinterSettings.PaperSizeCollection PZ)
        {
            PaperSize foundSize = null;
            // The first exact match in collection order wins. No tolerance is allowed, so a size
            // that differs by 1 unit does not match.
            for (int i = 0; i < PZ.Count; i++)
            {
                PaperSize pz = PZ[i];
                // we're looking for the size. Safe assignments...
                if (pz.Height == stub.Height && pz.Width == stub.Width)
                {
                    foundSize = pz;
                    break;
                }
            }
            // The size built here is returned without being added to the printer's collection.
            if (foundSize == null)
            {
                // We don't have this size, we need to sanitize it.
                foundSize = new PaperSize
                {
                    Height = stub.Height,
                    Width = stub.Width,
                };
            }
            return foundSize;
        }

        /// <summary>
        /// Returns the printer's tray whose SourceName equals the bin name, or null if there is
        /// none. The name first goes through GPNamedPrinterBin, so an encoded RawKind name can
        /// still match.
        /// </summary>
        private PaperSource FindBin(string binname, PrinterSettings.PaperSourceCollection PS)
        {
            PaperSource foundBinSource = null;
            string sourceName = GPNamedPrinterBin(binname, PS);
            for (int i = 0; i < PS.Count; i++)
            {
                PaperSource ps = PS[i];
                // The comparison is an ordinal, case-sensitive string match, and the first match
                // is used.
                if (ps.SourceName == sourceName)
                {
                    foundBinSource = ps;
                    break;
                }
            }
            return foundBinSource;
        }

        /// <summary>
        /// Turns a specially formed 15-character bin name into the SourceName of the tray with the
        /// encoded RawKind. Any other input, or an encoding that finds no tray, is returned
        /// unchanged.
        /// </summary>
        private string GPNamedPrinterBin(string sin, PrinterSettings.PaperSourceCollection PS)
        {
            string sout = sin;          // the default
            // Only names exactly 15 characters long are examined: the 11-character marker prefix
            // and then two 2-character parts.
            if (sin.Length == 15)
            {
                // "!^@&BIN#*$(XXYY" XX/YY the number?
                if (sin.Substring(0, 11) == "!^@&BIN#*$(")
                {
                    // A result of -1 from Hex2I makes the whole input be returned as it was given.
                    int lowByte = Hex2I(sin.Substring(11, 2));
                    if (lowByte == -1) return sin;
                    int highByte = Hex2I(sin.Substring(13, 2));
                    if (highByte == -1) return sin;
                    // The second part is the high byte and the first is the low byte. For example,
                    // parts giving 1 and 2 make 2 * 256 + 1 = 513.
                    int Source_RawKind = highByte * 256 + lowByte;
                    for (int i = 0; i < PS.Count; i++)
                    {
                        // The first tray in the collection with that RawKind wins.
                        if (Source_RawKind == PS[i].RawKind)
                        {
                            sout = PS[i].SourceName;
                            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture,
                                    "Named Printer BinName changed: {0}, {1}", sin, sout));
                            break;
                        }
                    }
                }
            }
            // When no tray has the RawKind, the encoded name itself goes back to FindBin. FindBin
            // then finds a tray only if one has that exact SourceName.
            return sout;
        }

        /// <summary>
        /// Draws the current job's page onto a preview surface, with scroll offsets h and v. Errors
        /// are traced, not thrown, so the preview control stays usable.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal void PreviewPage(Graphics g, int h, int v)
        // Print Preview - This draws one page of Preview
        {
            try
            {
                // bPreview is set but never cleared here, so it stays true after the preview.
                bPreview = true;
                hScroll = h;
                vScroll = v;
                gPage = g;
                DrawPage(ActiveJob.IsOverflow);
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< PreviewPage: " + ex.Message);
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the shared static zoom factor from a percentage. The input is clamped to 1..100000
        /// before dividing by 100, so fZoom always falls between 0.01 and 1000.
        /// </summary>
        internal static void SetZoom(int iZoom)
        {
            float percent = iZoom;
            // For example, 150 gives 1.5, 0 or a negative value gives 0.01, and 250000 gives 1000.
            if (percent > 100000f) percent = 100000f;
            if (percent < 1f) percent = 1f;
            fZoom = percent / 100f;
            // forcing it to be a percentage from whole
        }

        /// <summary>
        /// The red, green and blue channels and the alpha (0-255 becomes 0-1) are copied into the
        /// PdfSharp color.
        /// </summary>
        private static XColor ConvertToXColor(Color gColor)
        {
            XColor xColor = new XColor();
            xColor.R = gColor.R;
            xColor.G = gColor.G;
            xColor.B = gColor.B;
            xColor.A = gColor.A / 255.0;
            return xColor;
        }
        /// <summary>
        /// Maps each named GDI+ dash style to the PdfSharp style of the same name.
        /// </summary>
        private static XDashStyle ConvertToXDashStyle(DashStyle gDashStyle)
        {
            // Pen XDashStyle property matches pdfsharp only
            if (gDashStyle == DashStyle.Dash)
            {
                return XDashStyle.Dash;
            }
            else if (gDashStyle == DashStyle.DashDot)
            {
                return XDashStyle.DashDot;
            }
            else if (gDashStyle == DashStyle.DashDotDot)
            {
                return XDashStyle.DashDotDot;
            }
            else if (gDashStyle == DashStyle.Dot)
            {
                return XDashStyle.Dot;
            }
            else if (gDashStyle == DashStyle.Solid)
            {
                return XDashStyle.Solid;
            }
            else
            {
                // DashStyle.Custom, and any other value, becomes Custom.
                return XDashStyle.Custom;
            }
        }
        /// <summary>
        /// Compares the whole FontStyle value with each single flag in turn; a combination keeps
        /// all its flags.
        /// </summary>
        private static XFontStyle ConvertToXFontStyle(FontStyle gFontStyle)
        {
            // Font Style - should have pdfsharp and DotNet styles matching always
            if (gFontStyle == FontStyle.Italic)
            {
                return XFontStyle.Italic;
            }
            else if (gFontStyle == FontStyle.Regular)
            {
                return XFontStyle.Regular;
            }
            else if (gFontStyle == FontStyle.Strikeout)
            {
                return XFontStyle.Strikeout;
            }
            else if (gFontStyle == FontStyle.Underline)
            {
                return XFontStyle.Underline;
            }
            else
            {
                // Bold, and any combination of flags such as Bold | Italic, keeps its flags: the
                // two enums give each flag the same value.
                return (XFontStyle)gFontStyle;
            }
        }
        /// <summary>
        /// The font keeps its family name and its Size number, with the style mapped by
        /// ConvertToXFontStyle.
        /// </summary>
        private static XFont ConvertToXFont(Font font)
        {
            // XFont(string familyName,double emSize,XFontStyle style);
            return new XFont(font.Name, font.Size, ConvertToXFontStyle(font.Style));
        }

        /// <summary>
        /// Builds the full PDF output path from ActiveJob.PDFPath and PDFFileName and adds ".pdf".
        /// The path must not be empty, because its last character is read.
        /// </summary>
        private string GetPDFName()
        {
            char ch = ActiveJob.PDFPath[ActiveJob.PDFPath.Length - 1];
            string fileName;
            // A backslash is inserted only when the path doesn't already end with one. For
            // example, "C:\\Out" and "C:\\Out\\" both give "C:\\Out\\name.pdf".
            if (ch == '\\')
            {
                fileName = string.Format(appCulture, "{0}{1}.pdf", ActiveJob.PDFPath, ActiveJob.PDFFileName);
            }
            else
            {
                fileName = string.Format(appCulture, "{0}\\{1}.pdf", ActiveJob.PDFPath, ActiveJob.PDFFileName);
            }
            Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, string.Format(appCulture,
                    "PDF document name generated: \"{0}\"", fileName));
            return fileName;
        }
    }
}
