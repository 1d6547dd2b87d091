/*
 * Prints checks through a layout stored via Host, and verifies the output by reading back the PDF
 * files CUPS writes and running command-line PDF tools on them. The static Layout is converted
 * from sample.stb and attached once, and PreviewTests reads it too. Printer and TrayPrinter come
 * from host settings. PrintedFiles records the output folder's contents, runs the print, polls
 * until enough new files appear and lpstat shows no queued jobs, and then orders the new files by
 * job number. Printed turns each file into one text per page, split on form feeds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Example;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using Xunit;

// The printer stand-in's output is read back by order of arrival, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxriZa.Tests
{
    /// <summary>
    /// The jobs that read layouts from the host's database and print them: on the printer
    /// stand-in (CUPS writing PDFs), to PDF files, and existing PDFs through the print utility.
    /// </summary>
    public class PrintTests : IDisposable
    {
        /// <summary>
        /// A static initializer, so the conversion and attachment happen once for all tests that
        /// read it.
        /// </summary>
        internal static readonly string Layout = StoreLayout();
        internal static readonly string Printer = Host.Setting("ZALVARIO_PRINTER");
        private static readonly string TrayPrinter = Host.Setting("ZALVARIO_TRAY_PRINTER");
        private readonly string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly ElravioMain engine = new ElravioMain();

        public PrintTests()
        {
            Directory.CreateDirectory(dir);
            Assert.True(Host.Login(engine));
        }

        public void Dispose()
        {
            engine.Dispose();
        }

        /// <summary>
        /// Works on a copy under a random temp name so the conversion writes its .stbx beside that
        /// copy. The converted file has the same base name, and the value Host.Attach returns is
        /// what later calls use as the layout's attachment ID.
        /// </summary>
        private static string StoreLayout()
        {
            string stb = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".stb");
            File.Copy("sample.stb", stb);
            using (var engine = new ElravioMain()) Assert.True(engine.ConvertStbToStbx(stb));
            return Host.Attach(Path.ChangeExtension(stb, ".stbx"));
        }

        private static string Run(string tool, string args)
        {
            var start = new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                // All output is read before WaitForExit, so a child that fills the output pipe
                // cannot block while the parent waits.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// The PDF files the print call leaves in the printer stand-in's output, in the order the
        /// jobs came.
        /// </summary>
        private static List<string> PrintedFiles(Func<bool> print, int files)
        {
            string folder = Host.Setting("ZALVARIO_PDF_OUT");
            // Files already in the folder from earlier tests are left out of the result.
            var before = new HashSet<string>(Directory.GetFiles(folder));
            Assert.True(print());
            List<string> found = null;
            // Up to 120 checks, half a second apart, give about a minute. The loop stops once at
            // least the expected number of files are new and "lpstat -o" prints nothing, meaning
            // no job is still queued. On timeout, whatever was found is returned.
            for (int i = 0; i < 120; i++, Thread.Sleep(500))
            {
                found = Directory.GetFiles(folder).Where(f => !before.Contains(f)).ToList();
                if (found.Count >= files && Run("lpstat", "-o").Trim().Length == 0) break;
            }
            Thread.Sleep(500);
            // Sorts by the number after the last "job_", so for example job_12 comes after job_9
            // numerically, not as text. A name without that number makes int.Parse throw.
            return found.OrderBy(f => int.Parse(f.Substring(f.LastIndexOf("job_") + 4).Replace(".pdf", ""))).ToList();
        }

        /// <summary>
        /// The text of each printed file, one string a page.
        /// </summary>
        internal static List<string[]> Printed(Func<bool> print, int files)
        {
            // "-" sends pdftotext's output to stdout, and -layout keeps text in its printed
            // columns. The trailing form feed is trimmed so no empty last page appears.
            return PrintedFiles(print, files).Select(f => Run("pdftotext", "-layout \"" + f + "\" -").TrimEnd('\f').Split('\f')).ToList();
        }

        private static string PdfPages(string file)
        {
            // Takes the "Pages:" line of pdfinfo and drops its six-character label.
            return Run("pdfinfo", "\"" + file + "\"").Split('\n').First(l => l.StartsWith("Pages:")).Substring(6).Trim();
        }

        // ---- Layouts and images from the host's database ----

        [Fact]
        public void FieldsOfAStoredLayoutAreListed()
        {
            // The returned count is the number of fields, and names are read from 1 up to that
            // count. Index count + 1 gives "", as the last assertion checks.
            int count = engine.LoadStbxForParse(1, Layout);
            var names = Enumerable.Range(1, count).Select(engine.GetStbxFieldName).ToList();
            Assert.Contains("General Information:Payee Name", names);
            Assert.Contains("Stub Information:Amount Paid", names);
            Assert.Contains("General Information:MICR", names);
            Assert.Contains("Logical Fields:Signature", names);
            Assert.Equal("", engine.GetStbxFieldName(count + 1));
        }

        [Fact]
        public void UnknownAttachmentsAndLoginsAreRefused()
        {
            // A random GUID is not an attachment, so no fields load and the engine records the
            // exception code checked below.
            Assert.Equal(0, engine.LoadStbxForParse(1, Guid.NewGuid().ToString()));
            string category, message;
            int code;
            engine.GetException(out category, out code, out message);
            Assert.Equal(10003, code);
            // An engine whose login was refused cannot load even the real layout.
            using (var other = new ElravioMain())
            {
                Assert.False(other.SetCredentials("DYNAMICS", "TWO", Host.Setting("ZALVARIO_DSN"), "zalvario", "wrong"));
                Assert.Equal(0, other.LoadStbxForParse(1, Layout));
            }
            // A refused login leaves the engine ready for the right one.
            Assert.False(engine.SetCredentials("DYNAMICS", "TWO", Host.Setting("ZALVARIO_DSN"), "zalvario", "wrong"));
            Assert.True(Host.Login(engine));
            Assert.NotEqual(0, engine.LoadStbxForParse(1, Layout));
        }

        [Fact]
        public void ImagesComeFromAttachmentsByIdAndOthersDoNot()
        {
            string png = Path.Combine(dir, "logo.png");
            using (var bitmap = new Bitmap(4, 3)) bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
            engine.SetCurrentQueue(1);
            engine.ActiveQueue = engine.AddQueue(1);
            // The attached image is 4 by 3, so a width of 4 shows the bitmap came from that
            // attachment. The layout attachment is not an image and gives null.
            Image image = engine.ReadImageUsingAttachmentID(Host.Attach(png));
            Assert.Equal(4, image.Width);
            Assert.Null(engine.ReadImageUsingAttachmentID(Layout));
        }

        [Fact]
        public void LineStyleNamesOfAConvertedLayoutAreKept()
        {
            string fileName;
            var doc = new XmlDocument();
            // FileRetrieve returns the stored bytes, which are parsed as XML and passed to the
            // stub reader.
            doc.Load(new MemoryStream(engine.FileRetrieve(Layout, out fileName)));
            StubFile stub = engine.StubReader.OpenStubFile(Layout, doc);
            // After conversion, the signature line keeps its dashed style and the first plain line
            // stays solid.
            Assert.Equal(DashStyle.Dash, stub.SigLines[0].LineStyle);
            Assert.Equal(DashStyle.Solid, stub.Lines[0].LineStyle);
        }

        // ---- Printing on printers, with overflow, copies and trays ----

        [Fact]
        public void ACheckPrintsItsPayeeAmountAndDate()
        {
            // The last argument sets how many stub lines the check gets. Three fit on one page, so
            // no "Continued" mark appears.
            Host.SendCheck(engine, 0, 1, "Acme Supply Co", "1234.5", 3);
            var pages = Printed(() => engine.PrintCheck(0, 1, "Payables", Printer, "", Layout, "", "", "", ""), 1).Single();
            Assert.Single(pages);
            Assert.Contains("Acme Supply Co", pages[0]);
            // The amount text "1234.5" is printed with a currency sign, a thousands separator and
            // two decimals.
            Assert.Contains("$1,234.50", pages[0]);
            Assert.Contains("07/04/2026", pages[0]);
            Assert.Contains("2026-06-03", pages[0]);
            Assert.Contains("$61.50", pages[0]);
            Assert.DoesNotContain("Continued", pages[0]);
        }

        [Fact]
        public void StubLinesBeyondOnePageGoOnOverflowPages()
        {
            // With 30 stub lines, lines up to INV-2-18 fit on the check page and the rest move to
            // the overflow page. The overflow page carries no payee and no "Continued" mark.
            Host.SendCheck(engine, 0, 2, "Northwind Traders", "98765.43", 30);
            var pages = Printed(() => engine.PrintCheck(0, 2, "Payables", Printer, "", Layout, "", "", Layout, ""), 1).Single();
            Assert.Equal(2, pages.Length);
            Assert.Contains("INV-2-18", pages[0]);
            Assert.DoesNotContain("INV-2-19", pages[0]);
            Assert.Contains("Continued", pages[0]);
            Assert.Contains("INV-2-19", pages[1]);
            Assert.Contains("INV-2-30", pages[1]);
            Assert.Contains("$4,665.00", pages[1]);
            Assert.DoesNotContain("Northwind Traders", pages[1]);
            Assert.DoesNotContain("Continued", pages[1]);
        }

        [Fact]
        public void EachCopyStartsOnItsCheckPage()
        {
            Host.SendCheck(engine, 0, 2, "Northwind Traders", "98765.43", 30);
            // Two copies of a check with an overflow page make four pages. The second copy starts
            // again with its check page, and the copy text from the last argument appears on it.
            var pages = Printed(() => engine.PrintCopy(0, 2, "Payables", Printer, "", Layout, "", "", Layout, 2, "VOID"), 1).Single();
            Assert.Equal(4, pages.Length);
            Assert.Contains("Northwind Traders", pages[2]);
            Assert.Contains("VOID", pages[2]);
            Assert.Contains("INV-2-30", pages[3]);
        }

        [Fact]
        public void OverflowForAnotherPrinterPrintsInASecondPass()
        {
            Host.SendCheck(engine, 0, 2, "Northwind Traders", "98765.43", 30);
            // Naming TrayPrinter as the overflow printer sends the overflow page as a separate
            // job. That job makes a second file, which sorts after the check page by job number.
            var files = Printed(() => engine.PrintCheck(0, 2, "Payables", Printer, "", Layout, TrayPrinter, "", Layout, ""), 2);
            Assert.Equal(2, files.Count);
            Assert.Contains("Northwind Traders", files[0].Single());
            Assert.Contains("INV-2-30", files[1].Single());
        }

        [Fact]
        public void PrintersAndTraysAreListed()
        {
            // Printers and trays are read by index until "", with at most 20 and 10 tries. An
            // empty printer name gives no trays.
            var printers = Enumerable.Range(0, 20).Select(engine.GetListOfPrinters).TakeWhile(p => p != "").ToList();
            Assert.Contains(Printer, printers);
            Assert.Contains(TrayPrinter, printers);
            var trays = Enumerable.Range(0, 10).Select(i => engine.GetListOfBins(i, TrayPrinter)).TakeWhile(b => b != "").ToList();
            Assert.Contains("Tray 1", trays);
            Assert.Equal("", engine.GetListOfBins(0, ""));
        }

        [Fact]
        public void AnUnknownLayoutStopsThePrint()
        {
            Host.SendCheck(engine, 0, 1, "Acme Supply Co", "1", 1);
            // An unknown layout fails the print with the same code as an unknown attachment. A
            // check number that was never sent also fails.
            Assert.False(engine.PrintCheck(0, 1, "Payables", Printer, "", Guid.NewGuid().ToString(), "", "", "", ""));
            string category, message;
            int code;
            engine.GetException(out category, out code, out message);
            Assert.Equal(10003, code);
            Assert.False(engine.PrintCheck(0, 99, "Payables", Printer, "", Layout, "", "", "", ""));
        }

        // ---- Printing to PDF files ----

        [Fact]
        public void ChecksPrintToOnePdfFileWithTheirOverflowPages()
        {
            Host.SendTwoChecks(engine, 1);
            // These calls only queue the work; the PDF is written when PrintQueue runs. Both
            // checks name the same file, so their pages end up in one PDF, and the second check's
            // overflow layout adds the third page.
            Assert.True(engine.PrintCheckToPDF(1, 1, "Payables", dir, "checks", Layout, "", ""));
            Assert.True(engine.PrintCheckToPDF(1, 2, "Payables", dir, "checks", Layout, Layout, ""));
            Assert.True(engine.PrintQueue(1));
            string pdf = Path.Combine(dir, "checks.pdf");
            Assert.Equal("3", PdfPages(pdf));
            string[] pages = Run("pdftotext", "-layout \"" + pdf + "\" -").Split('\f');
            Assert.Contains("Acme Supply Co", pages[0]);
            Assert.Contains("$1,234.50", pages[0]);
            Assert.Contains("07/04/2026", pages[0]);
            Assert.Contains("$98,765.43", pages[1]);
            Assert.Contains("INV-2-30", pages[2]);
        }

        [Fact]
        public void CopiesToPdfAddTheirPagesAndBlankNamesAreRefused()
        {
            Host.SendCheck(engine, 1, 1, "Acme Supply Co", "1234.5", 3);
            Assert.True(engine.PrintCopyToPDF(1, 1, "Payables", dir, "copies", Layout, "", "COPY"));
            // Two copies queued to the same file name make a two-page PDF.
            Assert.True(engine.PrintCopyToPDF(1, 1, "Payables", dir, "copies", Layout, "", "COPY"));
            Assert.True(engine.PrintQueue(1));
            Assert.Equal("2", PdfPages(Path.Combine(dir, "copies.pdf")));
            // Blank input is refused with a message in the static LastErrorMessage. A blank layout
            // gives the message with nothing after its colon.
            Assert.False(engine.PrintCheckToPDF(1, 1, "Payables", "", "x", Layout, "", ""));
            Assert.Equal("PDFPath can not be blank", ElravioMain.LastErrorMessage);
            Assert.False(engine.PrintCopyToPDF(1, 1, "Payables", dir, "", Layout, "", ""));
            Assert.Equal("PDFFileName can not be blank", ElravioMain.LastErrorMessage);
            Assert.False(engine.PrintCopyToPDF(1, 1, "Payables", dir, "x", "", "", ""));
            Assert.Equal("Check stub file is not valid: ", ElravioMain.LastErrorMessage);
        }

        /// <summary>
        /// Prints check 1 to a PDF file through a stored layout of one check region holding the
        /// given fields, and returns the file.
        /// </summary>
        private string PrintThroughLayout(string name, string fields)
        {
            string layout = Path.Combine(dir, name + ".stbx");
            // A minimal layout: an 8.5 by 11 page with one check region 800 wide and 350 high
            // holding the given fields. The check is sent with no stub lines, so only the region
            // prints.
            File.WriteAllText(layout, "<StubFile Name=\"" + name + ".stbx\" Product=\"Payables\" Height=\"11.00\" Width=\"8.50\">"
                + "<Region Type=\"Check Region\" Name=\"Check\" Top=\"0\" Left=\"0\" Height=\"350\" Width=\"800\" MICRLine=\"0\">"
                + fields + "</Region></StubFile>");
            Host.SendCheck(engine, 1, 1, "Acme Supply Co", "1234.5", 0);
            Assert.True(engine.PrintCheckToPDF(1, 1, "Payables", dir, name, Host.Attach(layout), "", ""));
            Assert.True(engine.PrintQueue(1));
            return Path.Combine(dir, name + ".pdf");
        }

        [Fact]
        public void AWordWrappingFieldWrapsWithinItsBox()
        {
            // The memo field's box is 200 wide and 80 high, so its text must break onto more than
            // one line.
            string pdf = PrintThroughLayout("memo", "<Field Type=\"Single Text\" Name=\"General Information::Memo Word Wrapping\" Top=\"80\" Left=\"100\" Height=\"80\""
                + " Width=\"200\" FontName=\"Arial\" FontSize=\"10\" Align=\"Left\" FontStyle=\"Regular\" />");
            string[] lines = Run("pdftotext", "-layout \"" + pdf + "\" -")
                .Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && l != "\f").ToArray();
            Assert.True(lines.Length > 1);
            Assert.StartsWith("Payment for the invoices", lines.First());
            Assert.EndsWith("Acme Supply Co", lines.Last());
        }

        [Fact]
        public void PdfTextKeepsCombinedFontStylesAndFilledBoxesStayOpaque()
        {
            string pdf = PrintThroughLayout("styles",
                "<Field Type=\"Label\" Name=\"Plain\" Top=\"20\" Left=\"100\" Height=\"20\" Width=\"200\" FontName=\"Arial\" FontSize=\"10\" Align=\"Left\" FontStyle=\"Regular\" />"
                + "<Field Type=\"Label\" Name=\"Boxed\" Top=\"100\" Left=\"100\" Height=\"100\" Width=\"300\" FontName=\"Arial\" FontSize=\"10\" Align=\"Left\" FontStyle=\"Regular\" WhiteOnBlack=\"1\" />"
                + "<Field Type=\"Label\" Name=\"Styled\" Top=\"250\" Left=\"100\" Height=\"20\" Width=\"200\" FontName=\"Arial\" FontSize=\"10\" Align=\"Left\" FontStyle=\"Bold Italic\" />");
            // The "Bold Italic" style must reach the PDF as a single combined font, which pdffonts
            // lists.
            Assert.Contains("BoldItalic", Run("pdffonts", "\"" + pdf + "\""));
            // Renders the page at 50 dpi into styles.png; -singlefile keeps a page number out of
            // the name.
            Run("pdftoppm", "-r 50 -png -singlefile \"" + pdf + "\" \"" + Path.Combine(dir, "styles") + "\"");
            using (var page = new Bitmap(Path.Combine(dir, "styles.png")))
                Assert.True(page.GetPixel(160, 80).GetBrightness() < 0.5f);
        }

        // ---- Existing PDFs through the PDF print utility ----

        private string WritePdf(string text)
        {
            // PDFsharp needs a font resolver before any XFont is made. The setting is global to
            // the process, so it is assigned only when none is set yet.
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new FontResolver();
            var document = new PdfDocument();
            using (XGraphics gfx = XGraphics.FromPdfPage(document.AddPage()))
                gfx.DrawString(text, new XFont("Arial", 20), XBrushes.Black, 72, 72);
            // The file is named after its text, so each printed job can be matched to its source
            // PDF.
            string file = Path.Combine(dir, text + ".pdf");
            document.Save(file);
            return file;
        }

        [Fact]
        public void QueuedPdfsAllGoToThePrinterTray()
        {
            // The utility is looked up four levels above the test binaries' folder.
            string tool = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/pdfprint"));
            // A path with no file behind it is refused at initialization.
            Assert.False(engine.InitializePDFPrinter(Path.Combine(dir, "missing")));
            Assert.True(engine.InitializePDFPrinter(tool));
            Assert.True(engine.PrintPDF(1, WritePdf("FirstVoucher"), TrayPrinter, "Tray 1"));
            Assert.True(engine.PrintPDF(1, WritePdf("SecondVoucher"), TrayPrinter, "Tray 1"));
            // The printer stand-in names each job's file after the printed PDF.
            var files = PrintedFiles(() => engine.PrintQueue(1), 2);
            Assert.Contains("FirstVoucher", files[0]);
            Assert.Contains("SecondVoucher", files[1]);
            // The tray named in the call must reach the second job as its input slot.
            Assert.Contains("InputSlot=Tray1", Run("pdfinfo", "\"" + files[1] + "\""));
        }

        [Fact]
        public void APdfPrintUtilityThatFailsFailsThePrint()
        {
            string tool = Path.Combine(dir, "tool");
            // The script exists, so initialization accepts it.
            File.WriteAllText(tool, "#!/bin/bash\nexit 0\n");
            Assert.True(engine.InitializePDFPrinter(tool));
            // Not executable: the utility cannot start.
            Assert.False(engine.PrintPDF(0, WritePdf("Voucher"), TrayPrinter, ""));
        }
    }
}
