/*
 * Drives the engine's preview window and reads its private controls by reflection to check the
 * page count, paging, zoom, the size and zoom kept for the next preview, and printing from the
 * preview. The constructor logs in, sends two checks to queue 1 through Host, and prints each of
 * them through the printer and layout from PrintTests. This leaves queue 1 holding jobs before any
 * test previews it. Drawn turns the page panel into PNG bytes, so two renderings can be compared
 * byte for byte.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Example;
using Xunit;

namespace IxriZa.Tests
{
    /// <summary>
    /// The preview window under Xvfb: its pages, paging, zoom, kept place, and printing.
    /// </summary>
    public class PreviewTests : IDisposable
    {
        private readonly ElravioMain engine = new ElravioMain();

        public PreviewTests()
        {
            Assert.True(Host.Login(engine));
            Host.SendTwoChecks(engine, 1);
            for (int check = 1; check <= 2; check++)
                Assert.True(engine.PrintCheck(1, check, "Payables", PrintTests.Printer, "", PrintTests.Layout, "", "", PrintTests.Layout, ""));
        }

        public void Dispose()
        {
            engine.Dispose();
        }

        /// <summary>
        /// Reads a private instance field by name. GetField returns null for a name that does not
        /// exist, so a renamed control makes this throw.
        /// </summary>
        private static T Field<T>(object window, string name)
        {
            return (T)window.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
        }

        /// <summary>
        /// The page panel as drawn now, as PNG bytes.
        /// </summary>
        private static byte[] Drawn(Form window)
        {
            // Lets pending window messages run, so the capture shows the page or zoom just set.
            Application.DoEvents();
            var panel = Field<Panel>(window, "Preview1");
            using (var bitmap = new Bitmap(panel.Width, panel.Height))
            using (var stream = new MemoryStream())
            {
                panel.DrawToBitmap(bitmap, new Rectangle(0, 0, panel.Width, panel.Height));
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        [Fact]
        public void PreviewPagesThroughCheckAndOverflowPagesAndZooms()
        {
            Assert.True(engine.PreviewCheck(1, "Payables", PrintTests.Layout, PrintTests.Layout, true, ""));
            Form window = engine.PreviewWindow;
            // The two checks from the constructor make three pages, one of them an overflow page.
            Assert.Equal("3 Pages", Field<ToolStripLabel>(window, "lblPages").Text);
            byte[] first = Drawn(window);
            Field<ToolStripButton>(window, "bnNextPage").PerformClick();
            byte[] second = Drawn(window);
            // The next page must draw differently from the first.
            Assert.False(first.SequenceEqual(second));
            Field<ToolStripComboBox>(window, "cbZoom").Text = "200%";
            // Choosing a zoom entry sets the static fZoom. Because it is static, the zoom is
            // shared by every engine in the process.
            Assert.Equal(2f, ElravioMain.fZoom);
            Assert.False(second.SequenceEqual(Drawn(window)));
            Assert.True(engine.PreviewClose());
            Assert.Null(engine.PreviewWindow);
            // Closing disposes the window and clears PreviewWindow.
            Assert.True(window.IsDisposed);

            // A queue with no jobs previews no pages, and its window can still be resized.
            engine.SetCurrentQueue(7);
            // Queue 7 received no checks in this test.
            Assert.True(engine.PreviewCheck(7, "Payables", PrintTests.Layout, "", false, ""));
            Assert.Equal("0 Pages", Field<ToolStripLabel>(engine.PreviewWindow, "lblPages").Text);
            // Resizing a preview with no pages must not throw.
            engine.PreviewWindow.Size = new Size(640, 480);
            Assert.True(engine.PreviewClose());
        }

        [Fact]
        public void PlaceSizeAndZoomAreKeptForTheNextPreview()
        {
            Assert.True(engine.PreviewCheck(1, "Payables", PrintTests.Layout, "", false, ""));
            engine.PreviewWindow.Size = new Size(700, 500);
            Field<ToolStripComboBox>(engine.PreviewWindow, "cbZoom").Text = "150%";
            Assert.True(engine.PreviewClose());
            Assert.True(engine.PreviewCheck(1, "Payables", PrintTests.Layout, "", false, ""));
            Assert.Equal(new Size(700, 500), engine.PreviewWindow.Size);
            // The zoom reads back as "150", without the percent sign.
            Assert.Equal("150", Field<ToolStripComboBox>(engine.PreviewWindow, "cbZoom").Text);
            // Previewed with false as the fifth argument, the window hides its print button.
            Assert.False(Field<ToolStripButton>(engine.PreviewWindow, "bnPrint").Visible);
            engine.PreviewClose();
        }

        [Fact]
        public void PreviewInquiryShowsTheQueuesJobsUntilClosed()
        {
            string pages = null;
            // PreviewInquiry does not return while the window is open. A Forms timer ticks on the
            // message loop during that call, reads the label, and closes the window; without it
            // the test would wait forever.
            using (var timer = new Timer { Interval = 500 })
            {
                timer.Tick += (s, e) =>
                {
                    // Stopping first keeps the handler from running a second time.
                    timer.Stop();
                    pages = Field<ToolStripLabel>(engine.PreviewWindow, "lblPages").Text;
                    engine.PreviewClose();
                };
                timer.Start();
                engine.PreviewInquiry(true);
            }
            Assert.Equal("3 Pages", pages);
            Assert.Null(engine.PreviewWindow);
        }

        [Fact]
        public void PrintFromThePreviewPrintsTheQueue()
        {
            Assert.True(engine.PreviewCheck(1, "Payables", PrintTests.Layout, PrintTests.Layout, true, ""));
            // Lets the preview finish showing before it is printed.
            Application.DoEvents();
            // Waits for one output file and returns its pages as text.
            var pages = PrintTests.Printed(() => engine.PrintPreviewCheck(PrintTests.Printer, ""), 1).Single();
            Assert.Equal(3, pages.Length);
            Assert.Contains("Acme Supply Co", pages[0]);
            Assert.Contains("INV-2-30", pages[2]);
        }
    }
}
