/*
 * The core part of the print engine control: the shared statics (trace switch, culture, parse
 * helpers, font cache), the engine's state (queues, the job and data cursors, print, void and
 * MICR settings, preview state and properties), the constructor that loads the field lists, the
 * host's database login and attachment retrieval, and Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace IxriZa
{
    public partial class ElravioMain : System.Windows.Forms.UserControl
    {
        #region Shared settings and helpers
        /// <summary>
        /// Holds the print engine control's shared helpers and per-control state. Numbers are
        /// parsed in the invariant culture, and text that does not parse gives a caller-supplied
        /// default instead of an exception. Fonts come from a lock-guarded cache keyed by name,
        /// size and style. The constructor reads the field list from the folder the assembly is
        /// loaded from, picks a MICR font family and creates the database connection.
        /// SetCredentials passes the host's login to that connection, and FileRetrieve reads
        /// attachments through it. Dispose closes the preview, clears each queue's images, then
        /// releases the MICR font and the connection.
        /// </summary>
        internal static TraceSwitch TraceLevelSwitch = new TraceSwitch("ZalvarioTrace", "Zalvario print engine trace level");
        internal static readonly CultureInfo appCulture = CultureInfo.InvariantCulture;
        internal const StringComparison appStringComparison = StringComparison.Ordinal;
        internal const StringComparison appStringComparisonIgnoreCase = StringComparison.OrdinalIgnoreCase;
        internal const string MyRegistryKey = @"HKEY_CURRENT_USER\Software\Zalvario\";
        internal const string FieldListFileName = "ZalvarioFields.xml";
        internal static string LastErrorMessage = string.Empty;
        /// <summary>
        /// Shared by every instance; DrawPage scales the preview by it, so 1.0 draws the page at
        /// full size.
        /// </summary>
        internal static float fZoom = 1.0f;
        /// <summary>
        /// Keys are "name|size|style", and GetFont only ever adds entries to it.
        /// </summary>
        private static readonly Dictionary<string, FontObj> fontCache = new Dictionary<string, FontObj>();

        internal static int IntParse(string value)
        {
            // Null, empty or non-numeric text gives 0, e.g. "12a" gives 0.
            return IntParse(value, 0);
        }

        internal static int IntParse(string value, int defaultValue)
        {
            int result;
            // Integer style allows surrounding spaces and a leading sign but no thousands
            // separator, so "1,000" gives the default.
            return int.TryParse(value, NumberStyles.Integer, appCulture, out result) ? result : defaultValue;
        }

        internal static float FloatParse(string value, float defaultValue)
        {
            float result;
            // Float style allows a decimal point and an exponent but no thousands separator; in
            // the invariant culture "." is the decimal mark, so "1,5" gives the default.
            return float.TryParse(value, NumberStyles.Float, appCulture, out result) ? result : defaultValue;
        }

        internal static double DoubleParse(string value, double defaultValue)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, appCulture, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Returns a cached font; a missing name or a size of 0 gives Tahoma 8.
        /// </summary>
        internal static FontObj GetFont(string name, float size, FontStyle style)
        {
            // Both values are reset together, so a named font with size 0 also becomes Tahoma 8.
            if (string.IsNullOrEmpty(name) || size == 0)
            {
                name = "Tahoma";
                size = 8;
            }
            // For example, ("Arial", 10.5, Bold) gives the key "Arial|10.5|Bold".
            string key = string.Format(appCulture, "{0}|{1}|{2}", name, size, style);
            FontObj font;
            // Lookup and insert run under one lock, so two threads cannot both miss the same key
            // and make Add throw on the duplicate.
            lock (fontCache)
            {
                if (!fontCache.TryGetValue(key, out font))
                {
                    // One Font is shared by every caller of this key, so disposing it would break
                    // later draws that use the same key.
                    font = new FontObj { FontFont = new Font(name, size, style) };
                    fontCache.Add(key, font);
                }
            }
            return font;
        }

        internal static void MarkTrace()
        {
            // Writes a timestamped separator to the trace listeners whatever level
            // TraceLevelSwitch is set to.
            Trace.WriteLine(string.Format(appCulture, "---------- {0:HH:mm:ss.fff} ----------", DateTime.Now));
        }
        #endregion

        #region State
        /// <summary>
        /// ProcessPDF draws jobs while this is non-null, calling GetNextJobInQueue and then moving
        /// NextJob into it.
        /// </summary>
        internal PrintJob ActiveJob;
        internal PrintJob NextJob;
        internal PrintQueue ActiveQueue;
        internal PrintQueue currentQueue;
        internal int JobIndex;
        internal bool NeedOverflowPass;
        internal bool AutomatedTesting;

        internal CheckObj CurrentCheck;
        internal DataCategory CurrentCategory;
        internal DataField CurrentField;
        internal List<AmountFormat> AmountFormats = new List<AmountFormat>();
        internal int AmountFormatIndex = -1;
        internal SavedException savedException = new SavedException();
        internal List<string> stubFields = new List<string>();
        internal List<PrintQueue> QueueList = new List<PrintQueue>();

        internal PrinterSettings.StringCollection PrinterList;
        internal Dictionary<string, List<string>> printerBins = new Dictionary<string, List<string>>();
        internal string[] FileList = new string[0];
        internal string CurDirectory;
        internal string CurType;
        internal string PdfPrintPath = string.Empty;

        internal bool bPreview;
        internal bool bEnablePrintButton;
        internal ElravioPreview PreviewWindow;
        internal Dictionary<string, string> properties = new Dictionary<string, string>();
        internal DateTime QueueFromTime;
        internal DateTime QueueToTime;
        internal Graphics gPage;
        internal int hScroll;
        internal int vScroll;

        /// <summary>
        /// Page offsets in 1/100 inch, taken off the origin when printing and for PDF; 27 and 19
        /// shift the drawing 0.27 inch left and 0.19 inch up.
        /// </summary>
        internal float AdjustX = 27;
        internal float AdjustY = 19;
        internal float MicrX;
        internal float MicrY;
        /// <summary>
        /// 0 makes DrawVoid use a 72-point starting size.
        /// </summary>
        internal int VoidFontSize;
        internal int colorA = 255;
        internal int colorR = 211;
        internal int colorG = 211;
        internal int colorB = 211;
        /// <summary>
        /// DrawVoid draws with this colour; the default is opaque light grey, the same values as
        /// colorA through colorB.
        /// </summary>
        internal Color VoidFontColor = Color.FromArgb(255, 211, 211, 211);
        internal int HashColor = 175;
        internal FontFamily MICRff;
        /// <summary>
        /// The constructor builds MICRFont from this size, so a later change does not alter
        /// MICRFont by itself.
        /// </summary>
        internal float MicrFontSize = 10;
        internal int MicrFontWeight = 400;
        internal Font MICRFont;

        internal ElravioStub StubReader = new ElravioStub();
        internal Zalvario.GPConnNet gpConn;
        #endregion

        public ElravioMain()
        {
            // The field lists tell table fields (which overflow) from single ones.
            string folder = Path.GetDirectoryName(typeof(ElravioMain).Assembly.Location);
            // A null from OpenXmlFile is filtered out, leaving an empty array rather than an array
            // with a null entry.
            StubReader.xmlDocuments = new[] { ElravioStub.OpenXmlFile(Path.Combine(folder, FieldListFileName)) }
                .Where(x => x != null).ToArray();

            // No E-13B font may be installed; the first family named MICR is used, else a plain one.
            using (var fonts = new InstalledFontCollection())
            {
                // Takes the first installed family whose name contains "MICR" in any case, in the
                // collection's order.
                MICRff = fonts.Families.FirstOrDefault(f => f.Name.IndexOf("MICR", appStringComparisonIgnoreCase) >= 0)
                    ?? FontFamily.GenericMonospace;
            }
            // The control owns this font and disposes it in Dispose.
            MICRFont = new Font(MICRff, MicrFontSize, FontStyle.Regular);

            gpConn = new Zalvario.GPConnNet();
        }

        internal void SetProperty(string name, string value)
        {
            // The indexer replaces an existing value, whereas Add would throw on a repeated name.
            properties[name] = value;
        }

        /// <summary>
        /// Hands the host's database login to the connection; true when it is connected.
        /// </summary>
        public bool SetCredentials(string systemDBName, string companyDBName, string dsnName, string userName, string password)
        {
            return gpConn.SetCredentials(systemDBName, companyDBName, dsnName, userName, password);
        }

        /// <summary>
        /// Reads an attachment's bytes and file name from the host's database; empty when not found.
        /// </summary>
        internal byte[] FileRetrieve(string attachmentID, out string fileName)
        {
            return gpConn.GetFile_coAttachmentItems(attachmentID, out fileName);
        }

        /// <summary>
        /// Returns the name unchanged when no file has it, else the first free "name (n).ext".
        /// </summary>
        internal static string RenameFileIfNecessary(string fileName)
        {
            string newName = fileName;
            // Each candidate is built from the original name, so when "a.pdf" and "a (1).pdf"
            // exist the result is "a (2).pdf", never "a (1) (2).pdf".
            for (int i = 1; File.Exists(newName); i++)
            {
                newName = Path.Combine(Path.GetDirectoryName(fileName), string.Format(appCulture, "{0} ({1}){2}",
                    Path.GetFileNameWithoutExtension(fileName), i, Path.GetExtension(fileName)));
            }
            return newName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (PreviewWindow != null) PreviewWindow.Close();
                foreach (PrintQueue queue in QueueList) queue.ClearImages();
                if (MICRFont != null) MICRFont.Dispose();
                if (gpConn != null) gpConn.Dispose();
            }
            // Runs whether or not disposing is true, so the base control always releases its own
            // resources.
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// The cache's value type, wrapping the shared Font.
    /// </summary>
    internal class FontObj
    {
        public Font FontFont;
    }

    /// <summary>
    /// Filled by Font.ToLogFont and read back by Font.FromLogFont.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal class LOGFONT
    {
        /// <summary>
        /// Field order and types must stay as they are, because sequential layout maps them one to
        /// one onto the native LOGFONT structure.
        /// </summary>
        public int lfHeight;
        public int lfWidth;
        public int lfEscapement;
        public int lfOrientation;
        public int lfWeight;
        public byte lfItalic;
        public byte lfUnderline;
        public byte lfStrikeOut;
        public byte lfCharSet;
        public byte lfOutPrecision;
        public byte lfClipPrecision;
        public byte lfQuality;
        public byte lfPitchAndFamily;
        /// <summary>
        /// The native face name is a fixed 32-character buffer that includes its terminator, so
        /// longer names are cut.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string lfFaceName;
    }
}
