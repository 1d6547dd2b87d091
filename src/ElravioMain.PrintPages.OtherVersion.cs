using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace IxriZa
{
	/// <summary>
	/// Class to prepare and print check jobs.
	/// </summary>
	public partial class ElravioMain : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Valid date values are placed in the CurrentField.Values ArrayList.
		/// </summary>
		/// <remarks>
		/// Bad date values are converted to zeroes because we need to remember the position in the document.
		/// </remarks>
		/// <param name="month">The month</param>
		/// <param name="day">The day</param>
		/// <param name="year">The full year</param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool SendDateValue(string month, string day, string year) 
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "SendDateValue: {0}/{1}/{2}", month, day, year));
				currentQueue.checkData.AppendLine(String.Format(appCulture, "SendDateValue: {0}/{1}/{2}", month, day, year));
				if (CurrentField == null)
				{
					LastErrorMessage = "Field not set";
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendDateValue: " + LastErrorMessage);
					return false;
				}
				DataDate dt = new DataDate();
				dt.Month = IntParse(month);
				if (dt.Month < 1) 
				{
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, 
						String.Format(appCulture, ">>>ERROR<<< SendDateValue: Month is < 1 ({0})", month));
					dt.Month = 0;
				}
				if (dt.Month > 12) 
				{
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, 
						String.Format(appCulture, ">>>ERROR<<< SendDateValue: Month is > 12 ({0})", month));
					dt.Month = 13;
				}
				dt.Day = IntParse(day);
				dt.Year = IntParse(year);
				CurrentField.Values.Add(dt.ToString());
				CurrentField.dataType = typeof(DataDate);
				return true;
			}
			catch (Exception err)
			{
				LastErrorMessage = err.Message;
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, 
					String.Format(appCulture, ">>>ERROR<<< SendDateValue ({0}): {1}", err.GetType(), LastErrorMessage));
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, err.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Valid date values are placed in the CurrentField.Values ArrayList.
		/// </summary>
		/// <remarks>
		/// Bad date values are converted to zeroes because we need to remember the position in the document.
		/// </remarks>
		/// <param name="field">The field containing the date</param>
		/// <param name="month">The month</param>
		/// <param name="day">The day</param>
		/// <param name="year">The full year</param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool SendFieldDateValue(string field, string month, string day, string year) 
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "SendFieldDateValue: {0}, {1}/{2}/{3}", field, month, day, year));
				currentQueue.checkData.AppendLine(String.Format(appCulture, "SendFieldDateValue: {0}, {1}/{2}/{3}", field, month, day, year));
				if (CurrentCategory == null)
				{
					LastErrorMessage = "Category not set";
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< SendFieldDateValue: " + LastErrorMessage);
					return false;
				}
				if (CurrentField == null || CurrentField.Name != field) 
				{
					DataField df;
					if (CurrentCategory.Fields.TryGetValue(field, out df)) 
					{
						CurrentField = df;
					} 
					else 
					{
						CurrentField = new DataField();
						CurrentField.Name = field;
						CurrentField.AmtFmtIndex = AmountFormatIndex;
						CurrentCategory.Fields.Add(field,CurrentField);
					}
				}
				DataDate dt = new DataDate();
				dt.Day = IntParse(day);
				dt.Year = IntParse(year);
				dt.Month = IntParse(month);
				if (dt.Month < 1) 
				{
					if (TraceLevelSwitch.TraceError && (dt.Year + dt.Month + dt.Day != 0)) 
					{					
						System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, 
							String.Format(appCulture, ">>>ERROR<<< SendFieldDateValue: Month is < 1 ({0})", month));
					}
					dt.Month = 0;
				}
				if (dt.Month > 12) 
				{
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, 
						String.Format(appCulture, ">>>ERROR<<< SendFieldDateValue: Month is > 12 ({0})", month));
					dt.Month = 13;
				}
				CurrentField.Values.Add(dt.ToString());
				CurrentField.dataType = typeof(DataDate);
				return true;
			}
			catch (Exception err)
			{
				LastErrorMessage = err.Message;
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, 
					String.Format(appCulture, ">>>ERROR<<< SendFieldDateValue ({0}): {1}", err.GetType(), LastErrorMessage));
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, err.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Adds a new amount format definition to the AmountFormats collection.
		/// </summary>
		/// <param name="currencySymbol">The native currency symbol.</param>
		/// <param name="currencySymbolBeforeAmount">Whether to print the currency symbol before the amount.</param>
		/// <param name="currencySymbolSpace">Whether to print a space between the currency symbol and the amount.</param>
		/// <param name="decimalPlaces">The number of decimal places to be printed in each amount.</param>
		/// <param name="decimalSymbol">The native symbol for the decimal separator.</param>
		/// <param name="thousandsSymbol">The native symbol for the thousands separator.</param>
		/// <param name="negationSymbol">The native symbol for a negative amount.</param>
        /// <param name="negativeBeforeAmount">Whether to print the negation before the amount. Used with RTF subdocuments.</param>
        /// <param name="negativeBeforeCurrency">Whether to print the negation before the currency symbol. Used with RTF subdocuments.</param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public bool SendAmountFormat(string currencySymbol, bool currencySymbolBeforeAmount, bool currencySymbolSpace, int decimalPlaces,
            string decimalSymbol, string thousandsSymbol, string negationSymbol, bool negativeBeforeAmount, bool negativeBeforeCurrency)
		{
			try
			{
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "SendAmountFormat: {0}, {1}, {2}", currencySymbol, currencySymbolBeforeAmount, currencySymbolSpace));
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "                : {0}, {1}, {2}", decimalPlaces, decimalSymbol, thousandsSymbol));
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "                : {0}, {1}, {2}", negationSymbol, negativeBeforeAmount, negativeBeforeCurrency));
				currentQueue.checkData.AppendLine(String.Format(appCulture, "SendAmountFormat: {0}, {1}, {2}", currencySymbol, currencySymbolBeforeAmount, currencySymbolSpace));
				currentQueue.checkData.AppendLine(String.Format(appCulture, "                : {0}, {1}, {2}", decimalPlaces, decimalSymbol, thousandsSymbol));
				currentQueue.checkData.AppendLine(String.Format(appCulture, "                : {0}, {1}, {2}", negationSymbol, negativeBeforeAmount, negativeBeforeCurrency));
				AmountFormat af = new AmountFormat();
				af.CurrencySymbol = currencySymbol;
				af.CurrencySymbolBeforeAmount = currencySymbolBeforeAmount;
				af.CurrencySymbolSpace = currencySymbolSpace;
				af.DecimalPlaces = decimalPlaces;
				af.DecimalSymbol = decimalSymbol;
				af.ThousandsSymbol = thousandsSymbol;
				af.NegationSymbol = negationSymbol;
                af.NegativeBeforeAmount = negativeBeforeAmount;
                af.NegativeBeforeCurrency = negativeBeforeCurrency;
                AmountFormats.Add(af);
				AmountFormatIndex = AmountFormats.Count - 1;
				return true;
			}
			catch (Exception err)
			{
				LastErrorMessage = err.Message;
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, 
					String.Format(appCulture, ">>>ERROR<<< SendAmountFormat ({0}): {1}", err.GetType(), LastErrorMessage));
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, err.StackTrace);
				return false;
			}
		}

		private void pd_BeginPrint1(object sender, System.Drawing.Printing.PrintEventArgs ev) 
		{
			System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_BeginPrint1: ");
		}

		private void pd_QueryPageSettings1(object sender, System.Drawing.Printing.QueryPageSettingsEventArgs ev) 
		{
			System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Default PaperSize1: " + ev.PageSettings.PaperSize);
			if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0) 
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Default PaperSource1 is 0");
			else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
				String.Format(appCulture, "Default PaperSource1: {0}, {1}, {2}", 
				ev.PageSettings.PaperSource.SourceName, ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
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

		private void pd_BeginPrint2(object sender, System.Drawing.Printing.PrintEventArgs ev) 
		{
			System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_BeginPrint2: ");
		}

		private void pd_QueryPageSettings2(object sender, System.Drawing.Printing.QueryPageSettingsEventArgs ev) 
		{
			System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Default PaperSize2: " + ev.PageSettings.PaperSize);
			if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0) 
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Default PaperSource2 is 0");
			else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
				String.Format(appCulture, "Default PaperSource2: {0}, {1}, {2}", 
				ev.PageSettings.PaperSource.SourceName, ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
			ev.PageSettings.PaperSize = ActiveJob.OverflowPaperSize;
			ev.PageSettings.PaperSource = ActiveJob.OverflowSource;
		}				 

		/// <summary>
		/// Print handler for when the current job is on the same printer as the next job in the queue.
		/// Or if the job in only the main pass.
		/// </summary>
		/// <param name="sender">Standard event args.</param>
		/// <param name="ev">Standard event args.</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void pd_PrintPage1(object sender, System.Drawing.Printing.PrintPageEventArgs ev) 
		{
			try 
			{
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_PrintPage1: =================================");
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "CheckId      : " + ActiveJob.CheckId);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SamePrinter  : " + ActiveJob.SamePrinter);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "SameBin      : " + ActiveJob.SameBin);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "NeedOverflow : " + ActiveJob.NeedsOverflow);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "IsOverflow   : " + ActiveJob.IsOverflow);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "IsCopy       : " + ActiveJob.IsCopy);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "JobIndex     : " + JobIndex);

				gPage = ev.Graphics;
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Assigned PaperSize1: " + ev.PageSettings.PaperSize);
				if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0) 
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Assigned PaperSource1 is 0");
				else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "Assigned PaperSource1: {0}, {1}, {2}", 
					ev.PageSettings.PaperSource.SourceName, ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));

				if (ActiveJob.SamePrinter) 
				{
					DrawPage(ActiveJob.IsOverflow);
					if (ActiveJob.NeedsOverflow) 
					{
						ev.HasMorePages = true;
						ActiveJob.StartingIndex += ActiveJob.CurrentStub.OverflowSize;
						ActiveJob.IsOverflow = true;
						ActiveJob.NeedsOverflow = false;
					} 
					else 
					// Current job all spooled, get next job in queue.
					{
						GetNextJob1(ev);
					}
				} 
				else 	// Printing from PDF or different physical printers.
				{
					DrawPage(false);
					if (ActiveJob.NeedsOverflow) 
					{
						NeedOverflowPass = true;
						ActiveJob.StartingIndex += ActiveJob.CurrentStub.OverflowSize;
					}
					GetNextJob1(ev);
				}

				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage HasMorePages: " + ev.HasMorePages);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "End PrintPage PaperSize1: " + ev.PageSettings.PaperSize);
				if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0) 
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage PaperSource1 is 0");
				else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "End PrintPage PaperSource1: {0}, {1}, {2}", 
					ev.PageSettings.PaperSource.SourceName, ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
			}
			catch (Exception err)
			{
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< DrawPage: " + err.Message);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, err.StackTrace);
			}
		}

		/// <summary>
		/// Moves to next job in the queue, and resets paper sizes and sources if they are different.
		/// </summary>
		/// <param name="ev">Standard event args.</param>
		private void GetNextJob1(System.Drawing.Printing.PrintPageEventArgs ev) 
		{
			GetNextJobInQueue();
			if (NextJob == null) 
			{
				ev.HasMorePages = false;
			} 
			else 
			{
				NextJob.StartingIndex = 0;
				if (NextJob.PrintFromPDF) 
				{
					ev.HasMorePages = false;
				} 
				else if (ActiveJob.CheckPrinter == NextJob.CheckPrinter)
				{
					if (ActiveJob.CheckFileName == NextJob.CheckFileName) 
					{
						NextJob.CheckPaperSize = ActiveJob.CheckPaperSize;
					} 
					else 
					{
						NextJob.CheckPaperSize = FindSize(NextJob.CheckStub, ev.PageSettings.PrinterSettings.PaperSizes);
					}
					if (NextJob.SamePrinter)
					{
						if (ActiveJob.OverflowFileName == NextJob.OverflowFileName) 
						{
							NextJob.OverflowPaperSize = ActiveJob.OverflowPaperSize;
						} 
						else 
						{
							if (NextJob.OverflowStub != null) 
							{
								NextJob.OverflowPaperSize = FindSize(NextJob.OverflowStub, ev.PageSettings.PrinterSettings.PaperSizes);
							}
						}
					}
					if (ActiveJob.CheckBin == NextJob.CheckBin) 
					{
						NextJob.CheckSource = ActiveJob.CheckSource;
					} 
					else 
					{
						NextJob.CheckSource = FindBin(NextJob.CheckBin, ev.PageSettings.PrinterSettings.PaperSources);
						if (TraceLevelSwitch.TraceInfo && NextJob.CheckSource != null)
							System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
								String.Format(appCulture, "Set Check PaperSource : {0}, {1}, {2}", 
									NextJob.CheckSource.SourceName, NextJob.CheckSource.RawKind, NextJob.CheckSource.Kind));
						else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check PaperSource is null: " + NextJob.CheckBin);
					}
					if (ActiveJob.OverflowBin == NextJob.OverflowBin) 
					{
						NextJob.OverflowSource = ActiveJob.OverflowSource;
					} 
					else 
					{
						NextJob.OverflowSource = FindBin(NextJob.OverflowBin, ev.PageSettings.PrinterSettings.PaperSources);
						if (TraceLevelSwitch.TraceInfo && NextJob.OverflowSource != null)
							System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
								String.Format(appCulture, "Set Overflow PaperSource : {0}, {1}, {2}", 
									NextJob.OverflowSource.SourceName, NextJob.OverflowSource.RawKind, NextJob.OverflowSource.Kind));
						else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSource is null: " + NextJob.OverflowBin);
					}
					ev.HasMorePages = !ActiveJob.PrintToPDF;
				} 
				else 
				// Print job is going to a different physical printer. This is not going to get good results.
				// Probably should not even allow this to happen, but right now if someone sets up a print queue
				// like this, this is what happens and what we should predict to the customer.
				{
					ev.HasMorePages = false;
				}
			}
			ActiveJob = NextJob;
		}

		/// <summary>
		/// Gets the next print job in the queue.
		/// </summary>
		private void GetNextJobInQueue() 
		{
			if (JobIndex < ActiveQueue.PrintJobs.Count - 1) 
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
		/// Draw overflow page for current job and print it. 
		/// </summary>
		/// <param name="sender">Standard event args</param>
		/// <param name="ev">Standard event args</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private void pd_PrintPage2(object sender, System.Drawing.Printing.PrintPageEventArgs ev) 
		{
			try 
			{

				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "pd_PrintPage2: =================================");
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "CheckId      : " + ActiveJob.CheckId);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "IsCopy       : " + ActiveJob.IsCopy);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "JobIndex     : " + JobIndex);

				gPage = ev.Graphics;
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Assigned PaperSize2: " + ev.PageSettings.PaperSize);
				if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0) 
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "Assigned PaperSource2 is 0");
				else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "Assigned PaperSource2: {0}, {1}, {2}", 
					ev.PageSettings.PaperSource.SourceName, ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));

				DrawPage(true);

				// Current job all spooled, get next job in queue.
				if (ActiveJob.NeedsOverflow) 
				{
					ev.HasMorePages = true;
					ActiveJob.StartingIndex += ActiveJob.CurrentStub.OverflowSize;
					ActiveJob.IsOverflow = true;
					ActiveJob.NeedsOverflow = false;
				} 
				else 
				{
					GetNextJob2(ev);
				}

				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage HasMorePages: " + ev.HasMorePages);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "End PrintPage PaperSize2: " + ev.PageSettings.PaperSize);
				if (TraceLevelSwitch.TraceVerbose && ev.PageSettings.PaperSource.Kind == 0) 
					System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, "End PrintPage PaperSource2 is 0");
				else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
					String.Format(appCulture, "End PrintPage PaperSource2: {0}, {1}, {2}", 
					ev.PageSettings.PaperSource.SourceName, ev.PageSettings.PaperSource.RawKind, ev.PageSettings.PaperSource.Kind));
			}
			catch (Exception err)
			{
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< pd_PrintPage2: " + err.Message);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, err.StackTrace);
			}
		}

		/// <summary>
		/// Moves to next job in queue for an overflow only pass.
		/// </summary>
		/// <param name="ev">Standard event args</param>
		private void GetNextJob2(System.Drawing.Printing.PrintPageEventArgs ev) 
		{
			// Skip jobs that don't require overflow during this pass.
			GetNextJobInQueue();
			while (NextJob != null) 
			{
				if (NextJob.NeedsOverflow)
				{
					break;
				}
				GetNextJobInQueue();
			}
			if (NextJob == null) 
			{
				ev.HasMorePages = false;
			} 
			else 
			{
				if (ActiveJob.OverflowPrinter == NextJob.OverflowPrinter)
				{
					if (ActiveJob.OverflowStub == NextJob.OverflowStub) 
					{
						NextJob.OverflowPaperSize = ActiveJob.OverflowPaperSize;
					} 
					else 
					{
						NextJob.OverflowPaperSize = FindSize(NextJob.OverflowStub, ev.PageSettings.PrinterSettings.PaperSizes);
					}
					if (ActiveJob.OverflowBin == NextJob.OverflowBin) 
					{
						NextJob.OverflowSource = ActiveJob.OverflowSource;
					} 
					else 
					{
						NextJob.OverflowSource = FindBin(NextJob.OverflowBin, ev.PageSettings.PrinterSettings.PaperSources);
						if (TraceLevelSwitch.TraceInfo && NextJob.OverflowSource != null)
							System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, 
								String.Format(appCulture, "Set Overflow PaperSource : {0}, {1}, {2}", 
									NextJob.OverflowSource.SourceName, NextJob.OverflowSource.RawKind, NextJob.OverflowSource.Kind));
						else System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow PaperSource is null: " + NextJob.OverflowBin);
					}
					ev.HasMorePages = !ActiveJob.PrintToPDF;
				}
				else 
				// Print job is going to a different physical printer. This is not going to get good results.
				// Probably should not even allow this to happen, but right now if someone sets up a print queue
				// like this, this is what happens and what we should predict to the customer.
				{
					ev.HasMorePages = false;
				}
			}
			ActiveJob = NextJob;
		}

		private PaperSize FindSize(StubFile stub, PrinterSettings.PaperSizeCollection PZ) 
		{
			PaperSize ps = null;
			for (int i = 0; i < PZ.Count; i++) 
			{
				PaperSize p = PZ[i];
				if (p.Height == stub.Height && p.Width == stub.Width) 
				{
					ps = p;
					break;
				}
			}
			// Activex settings have priority.
			if (ps == null) 
			{
				ps = new PaperSize();
				ps.Height = stub.Height;
				ps.Width = stub.Width;
			}
			return ps;
		}

		private PaperSource FindBin(string binname, PrinterSettings.PaperSourceCollection PS) 
		{
			PaperSource ps = null;
			string polybinname = GPNamedPrinterBin(binname, PS);
			for (int i = 0; i < PS.Count; i++) 
			{
				PaperSource p = PS[i];
				if (p.SourceName == polybinname) 
				{
					ps = p;
					break;
				}
			}
			return ps;
		}

		/// <summary>
		/// Replaces a NamedPrinterBin tag with its corresponding RawKind number.
		/// </summary>
		/// <param name="sin">The tag we are looking for.</param>
		/// <param name="PS">The collection of paper sources for the current printer.</param>
		/// <returns></returns>
		private string GPNamedPrinterBin(string sin, PrinterSettings.PaperSourceCollection PS) 
		{
			string sout = sin;
			if (sin.Length == 15) 
			{
				if (sin.Substring(0, 11) == "!^@&BIN#*$(") 
				{
					int lobyte = Hex2I(sin.Substring(11, 2));
					if (lobyte == -1) return sin;
					int hibyte = Hex2I(sin.Substring( 13, 2 ));
					if (hibyte == -1) return sin;
					int rawkind = (hibyte * 256) + lobyte;
					for (int i = 0; i < PS.Count; i++) 
					{
						if (rawkind == PS[i].RawKind) 
						{
							sout = PS[i].SourceName;
							System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo,
								String.Format(appCulture, "Named Printer BinName changed: {0}, {1}", sin, sout));
							break;
						}
					}
				}
			}
			return sout;
		}

		/// <summary>
		/// Gets a PrintPreview page for this job. Zooms the view by a factor.
		/// </summary>
		/// <param name="g">Graphics context.</param>
		/// <param name="h">Horizontal scroll.</param>
		/// <param name="v">Vertical scroll.</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal void PreviewPage(Graphics g, int h, int v) 
		{
			try 
			{
				bPreview = true;
				hScroll = h;
				vScroll = v;
				gPage = g;
				DrawPage(ActiveJob.IsOverflow);
			}
			catch (Exception err)
			{
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< PreviewPage: " + err.Message);
				System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceError, err.StackTrace);
			}
		}

		/// <summary>
		/// Sets the zoom factor for Print Preview.
		/// </summary>
		/// <param name="iZoom">The new zoom value.</param>
		internal static void SetZoom(int iZoom) 
		{
			float f = iZoom;
			if (f > 100000.0f) f = 100000.0f;
			if (f < 1.0f) f = 1.0f;
			fZoom = f / 100.0f;
		}

		/// <summary>
		/// Converts a System.Drawing.Color to a PDF compatible PdfSharp.Drawing.XColor (they are different).
		/// </summary>
		/// <param name="gColor">A System.Drawing.Color</param>
		/// <returns></returns>
		private static PdfSharp.Drawing.XColor ConvertToXColor(Color gColor)
		{
			return new PdfSharp.Drawing.XColor()
			{
				R = gColor.R, 
				G = gColor.G, 
				B = gColor.B,
				A = gColor.A / 255.0
			};
		}

		/// <summary>
		/// Converts a Drawing.DashStyle to a XDashStyle (they are different)
		/// </summary>
		/// <param name="gDashStyle">A System.Drawing.DashStyle</param>
		/// <returns></returns>
		private static PdfSharp.Drawing.XDashStyle ConvertToXDashStyle(System.Drawing.Drawing2D.DashStyle gDashStyle)
		{
			if (gDashStyle == System.Drawing.Drawing2D.DashStyle.Dash)
			{
				return PdfSharp.Drawing.XDashStyle.Dash;
			}
			else if (gDashStyle == System.Drawing.Drawing2D.DashStyle.DashDot)
			{
				return PdfSharp.Drawing.XDashStyle.DashDot;
			}
			else if (gDashStyle == System.Drawing.Drawing2D.DashStyle.DashDotDot)
			{
				return PdfSharp.Drawing.XDashStyle.DashDotDot;
			}
			else if (gDashStyle == System.Drawing.Drawing2D.DashStyle.Dot)
			{
				return PdfSharp.Drawing.XDashStyle.Dot;
			}
			else if (gDashStyle == System.Drawing.Drawing2D.DashStyle.Solid)
			{
				return PdfSharp.Drawing.XDashStyle.Solid;
			}
			return PdfSharp.Drawing.XDashStyle.Custom;
		}

		/// <summary>
		/// Converts a Drawing.FontStyle to a PdfSharp.XFontStyle (they are different)
		/// </summary>
		/// <param name="gFontStyle"></param>
		/// <returns></returns>
		private static PdfSharp.Drawing.XFontStyle ConvertToXFontStyle(System.Drawing.FontStyle gFontStyle)
		{
			if (gFontStyle == System.Drawing.FontStyle.Italic)
			{
				return PdfSharp.Drawing.XFontStyle.Italic;
			}
			else if (gFontStyle == System.Drawing.FontStyle.Regular)
			{
				return PdfSharp.Drawing.XFontStyle.Regular;
			}
			else if (gFontStyle == System.Drawing.FontStyle.Strikeout)
			{
				return PdfSharp.Drawing.XFontStyle.Strikeout;
			}
			else if (gFontStyle == System.Drawing.FontStyle.Underline)
			{
				return PdfSharp.Drawing.XFontStyle.Underline;
			}
			return (PdfSharp.Drawing.XFontStyle)gFontStyle;
		}

		/// <summary>
		/// Converts a Drawing.Font to a PDF compatible PdfSharp.XFont (they are different)
		/// </summary>
		/// <param name="font"></param>
		/// <returns></returns>
		private static PdfSharp.Drawing.XFont ConvertToXFont(Font font) 
		{
			return new PdfSharp.Drawing.XFont(font.Name, font.Size, ConvertToXFontStyle(font.Style));
		}

		/// <summary>
		/// Creates a pdf file name path suitable for use with the .NET printing classes and the PdfSharp PDF classes.
		/// </summary>
		/// <returns></returns>
		private string GetPDFName() 
		{
			char lastc = ActiveJob.PDFPath[ActiveJob.PDFPath.Length - 1];
			string sname;
			if (lastc == '\\') 
			{
				sname = String.Format(appCulture, "{0}{1}.pdf", ActiveJob.PDFPath, ActiveJob.PDFFileName);
			} 
			else 
			{
				sname = String.Format(appCulture, "{0}\\{1}.pdf", ActiveJob.PDFPath, ActiveJob.PDFFileName);
			}
			System.Diagnostics.Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, 
				String.Format(appCulture, "PDF document name generated: \"{0}\"", sname));
			return sname;
		}
	}
}
