/*
 * The data a queue holds: the checks sent by the host with their categories, fields and values,
 * and the print jobs queued for them, with the layouts, paper and tray each job prints with.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;

namespace IxriZa
{
    internal class PrintQueue
    {
        public int QueueId;
        /// <summary>
        /// Position in QueueList, written by GetQueue.
        /// </summary>
        public int Index;
        /// <summary>
        /// Checks and PrintJobs are kept as separate lists; a PrintJob refers to its check through
        /// its Check field and CheckId.
        /// </summary>
        public List<CheckObj> Checks = new List<CheckObj>();
        public List<PrintJob> PrintJobs = new List<PrintJob>();
        public Dictionary<string, Image> tempImageFile = new Dictionary<string, Image>();
        public List<StubFile> stubFiles = new List<StubFile>();
        public List<string> extFiles = new List<string>();
        public List<string> dynPictureFieldsOnStub = new List<string>();
        public StringBuilder checkData = new StringBuilder();

        /// <summary>
        /// Disposes every image in tempImageFile and then empties it, so any image taken from the
        /// dictionary must not be drawn after this call.
        /// </summary>
        public void ClearImages()
        {
            foreach (Image image in tempImageFile.Values) image.Dispose();
            tempImageFile.Clear();
        }
    }

    /// <summary>
    /// The upper fields hold the job's printers, bins, layout file names, copies and PDF options.
    /// The lower fields hold the loaded stubs, the paper size and source for each printer, and
    /// paging values such as MaxLines, Pages and StartingIndex.
    /// </summary>
    internal class PrintJob
    {
        public int CheckId;
        public string Product;
        public string CheckPrinter;
        public string CheckBin;
        public string CheckFileName;
        public string OverflowPrinter;
        public string OverflowBin;
        public string OverflowFileName;
        public int NumberOfCopies;
        public string VoidString;
        public string PDFPath;
        public string PDFFileName;
        public bool PrintToPDF;
        public bool PrintFromPDF;
        public bool IsCopy;

        public CheckObj Check;
        public StubFile CheckStub;
        public StubFile OverflowStub;
        public StubFile CurrentStub;
        public int MaxLines;
        public int Pages;
        public bool SamePrinter;
        public bool SameBin;
        public int StartingIndex;
        public bool IsOverflow;
        public bool NeedsOverflow;
        public PaperSize CheckPaperSize;
        public PaperSize OverflowPaperSize;
        public PaperSource CheckSource;
        public PaperSource OverflowSource;
    }

    internal class CheckObj
    {
        public int CheckId;
        public string CheckNum;
        /// <summary>
        /// Keyed by category name; Dictionary.Add throws on a repeated key.
        /// </summary>
        public Dictionary<string, DataCategory> Categories = new Dictionary<string, DataCategory>();
    }

    internal class DataCategory
    {
        public string Name;
        public Dictionary<string, DataField> Fields = new Dictionary<string, DataField>();
    }

    internal class DataField
    {
        public string Name;
        /// <summary>
        /// -1 is the starting value until a format index is assigned.
        /// </summary>
        public int AmtFmtIndex = -1;
        /// <summary>
        /// One string per occurrence, so a field can carry several values for one check.
        /// </summary>
        public List<string> Values = new List<string>();
        public Type dataType = typeof(string);
    }
}
