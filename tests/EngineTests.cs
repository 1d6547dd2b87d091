/*
 * Runs the engine's non-printing jobs against a sample layout file and in-memory queues. Tests
 * covered: converting .stb layouts to .stbx, round-tripping packed pictures, running the
 * command-line host without the host's component, validating records, clamping or rescaling tuning
 * values, and storing, reading back, clearing and deleting queued check data. Each file test works
 * on a copy made by TempCopy, so the generated .stbx lands beside the copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace IxriZa.Tests
{
    /// <summary>
    /// Jobs the host runs without printing: tuning, layouts, check data and queues.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// Copies the file into a new randomly named temporary folder. Outputs written beside it
        /// then cannot clash between tests, and the original sample is never changed.
        /// </summary>
        private static string TempCopy(string file)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string copy = Path.Combine(dir, Path.GetFileName(file));
            File.Copy(file, copy);
            return copy;
        }

        [Fact]
        public void ConvertStbToStbxWritesTheLayoutAsXmlOnce()
        {
            string stb = TempCopy("sample.stb");
            using (var engine = new ElravioMain())
            {
                Assert.True(engine.ConvertStbToStbx(stb));
                // An existing .stbx is never overwritten.
                Assert.False(engine.ConvertStbToStbx(stb));
            }
            var doc = new XmlDocument();
            doc.Load(Path.ChangeExtension(stb, ".stbx"));
            // The width is checked as the text "8.50", which shows the two-decimal formatting of
            // the root attributes.
            Assert.Equal("8.50", doc.DocumentElement.GetAttribute("Width"));
            var field = (XmlElement)doc.SelectSingleNode("//Field[@Name='Stub Information::Amount Paid']");
            Assert.Equal("Multi Currency", field.GetAttribute("Type"));
            Assert.Equal("1", field.GetAttribute("Total"));

            // Font style 3 is bold and italic together.
            string styled = TempCopy("sample.stb");
            // Reading and writing with this same single-byte encoding keeps each 0xFF field
            // separator and every other byte unchanged while a string replace edits one record.
            var latin1 = System.Text.Encoding.GetEncoding(28591);
            File.WriteAllText(styled, File.ReadAllText(styled, latin1).Replace("\u00ffArial\u00ff9\u00ff1\u00ff1\r\n", "\u00ffArial\u00ff9\u00ff1\u00ff3\r\n"), latin1);
            using (var engine = new ElravioMain()) Assert.True(engine.ConvertStbToStbx(styled));
            doc.Load(Path.ChangeExtension(styled, ".stbx"));
            Assert.Equal("Bold Italic", ((XmlElement)doc.SelectSingleNode("//Field[@Name='Date']")).GetAttribute("FontStyle"));
        }

        [Fact]
        public void PicturesPackedAfterALayoutReadBackUnderTheirNames()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<StubFile Name=\"a.stbz\" />");
            using (var image = new System.Drawing.Bitmap(4, 4))
                doc.InnerXml += SaveStbzFile.ExportImagesToXMLComment(new Dictionary<string, System.Drawing.Image> { { "logo--v2.png", image } });
            Dictionary<string, System.Drawing.Image> images;
            Assert.True(ReadStubFile.ReadXML(doc, out images));
            Assert.Equal(4, images["logo--v2.png"].Width);
        }

        [Fact]
        public void WithoutTheHostsComponentALayoutConvertsAndTheEngineCloses()
        {
            string stb = TempCopy("sample.stb");
            // An empty registry: the host's component is not installed.
            var start = new System.Diagnostics.ProcessStartInfo("mono", "Example.exe convert \"" + stb + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            // Points the runtime's registry at the empty temporary folder, so the host's component
            // cannot be found there.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.GetDirectoryName(stb);
            using (var host = System.Diagnostics.Process.Start(start))
            {
                // The host prints the path of the .stbx it wrote; a matching path and a zero exit
                // code show conversion and shutdown both succeeded.
                Assert.Equal(Path.ChangeExtension(stb, ".stbx"), host.StandardOutput.ReadToEnd().Trim());
                host.WaitForExit();
                Assert.Equal(0, host.ExitCode);
            }
        }

        [Fact]
        public void ValidateStbReportsBadRecords()
        {
            string good = TempCopy("sample.stb");
            string bad = Path.Combine(Path.GetDirectoryName(good), "bad.stb");
            // Appends one short record (CR LF ended, 0xFF separated) to a valid layout; validation
            // must then fail and name the record's kind in the errors.
            File.WriteAllBytes(bad, File.ReadAllBytes(good).Concat(new byte[] { (byte)'8', 0xFF, (byte)'X', 0xFF, (byte)'0', 0x0D, 0x0A }).ToArray());
            using (var engine = new ElravioMain())
            {
                string errors;
                Assert.True(engine.ValidateStb(good, out errors));
                Assert.Equal(string.Empty, errors);
                Assert.False(engine.ValidateStb(bad, out errors));
                Assert.Contains("Label", errors);
                // A short Multi Text Reverse record is reported like any other.
                File.WriteAllBytes(bad, File.ReadAllBytes(good).Concat(System.Text.Encoding.ASCII.GetBytes("257|Stub Information::Memo|0|20|-395|200|-650|0|0|0|Arial|9\r\n").Select(b => b == (byte)'|' ? (byte)0xFF : b)).ToArray());
                Assert.False(engine.ValidateStb(bad, out errors));
                Assert.Contains("Multi Text Reverse", errors);
                // A path that does not exist, here a .txt beside the bad file, also returns false.
                Assert.False(engine.ValidateStb(Path.ChangeExtension(bad, ".txt"), out errors));
            }
        }

        [Fact]
        public void AdjustBaseValueTakesKnownNamesOnly()
        {
            using (var engine = new ElravioMain())
            {
                // Values are not stored as given: the asserts pin the engine's derived results,
                // e.g. printx -5 reads back as AdjustX 22, VOIDFONTSIZE 12 as 30, a red component
                // of 300 as 211 and a MICR size of 50 as 10. Lowercase names are accepted.
                Assert.True(engine.AdjustBaseValue("printx", "-5"));
                Assert.Equal(22f, engine.AdjustX);
                Assert.True(engine.AdjustBaseValue("VOIDFONTSIZE", "12"));
                Assert.Equal(30, engine.VoidFontSize);
                Assert.True(engine.AdjustBaseValue("VOIDFONTCOLORR", "300"));
                System.Drawing.Color voidColor = engine.VoidFontColor;
                Assert.Equal(211, voidColor.R);
                Assert.True(engine.AdjustBaseValue("MICRFONTSIZE", "50"));
                Assert.Equal(10f, engine.MICRFont.Size);
                // Unknown names and a null name both return false rather than throwing.
                Assert.False(engine.AdjustBaseValue("NOSUCHNAME", "1"));
                Assert.False(engine.AdjustBaseValue(null, "1"));
            }
        }

        [Fact]
        public void CheckDataSentComesBackFromTheQueue()
        {
            using (var engine = new ElravioMain())
            {
                Example.Host.SendCheck(engine, 3, 7, "Acme Supply Co", "1234.5", 2);
                Example.Host.SendCheck(engine, 3, 8, "Northwind Traders", "10", 1);
                int remaining;
                // The out value reports how many further values remain after the one read. Payee
                // Name has one value, so 0 is left, while Document Number at index 0 leaves 1.
                Assert.Equal("Acme Supply Co", engine.GetValue(out remaining, 3, 7, "General Information", "Payee Name", 0));
                Assert.Equal(0, remaining);
                Assert.Equal("7/4/2026", engine.GetValue(out remaining, 3, 7, "General Information", "Check Date", 0));
                Assert.Equal("INV-7-1", engine.GetValue(out remaining, 3, 7, "Stub Information", "Document Number", 0));
                Assert.Equal(1, remaining);
                // An index past the stored values returns an empty string with remaining set to
                // -1.
                Assert.Equal("", engine.GetValue(out remaining, 3, 7, "Stub Information", "Document Number", 5));
                Assert.Equal(-1, remaining);
                // An unknown check id or category also returns an empty string, not an error.
                Assert.Equal("", engine.GetValue(out remaining, 3, 9, "General Information", "Payee Name", 0));
                Assert.Equal("", engine.GetValue(out remaining, 3, 7, "No Such Category", "Payee Name", 0));
                Assert.Equal(2, engine.GetCheckCount(3));
                Assert.Equal(new List<int> { 7, 8 }, engine.GetCheckIds(3));
                Assert.Equal(0, engine.GetPrintJobCount(3));
                // A queue that was never used reports -1 checks, unlike an existing empty queue,
                // which reports 0.
                Assert.Equal(-1, engine.GetCheckCount(4));
            }
        }

        [Fact]
        public void SendCallsOutOfOrderFail()
        {
            using (var engine = new ElravioMain())
            {
                Assert.True(engine.BeginCheck(1, 1));
                // Fields and values are refused until a category has been sent for the current
                // check.
                Assert.False(engine.SendField("Payee Name"));
                Assert.False(engine.SendValue("x"));
                Assert.False(engine.SendDateValue("1", "1", "2026"));
                Assert.True(engine.SendCategory("General Information"));
                Assert.True(engine.SendField("Check Date"));
                // A bad month is stored as the 0 or 13 sentinel, which reads back as such.
                Assert.True(engine.SendDateValue("14", "2", "2026"));
                Assert.True(engine.SendDateValue("0", "2", "2026"));
                int remaining;
                // Each SendDateValue adds another value to the same field, read back in order as
                // month/day/year.
                Assert.Equal("13/2/2026", engine.GetValue(out remaining, 1, 1, "General Information", "Check Date", 0));
                Assert.Equal("0/2/2026", engine.GetValue(out remaining, 1, 1, "General Information", "Check Date", 1));
            }
        }

        [Fact]
        public void QueuesAreClearedAndDeleted()
        {
            using (var engine = new ElravioMain())
            {
                Example.Host.SendCheck(engine, 5, 1, "Acme Supply Co", "10", 1);
                // Clearing jobs keeps the queued checks, so the count stays 1; ClearQueue then
                // removes the checks but keeps the queue.
                Assert.True(engine.ClearJobsInQueue(5));
                Assert.Equal(1, engine.GetCheckCount(5));
                Assert.True(engine.ClearQueue(5));
                Assert.Equal(0, engine.GetCheckCount(5));
                // After deletion the queue reports -1, and every later operation on it returns
                // false.
                Assert.True(engine.DeleteQueue(5));
                Assert.Equal(-1, engine.GetCheckCount(5));
                Assert.False(engine.ClearQueue(5));
                Assert.False(engine.DeleteQueue(5));
                Assert.False(engine.ClearJobsInQueue(5));
                Assert.False(engine.PrintQueue(5));
                // Queue 0 is emptied but kept.
                engine.SetCurrentQueue(0);
                // Deleting queue 0 still returns true.
                Assert.True(engine.DeleteQueue(0));
                Assert.Equal(0, engine.GetCheckCount(0));
            }
        }
    }
}
