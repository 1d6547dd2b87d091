using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using Microsoft.Win32;

namespace IxriZa
{
	public partial class ElravioMain : UserControl
	{
		/// <summary>
		/// This method takes all the parameters passed and starts the print to PDF process.  This method contains 
		/// all the logic needed to create a PDF with our without a stub attached.
		/// </summary>
		/// <param name="queue">The identifier of the queue</param>
		/// <param name="checkId">The identifier of the check to process</param>
		/// <param name="product">The product to use. If left blank "default" will be used</param>
		/// <param name="pdfPath">The path where the PDF will be stored</param>
		/// <param name="PdfFileName">The name of the pdf without an extension</param>
		/// <param name="checkStubFileName">The name of the stub to be used for the check.  It must be given; a blank name fails with an error message</param>
		/// <param name="overflowStubFileName">The name of the stub to be used for the overflows.  If left blank no stubs are used</param>
		/// <param name="voidValue">The field value that will be found in the void field to indicate a void check</param>
		/// <returns>Indicates is the function succeeded.  If the function returns false </returns>
		///
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PDF")]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "Pdf")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool PrintCopyToPDF(int queue, int checkId, String product, String pdfPath, String PdfFileName, String checkStubFileName, string overflowStubFileName, String voidValue)
		{
			try
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintCopyToPDF");
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFPath:     " + pdfPath);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDFFileName: " + PdfFileName);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue:       " + queue);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "CheckID:     " + checkId);
				if (PreviewWindow != null) PreviewWindow.Close();
				bPreview = false;

				if (String.IsNullOrEmpty(pdfPath))
				{
					LastErrorMessage = "PDFPath can not be blank";
					return false;
				}

				if (String.IsNullOrEmpty(PdfFileName))
				{
					LastErrorMessage = "PDFFileName can not be blank";
					return false;
				}

				ActiveJob = new PrintJob
				{
					PrintToPDF = true,
					IsCopy = true,
					CheckId = checkId,
					Product = product,
					CheckPrinter = String.Empty,
					CheckBin = "",
					CheckFileName = checkStubFileName,
					OverflowPrinter = String.Empty,
					OverflowBin = "",
					OverflowFileName = overflowStubFileName,
					NumberOfCopies = 1,
					VoidString = voidValue,
					PDFPath = pdfPath,
					PDFFileName = PdfFileName
				};
				ActiveQueue = AddQueue(queue);
				Boolean b = PrepareCheck();
				if (!b) return false;
				for (int i = 0; i < ActiveJob.NumberOfCopies; i++)
				{
					ActiveQueue.PrintJobs.Add(ActiveJob);
				}
				if (queue == 0)
				{
					Boolean rc = PrintQueue(queue);
					ClearQueue(0);
					return rc;
				}
				return true;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;

				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< PrintCopyToPDF ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "PDF")]
		
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool PrintPDF(int queue, String voucherId, String pdfPrinter, String pdfPrinterBin)
		{
			try
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PrintPDF");
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue        : " + queue);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "voucherID    : " + voucherId);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "pdfPrinter   : " + pdfPrinter);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "pdfPrinterBin: " + pdfPrinterBin);
				if (PreviewWindow != null) PreviewWindow.Close();
				bPreview = false;

				ActiveJob = new PrintJob
				{
					CheckPrinter = pdfPrinter,
					CheckBin = pdfPrinterBin,
					CheckFileName = voucherId,
					PrintFromPDF = true
				};
				ActiveQueue = AddQueue(queue);
				ActiveQueue.PrintJobs.Add(ActiveJob);
				if (queue == 0)
				{
					Boolean rc = PrintQueue(queue);
					ClearQueue(0);
					return rc;
				}
				return true;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;

				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< PrintPDF ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}


		/// <summary>
		/// Returns the specified check from the queue of checks
		/// </summary>
		/// <param name="queue">The queue to search</param>
		/// <param name="checkId">The check to return</param>
		/// <returns>The specified check or NULL if not found</returns>
		private CheckObj GetCheck(int queue, int checkId)
		{
			PrintQueue cq = GetQueue(queue);
			for (int i = 0; i < cq.Checks.Count; i++)
			{
				CheckObj cObj = cq.Checks[i];
				if (cObj.CheckId == checkId)
				{
					return cObj;
				}
			}
			return null;
		}


		/// <summary>
		/// This function executes writes a list of fields to print on the check, based on the format, and loads the matching stub.
		/// </summary>
		/// <returns>USES ActiveJob.CheckId, ActiveJob_CheckFileName, and ActiveJob_OverflowFileName and sets ActiveJob.MaxLines, ActiveJob.ChecKStub and ActiveJob.OverflowStub. Returns false if the check or its stub is not found.</returns>
		private Boolean PrepareCheck()
		{
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue              : " + ActiveQueue.QueueId);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "CheckID            : " + ActiveJob.CheckId);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Product            : " + ActiveJob.Product);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Void string        : " + ActiveJob.VoidString);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Stub File    : " + ActiveJob.CheckFileName);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow Stub File : " + ActiveJob.OverflowFileName);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Printer    : " + ActiveJob.CheckPrinter);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Check Bin        : " + ActiveJob.CheckBin);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Overflow Printer : " + ActiveJob.OverflowPrinter);
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "OverFlow Bin     : " + ActiveJob.OverflowBin);

			ActiveJob.Check = GetCheck(ActiveQueue.QueueId, ActiveJob.CheckId);
			if (ActiveJob.Check == null)
			{
				LastErrorMessage = "Check identifier is invalid: " + ActiveJob.CheckId;
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< PrepareCheck:" + LastErrorMessage);
				return false;
			}
			ActiveJob.CheckStub = GetStubFile(ActiveQueue, ActiveJob.CheckFileName, null, false);
			if (ActiveJob.CheckStub == null)
			{
				LastErrorMessage = "Check stub file is not valid: " + ActiveJob.CheckFileName;
				return false;
			}
			ActiveJob.OverflowStub = GetStubFile(ActiveQueue, ActiveJob.OverflowFileName, null, false);
			ActiveJob.CurrentStub = ActiveJob.CheckStub;
			ActiveJob.MaxLines = CountLines(ActiveJob.Check.Categories, ActiveJob.CheckStub, ActiveJob.OverflowStub);

			if (ActiveJob.OverflowStub == null)
			{
				ActiveJob.SamePrinter = true;
				ActiveJob.SameBin = true;
			}
			else
			{
				if (string.IsNullOrEmpty(ActiveJob.OverflowPrinter))
				{
					ActiveJob.OverflowPrinter = ActiveJob.CheckPrinter;
				}
				ActiveJob.SamePrinter = ActiveJob.CheckPrinter == ActiveJob.OverflowPrinter;

				//If the Primter are the same and a OverflowBin is not given use the
				//CheckBin as the OverFlowBin
				if (string.IsNullOrEmpty(ActiveJob.OverflowBin))
				{
					if (ActiveJob.SamePrinter)
					{
						ActiveJob.OverflowBin = ActiveJob.CheckBin;
					}
				}

				// both the printer and bin must match to be the same
				if (ActiveJob.SamePrinter)
				{
					ActiveJob.SameBin = ActiveJob.CheckBin == ActiveJob.OverflowBin;
				}
				else
				{
					ActiveJob.SameBin = false;
				}
			}
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "=======================================================================================");
			return true;
		}
		/// <summary>
		/// Gets a key value from the registry in the HKEY_CURRENT_USER/SOFTWARE/Zalvariol/ZalvariolPE on a 32 bit
		/// machine and ~/Wow6432Node/Zalvariol/ZalvariolPE
		/// </summary>
		/// <param name="key">The name of the value to fetch</param>
		/// <param name="defaultvalue">The default value to return in the event of an error fetching the value from the registry</param>
		/// <returns>The value found in the registry</returns>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal static String GetReg(String key, String subkey, String defaultvalue)
		{
			String keloc = defaultvalue;
			try
			{
				keloc = (String)Microsoft.Win32.Registry.GetValue(MyRegistryKey + key, subkey, defaultvalue);
				if (keloc == null)
				{
					keloc = defaultvalue;
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, "GetReg ({0}): {1}", ex.GetType(), ex.Message));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, "Unable to read from registry : {0}, {1}", key, subkey));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				keloc = defaultvalue;
			}
			return keloc;
		}

		/// <summary>
		/// The entry point for building a single check.  This function is the first of a series.  After this function the caller will
		/// call AddTextField, AddImageField for each category and field.  After all the fields are added the caller
		/// can either preview the check using PreviewCheck or print the check using PrintCheck.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool BeginCheck(int queue, int checkId)
		{
			try
			{
				PrintQueue pq = AddQueue(queue);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, String.Format(appCulture, "BeginCheck: {0}, {1}", queue, checkId));
				pq.checkData.AppendLine(String.Format(appCulture, "BeginCheck: {0}, {1}", queue, checkId));
				currentQueue = pq;
				CurrentCheck = new CheckObj() { CheckId = checkId };
				pq.Checks.Add(CurrentCheck);
				AmountFormatIndex = -1;
				CurrentCategory = null;
				CurrentField = null;
				return true;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< BeginCheck ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
		/// <summary>
		/// Returns the number of checks in the existing queue
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public int GetCheckCount(int queue)
		{
			try
			{
				PrintQueue pq = GetQueue(queue);
				if (pq != null)
				{
					Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "GetCheckCount: " + pq.Checks.Count);
					return pq.Checks.Count;
				}
				LastErrorMessage = "Queue not found: " + queue;
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< GetCheckCount: " + LastErrorMessage);
				return -1;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;

				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< GetCheckCount ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				return -1;
			}
		}
		/// <summary>
		/// Returns the number of print jobs in the existing queue
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public int GetPrintJobCount(int queue)
		{
			try
			{
				PrintQueue pq = GetQueue(queue);
				if (pq != null)
				{
					Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "GetPrintJobCount: " + pq.PrintJobs.Count);
					return pq.PrintJobs.Count;
				}
				LastErrorMessage = "Queue not found: " + queue;
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< GetPrintJobCount: " + LastErrorMessage);
				return -1;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;

				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< GetPrintJobCount ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				return -1;
			}
		}
		/// <summary>
		/// Preview the queue passed.  This function takes all the checks in the queue, builds the backround images for each check
		/// created using the BeginCheck
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public bool PreviewCheck(int queue, String product, String checkFileName, String overflowFileName, bool enablePrintButton, string voidValue)
		{
			try
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PreviewCheck =================================");
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Queue              : " + queue);
				ActiveQueue = GetQueue(queue);
				if (ActiveQueue == null)
				{
					LastErrorMessage = "Queue not found: " + queue;
					Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< PreviewCheck: " + LastErrorMessage);
					return false;
				}

				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Checks in Queue    : " + ActiveQueue.Checks.Count);
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Jobs in Queue    : " + ActiveQueue.PrintJobs.Count);
				bPreview = true;
				bEnablePrintButton = enablePrintButton;
				if (PreviewWindow != null) PreviewWindow.Close();
				PreviewWindow = new ElravioPreview(this);
				PreviewWindow.Show();
				if (AutomatedTesting) //shortcut for automated preview tests
				{
					ActiveJob.PDFFileName = "_checkcopyinquiry";
					PrintPreviewCheck(String.Empty, "");
				}
				return true;
			}
			catch (Exception ex)
			{
				if (PreviewWindow != null)
				{
					PreviewWindow.Close();
					PreviewWindow = null;
				}
				LastErrorMessage = ex.Message;

				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< PreviewCheck ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
		/// <summary>
		/// Simple wrapper day the ActiveX method PreviewWindow when the caller ant to show the check inquiry button.
		/// </summary>
		public void PreviewInquiry(bool enablePrintButton)
		{
			Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PreviewCheckSetProperties =================================");
			bPreview = true;
			bEnablePrintButton = enablePrintButton;
			if (PreviewWindow != null) PreviewWindow.Close();
			PreviewWindow = new ElravioPreview(this);
			PreviewWindow.Text = "Zalvario MICR Check Inquiry";
			using (PreviewWindow) PreviewWindow.ShowDialog();
		}
		/// <summary>
		/// Closes the preview window if one is open.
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
				catch (Exception ex)
				{
					LastErrorMessage = ex.Message;

					Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< PreviewCheck ({0}): {1}", ex.GetType(), LastErrorMessage));
					Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
					return false;
				}
			}
			else
			{
				return true;
			}
		}


		/// <summary>
		/// Prints to the named printer indicated the check that was previewed.
		/// </summary>
		/// <param name="checkPrinter">Printer name to use for printing the check</param>
		/// <param name="checkBin">Bin to use for priting the check</param>
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal bool PrintPreviewCheck(String checkPrinter, String checkBin)
		{
			try
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, String.Format(appCulture, "PrintPreviewCheck: {0}, {1}", checkPrinter, checkBin));
				bPreview = false;
				PrintJob tempJob = ActiveJob;
				this.ActiveJob = new PrintJob
				{
					IsCopy = tempJob.IsCopy,
					CheckId = tempJob.CheckId,
					Check = tempJob.Check,
					Product = tempJob.Product,
					CheckPrinter = checkPrinter,
					CheckBin = checkBin,
					CheckFileName = tempJob.CheckFileName,
					CheckStub = tempJob.CheckStub,
					OverflowPrinter = String.Empty,
					OverflowBin = String.Empty,
					OverflowFileName = tempJob.OverflowFileName,
					OverflowStub = tempJob.OverflowStub,
					SamePrinter = true,
					SameBin = true,
					MaxLines = tempJob.MaxLines,
					NumberOfCopies = 0,
					VoidString = tempJob.VoidString
				};
				fZoom = 1;
				if (AutomatedTesting)
				{
					ActiveJob.PDFFileName = tempJob.PDFFileName;
					ActiveJob.PrintFromPDF = true;
				}
				ActiveQueue = AddQueue(0);
				ActiveQueue.PrintJobs.Add(ActiveJob);
				// this will actually do the printing
				Boolean rc = PrintQueue(0);
				ClearQueue(0);
				ActiveJob = tempJob;
				return rc;
			}
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;

				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< PrintPreviewCheck ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				return false;
			}
		}
		/// <summary>
		/// Loads a Stub file into the Queue if the stub is not already picked up.
		/// </summary>
		/// <param name="currentQueue">The queue holding the file.</param>
		/// <param name="stubName">The stub file to load.</param>
		/// <param name="useImportedXML">True if the stubXML object should be used to load the stub
		/// False if the normal openstubfile function should be used.</param> 
		/// <returns>A check stub object containing the stub data.</returns>
		[SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions")]
		internal StubFile GetStubFile(PrintQueue currentQueue, String stubName, XmlDocument stubXML, Boolean useImportedXML)
		{
			if (String.IsNullOrEmpty(stubName))
			{
				return null;
			}

			foreach (StubFile sf in currentQueue.stubFiles)
			{
				if (sf.Name == stubName)
				{
					Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, String.Format(appCulture, "Stub file \"{0}\" already loaded", stubName));
					return sf;
				}
			}
			StubFile rc;
			if (useImportedXML)
			{
				rc = StubReader.OpenStubFile(stubName, stubXML);
			}
			else
			{
				rc = OpenStubFileUsingAttachmentID(stubName, currentQueue);
			}
			if (rc == null)
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< Stub file \"{0}\" is not valid", stubName));
				MessageBox.Show(String.Format(appCulture, "The Stub file named \"{0}\" is not valid", stubName));
			}
			else
			{
				currentQueue.stubFiles.Add(rc);
				Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose, String.Format(appCulture, "Stub file \"{0}\" loaded", stubName));
				Trace.WriteLineIf(TraceLevelSwitch.TraceVerbose && !AutomatedTesting, String.Format(appCulture, "Stub file \"{0}\" last updated on {1}", stubName, System.IO.File.GetLastWriteTime(stubName)));
			}
			return rc;
		}

		
		/// <summary>
		/// Sets up the variables and arraylist to support the other Stbx object functions.
		/// Should be called before using the other Stbx*** functions.
		/// </summary>
		/// <param name="attachmentId">The name of the STBX. Not a file path and Name will be found from constant</param>
		/// <returns>The number of fields found in the stub.</returns>
		public int LoadStbxForParse(int queue, String attachmentId)
		{
			ActiveQueue  = AddQueue(queue);
			StubFile sf = OpenStubFileUsingAttachmentID(attachmentId, null);

			stubFields = new List<String>();

			if (sf != null)
			{
				foreach (StubRegion s in sf.Regions)
				{
					foreach (KeyValuePair<String, StubCategory> skvp in s.Categories)
					{
						foreach (KeyValuePair<String, List<StubField>> fkvp in skvp.Value.Fields)
						{
							String stubField = String.Format(appCulture, "{0}:{1}", skvp.Key, fkvp.Key);
							AddStubField(stubField, stubFields);
						}
					}

					if (s.bMICRLine)
						AddStubField("General Information:MICR", stubFields);
				}

				foreach (StubLine sl in sf.SigLines)
				{
					String stubField = String.Format(appCulture, "{0}:{1}", "Logical Fields", sl.Name);
					AddStubField(stubField, stubFields);
				}

				foreach (StubPicture sp in sf.DynPics)
				{
					String stubField = String.Format(appCulture, "{0}:{1}", "Logical Fields", sp.Name);
					AddStubField(stubField, stubFields);
					AddStubField(sp.Name, ActiveQueue.dynPictureFieldsOnStub);
				}


				return stubFields.Count;
			}
			else
				return 0;
		}

		/// <summary>
		/// Adds a stub format to the passed in list after checking for duplicates.
		/// </summary>
		/// <param name="stubField"></param>
		/// <param name="mFields"></param>
		private void AddStubField(String stubField, List<String> mFields)
		{
			if (!mFields.Contains(stubField))
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Adding StubField => " + stubField);
				mFields.Add(stubField);
			}
			else
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "Skipping StubField => " + stubField);

		}

		/// <summary>
		/// Returns the category:field at the index passed in
		/// </summary>
		/// <param name="index">The array element to return</param>
		/// <returns>The value of the category and field at that element</returns>
		public String GetStbxFieldName(int index)
		{
			index--; //Change for 1 based index
			//Make sure the index is in bound.
			if (index < 0 || index >= stubFields.Count)
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< GetStbxFieldName index \"{0}\" is outside of range.", (index + 1)));
				return String.Empty;
			}
			else
				return stubFields[index];
		}

		/// <summary>
		/// Verifies that the stubExt extension is a valid .stbX or .stbZ extension
		/// </summary>
		/// <param name="extension">Extension sent to be tested.</param>
		/// <returns>True if the extension is an approved extension</returns>
		internal static Boolean isStbExtension(String extension)
		{
			String temp = extension.ToLower(appCulture);
			if (temp == ".stbx" || temp == ".stbz")
			{
				return true;
			}
			else
				return false;

		}

		/// <summary>
		/// Retrieves the stub file using the attachment id and opens it.
		/// </summary>
		/// <param name="attachmentID">The ID of the stub file.</param>
		/// <param name="currentQueue">The queue that receives the stub's images, or null.</param>
		/// <returns>The opened stub file, or null if the retrieved file is not valid.</returns>
		private StubFile OpenStubFileUsingAttachmentID(String attachmentID, PrintQueue currentQueue)
		{
			String fileName = String.Empty;
			byte[] fileData = new byte[0];

			//Retrieve the file from the server.
			Boolean good = ((fileData = FileRetrieve(attachmentID, out fileName)).Length != 0 && isStbExtension(Path.GetExtension(fileName)));
			if (good)
			{
				XmlDocument stubXML = new XmlDocument();
				stubXML.XmlResolver = null;

				//Create a stream obect to convert the byte array in the file into an object.
				using (System.IO.Stream Streamer = new System.IO.MemoryStream(fileData))
				{
					stubXML.Load(Streamer);
					StubFile stub = StubReader.OpenStubFile(attachmentID, stubXML);
					if (currentQueue != null)
					{
						Dictionary<String, System.Drawing.Image> tempDictionary = new Dictionary<String, System.Drawing.Image>();
						ReadStubFile.ReadXML(stubXML, out tempDictionary);
						foreach (KeyValuePair<String, System.Drawing.Image> kvp in tempDictionary)
						{
							if (!currentQueue.tempImageFile.ContainsKey(kvp.Key))
								currentQueue.tempImageFile.Add(kvp.Key, kvp.Value);
							else
								kvp.Value.Dispose();
						}
					}
					return stub;
				}
			}
			else
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< Retrieved file \"{0}\" is not valid.  The extension is {1}.", attachmentID, Path.GetExtension(fileName).ToLower(appCulture)));
				return null;
			}

		}


		/// <summary>
		/// Gets the string value of the data category:field located at the index passed in and the number of values remaining in the field. 
		/// </summary>
		/// <param name="remaining">Number of values that remain in the field after the value returned.</param>
		/// <param name="queue">The queue to look in for data.</param>
		/// <param name="checkId">The check identifier of the class to get the value from</param>
		/// <param name="category">The category name to look in for the field</param>
		/// <param name="field">The field name to look in for the specified index.</param>
		/// <param name="index">The array item in the field to return.</param>
		/// <returns>String value of the value located at the array item of the field.</returns>
		[SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		public String GetValue(out int remaining, int queue, int checkId, String category, String field, int index)
		{
			try
			{
				Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, String.Format(appCulture, "GetValue: {0}, {1}, {2}, {3}, {4}", queue, checkId, category, field, index));
				CheckObj cObj = GetCheck(queue, checkId);
				if (cObj == null)
				{
					LastErrorMessage = String.Format(appCulture, "GetValue unable to locate check: {0}, in queue: {1}", checkId, queue);
					Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< " + LastErrorMessage);
					remaining = -1;
					return "";
				}
				DataCategory cat;
				if (cObj.Categories.TryGetValue(category, out cat))
				{
					DataField fld;
					if (cat.Fields.TryGetValue(field, out fld))
					{
						String retValue = "";
						remaining = fld.Values.Count - index -1;
						if (remaining < -1) remaining = -1;
						if (index < fld.Values.Count)
						{
							if (fld.dataType.ToString() == "IxriZa.DataDate")
							{
								DataDate idate = new DataDate(fld.Values[index]);
								retValue = String.Format(appCulture, "{0}/{1}/{2}", idate.Month, idate.Day, idate.Year);
							}
							else
							{
								retValue = fld.Values[index];
							}
						}
						Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "GetValue: " + retValue);
						return retValue;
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
			catch (Exception ex)
			{
				LastErrorMessage = ex.Message;

				Trace.WriteLineIf(TraceLevelSwitch.TraceError, String.Format(appCulture, ">>>ERROR<<< GetValue ({0}): {1}", ex.GetType(), LastErrorMessage));
				Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
				remaining = -1;
				return "";
			}
		}

	}
}
