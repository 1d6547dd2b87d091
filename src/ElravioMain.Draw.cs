/*
 * Draws one check page or overflow page of ActiveJob from its stub and the check's data. The
 * drawing rules are written once, against a PageCanvas: GdiCanvas draws on the printer's or the
 * preview's Graphics (DrawPage), PdfCanvas on a PDFsharp page (ProcessPDF). Stub units are 1/100
 * inch. A page holds the stub's OverflowSize table rows from ActiveJob.StartingIndex; when rows
 * remain, ActiveJob.NeedsOverflow is set for the caller to print another page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace IxriZa
{
    public partial class ElravioMain
    {
        /// <summary>
        /// Draws the page on gPage: the preview scrolled by hScroll/vScroll and zoomed by fZoom,
        /// paper moved by AdjustX/AdjustY. Errors are traced, never thrown.
        /// </summary>
        internal void DrawPage(bool isOverflow)
        {
            // Each page of ActiveJob is drawn by a single set of rules, DrawStubPage, which only
            // calls a PageCanvas. DrawPage sets the GDI+ transforms for preview or printer, and
            // ProcessPDF sizes a PDF page for each stub. DrawStubPage writes job.CurrentStub and
            // job.NeedsOverflow, and its callers read these after drawing. ProcessPDF uses them to
            // move StartingIndex on by the stub's OverflowSize and draw the next page. The
            // formatting helpers turn raw data strings into dates and amounts before DrawText
            // pads, turns and draws them. Both canvases measure and draw in stub units, so the
            // fill and void-size arithmetic is the same for paper and PDF.
            try
            {
                // The saved state is restored after the page, so the zoom, scroll or point
                // transforms do not carry into the next draw on gPage.
                GraphicsState state = gPage.Save();
                float fontScale = 1;
                if (bPreview)
                {
                    // With GDI+'s default prepend order, a point is zoomed first and then shifted,
                    // so hScroll and vScroll stay in device pixels at any zoom.
                    gPage.TranslateTransform(-hScroll, -vScroll);
                    gPage.ScaleTransform(fZoom, fZoom);
                }
                else
                {
                    // Points scaled to 1/100 inch place text and shapes alike under Mono, whose
                    // printer text ignores the Display unit; fonts grow back by the same scale.
                    gPage.PageUnit = GraphicsUnit.Point;
                    // 1 stub unit becomes 0.72 pt, which is 1/100 inch.
                    gPage.ScaleTransform(0.72f, 0.72f);
                    // Applied before the scale, so AdjustX and AdjustY are in stub units; 27 moves
                    // the drawing 0.27 inch left.
                    gPage.TranslateTransform(-AdjustX, -AdjustY);
                    // About 1.389, so a 10-point field font is created at about 13.89 and prints
                    // at 10 points after the 0.72 scale.
                    fontScale = 1 / 0.72f;
                }
                DrawStubPage(new GdiCanvas(gPage, fontScale), isOverflow);
                gPage.Restore(state);
            }
            catch (Exception ex)
            {
                // Written only when TraceLevelSwitch is at Error or above, and the rest of the
                // page is not drawn.
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ">>>ERROR<<< DrawPage: " + ex.Message);
                Trace.WriteLineIf(TraceLevelSwitch.TraceError, ex.StackTrace);
            }
        }

        /// <summary>
        /// The most table rows any table field of either stub has in the check's data.
        /// </summary>
        internal int CountLines(Dictionary<string, DataCategory> categories, StubFile checkStub, StubFile overflowStub)
        {
            // Example: table fields with 3 and 7 values give 7; a missing category or field counts
            // as 0, and a null stub is skipped.
            int lines = 0;
            foreach (StubFile stub in new[] { checkStub, overflowStub }.Where(s => s != null))
                foreach (StubRegion region in stub.Regions)
                    foreach (StubCategory category in region.Categories.Values)
                        foreach (StubField field in category.Fields.Values.SelectMany(f => f).Where(f => f.IsTable))
                            lines = Math.Max(lines, GetValues(categories, category.Name, field.Name).Count);
            return lines;
        }

        /// <summary>
        /// Writes the queue's jobs to PDF files, check and overflow pages as on paper; jobs with
        /// the same file name share one document.
        /// </summary>
        private void ProcessPDF()
        {
            // Sets a resolver only when none is set, keeping one that the host has already
            // installed.
            if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new FontResolver();
            var documents = new Dictionary<string, PdfDocument>();
            // Needs ActiveJob set on entry; each pass asks for the next job and takes NextJob,
            // ending when that is null.
            for (; ActiveJob != null; GetNextJobInQueue(), ActiveJob = NextJob)
            {
                PdfDocument document;
                string name = GetPDFName();
                // The name is the key, so jobs that give the same file name add their pages to one
                // document.
                if (!documents.TryGetValue(name, out document)) documents.Add(name, document = new PdfDocument());
                // Each job starts on its check page at row 0.
                ActiveJob.StartingIndex = 0;
                ActiveJob.IsOverflow = false;
                do
                {
                    StubFile stub = PageStub(ActiveJob.IsOverflow);
                    PdfPage page = document.AddPage();
                    // A stub 850 units wide gives an 8.5-inch page.
                    page.Width = XUnit.FromInch(stub.Width / 100.0);
                    page.Height = XUnit.FromInch(stub.Height / 100.0);
                    using (XGraphics gfx = XGraphics.FromPdfPage(page))
                    {
                        // PdfCanvas multiplies coordinates by 0.72 itself but not this transform,
                        // so the offsets are converted here; AdjustX 27 becomes 19.44 pt.
                        gfx.TranslateTransform(-AdjustX * 0.72, -AdjustY * 0.72);
                        DrawStubPage(new PdfCanvas(gfx), ActiveJob.IsOverflow);
                    }
                    if (ActiveJob.NeedsOverflow)
                    {
                        // Uses the stub DrawStubPage just drew; with OverflowSize 10, the next
                        // page shows rows 10 to 19.
                        ActiveJob.StartingIndex += ActiveJob.CurrentStub.OverflowSize;
                        ActiveJob.IsOverflow = true;
                    }
                } while (ActiveJob.NeedsOverflow);
            }
            foreach (KeyValuePair<string, PdfDocument> document in documents)
            {
                // Files are written only after every job has been drawn.
                document.Value.Save(document.Key);
                Trace.WriteLineIf(TraceLevelSwitch.TraceInfo, "PDF saved: " + document.Key);
            }
        }

        private StubFile PageStub(bool isOverflow)
        {
            // An overflow page falls back to the check stub when the job has no overflow stub.
            return isOverflow && ActiveJob.OverflowStub != null ? ActiveJob.OverflowStub : ActiveJob.CheckStub;
        }

        private static List<string> GetValues(Dictionary<string, DataCategory> categories, string category, string field)
        {
            DataField dataField = GetField(categories, category, field);
            // A missing category or field gives a new empty list, never null.
            return dataField != null ? dataField.Values : new List<string>();
        }

        private static DataField GetField(Dictionary<string, DataCategory> categories, string category, string field)
        {
            DataCategory dataCategory;
            DataField dataField;
            // Both lookups must succeed; otherwise the result is null.
            return categories.TryGetValue(category, out dataCategory) && dataCategory.Fields.TryGetValue(field, out dataField) ? dataField : null;
        }

        /// <summary>
        /// The drawing rules of one page, for any canvas.
        /// </summary>
        private void DrawStubPage(PageCanvas canvas, bool isOverflow)
        {
            PrintJob job = ActiveJob;
            StubFile stub = PageStub(isOverflow);
            job.CurrentStub = stub;
            // Example: MaxLines 25 and OverflowSize 10 need overflow at StartingIndex 0 (25 > 10)
            // but not at 20 (25 > 30 is false).
            job.NeedsOverflow = job.MaxLines > job.StartingIndex + stub.OverflowSize;
            bool isFirst = !isOverflow;
            // A job that fits on one page is both first and last.
            bool isLast = !job.NeedsOverflow;
            Dictionary<string, DataCategory> data = job.Check.Categories;

            // Only the preview gets a white background; paper and PDF pages are left as they are.
            if (bPreview) canvas.Fill(Color.White, new RectangleF(0, 0, stub.Width, stub.Height));

            foreach (StubPicture picture in stub.Pictures)
                canvas.Image(LoadPicture(picture.FilePath), BoxOf(picture), picture.AspectRatio);
            foreach (StubPicture picture in stub.DynPics)
            {
                // A Logical Fields value of the picture's name picks the image, and the stub's own
                // path is used when that value is empty.
                string value = GetValues(data, "Logical Fields", picture.Name).FirstOrDefault();
                canvas.Image(LoadPicture(string.IsNullOrEmpty(value) ? picture.FilePath : value), BoxOf(picture), picture.AspectRatio);
            }
            foreach (StubBox box in stub.Boxes)
                canvas.Rectangle(Color.Black, box.LineStyle, BoxOf(box));
            foreach (StubLine line in stub.Lines)
                canvas.Line(Color.Black, line.LineStyle, line.Left, line.Top, line.Left + line.Width, line.Top + line.Height);
            foreach (StubLine line in stub.SigLines)
            {
                canvas.Line(Color.Black, line.LineStyle, line.Left, line.Top, line.Left + line.Width, line.Top + line.Height);
                string value = GetValues(data, "Logical Fields", line.Name).FirstOrDefault();
                if (!string.IsNullOrEmpty(value))
                    canvas.Image(LoadPicture(value), new RectangleF(line.Left, line.Top - 100, line.Width, 100), true);
            }
            foreach (StubLabel label in stub.Labels)
            {
                // Only labels are filtered by page; pictures, boxes and lines appear on every
                // page.
                if (OnThisPage(label.OverflowFlag, isFirst, isLast))
                    DrawText(canvas, label, label.Text, BoxOf(label));
            }

            foreach (StubRegion region in stub.Regions)
            {
                bool checkFace = region.Type == TypeEnum.CheckRegion;
                // An overflow page never repeats the check's payment data.
                if (checkFace && isOverflow) continue;
                foreach (StubCategory category in region.Categories.Values)
                    foreach (StubField field in category.Fields.Values.SelectMany(f => f))
                        DrawField(canvas, field, region, data, job, stub, isLast);
                // The MICR line and the void text are drawn only on a check region, which the
                // continue above keeps off overflow pages.
                if (checkFace && region.bMICRLine)
                    DrawMicrLine(canvas, region, GetValues(data, "General Information", "MICR").FirstOrDefault());
                if (checkFace && !string.IsNullOrEmpty(job.VoidString))
                    DrawVoid(canvas, region, job.VoidString);
            }
        }

        private static bool OnThisPage(string overflowFlag, bool isFirst, bool isLast)
        {
            // In a three-page job, page 1 is first, page 2 is middle and page 3 is last; a null or
            // unknown flag shows the label on every page.
            switch (overflowFlag)
            {
                case "First Page": return isFirst;
                case "Middle Page": return !isFirst && !isLast;
                case "Last Page": return isLast;
                case "First and Middle Pages": return !isLast;
                case "Middle and Last Pages": return !isFirst;
                case "First and Last Pages": return isFirst || isLast;
                case "Only One Page": return isFirst && isLast;
                default: return true;
            }
        }

        private static RectangleF BoxOf(StubBase item)
        {
            return new RectangleF(item.Left, item.Top, item.Width, item.Height);
        }

        /// <summary>
        /// A picture names a file, an image already cached for the queue, or an attachment id.
        /// </summary>
        private Image LoadPicture(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            // A name cached for the queue or naming an existing file is read as an image; any
            // other name is taken as an attachment id.
            if (ActiveQueue.tempImageFile.ContainsKey(name) || File.Exists(name)) return ReadImage(name);
            return ReadImageUsingAttachmentID(name);
        }

        private void DrawField(PageCanvas canvas, StubField field, StubRegion region, Dictionary<string, DataCategory> data,
            PrintJob job, StubFile stub, bool isLast)
        {
            DataField dataField = GetField(data, field.Category.Name, field.Name);
            List<string> values = dataField != null ? dataField.Values : new List<string>();
            AmountFormat format = null;
            // An index out of range leaves format null, so amounts are written as sent.
            if (dataField != null && dataField.AmtFmtIndex >= 0 && dataField.AmtFmtIndex < AmountFormats.Count)
                format = AmountFormats[dataField.AmtFmtIndex];

            if (!field.IsMulti)
            {
                string text = FormatValue(field, values.FirstOrDefault(), format);
                // Skipping DrawText also skips the black fill of a white-on-black field, leaving
                // no empty box.
                if (!(field.HideWhenEmpty && string.IsNullOrEmpty(text)))
                    DrawText(canvas, field, text, BoxOf(field));
                return;
            }

            // Table rows continue from StartingIndex at the region's row pitch; other multi-line
            // fields show the lines that fit from the first.
            IEnumerable<string> rows = field.Type == TypeEnum.MultiTextReverse ? Enumerable.Reverse(values) : values;
            // Table rows share the region's MaxFontHeight so that columns line up; other
            // multi-line fields step by their own font's line height.
            float pitch = field.IsTable ? region.MaxFontHeight : GetFont(field.fName, field.fSize, field.fStyle).FontFont.GetHeight();
            int first = field.IsTable ? job.StartingIndex : 0;
            // A non-table field always shows at least one line.
            int count = field.IsTable ? stub.OverflowSize : Math.Max(field.OverFlowSizeNonTable, 1);
            float y = field.Top;
            // With StartingIndex 10 and OverflowSize 10, a table field shows rows 10 to 19.
            foreach (string row in rows.Skip(first).Take(count))
            {
                DrawText(canvas, field, FormatValue(field, row, format), new RectangleF(field.Left, y, field.Width, pitch));
                y += pitch;
            }
            // The total goes under the last drawn row, only on the last page.
            if (field.TotalLine && isLast)
            {
                // Sums every value, not only this page's rows; "1,200.50" parses as 1200.50, and
                // text that does not parse adds 0.
                decimal total = values.Sum(v => { decimal d; return decimal.TryParse(v, NumberStyles.Number, appCulture, out d) ? d : 0; });
                // The decimal is written in the invariant culture, so FormatAmount can parse it
                // again and apply the host's format.
                DrawText(canvas, field, FormatValue(field, total.ToString(appCulture), format), new RectangleF(field.Left, y, field.Width, pitch));
            }
        }

        private static string FormatValue(StubField field, string value, AmountFormat format)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            switch (field.Type)
            {
                case TypeEnum.SingleDate:
                case TypeEnum.MultiDate:
                    // Only an 8-character value is read as a date; any other text is shown as it
                    // is.
                    return value.Length == 8 ? FormatDate(new DataDate(value), ((StubDate)field).DateFormat) : value;
                case TypeEnum.SingleCurrency:
                case TypeEnum.MultiCurrency:
                    return FormatAmount(value, format, field.SuppressCurrency);
                default:
                    return value;
            }
        }

        /// <summary>
        /// Writes a date in a layout's pattern, e.g. "MM/DD/YYYY", "YY-MM-DD" or "January 1, 2000".
        /// An empty or bad month gives an empty text.
        /// </summary>
        internal static string FormatDate(DataDate date, string pattern)
        {
            // The guard keeps the month-name lookups below inside the 12-entry arrays.
            if (date.Month < 1 || date.Month > 12) return string.Empty;
            DateTimeFormatInfo names = appCulture.DateTimeFormat;
            // Longer tokens come first, so "YYYY" is not read as two "YY" and "January" not as
            // "Jan"; any "1" left in the pattern becomes the unpadded day.
            return Regex.Replace(string.IsNullOrEmpty(pattern) ? "MM/DD/YYYY" : pattern, "YYYY|YY|MM|DD|January|Jan|2000|1", m =>
            {
                switch (m.Value)
                {
                    case "YYYY": case "2000": return date.Year.ToString("D4", appCulture);
                    // A year ending in 05 is written "05".
                    case "YY": return (date.Year % 100).ToString("D2", appCulture);
                    case "MM": return date.Month.ToString("D2", appCulture);
                    case "DD": return date.Day.ToString("D2", appCulture);
                    // The invariant culture gives English month names.
                    case "January": return names.MonthNames[date.Month - 1];
                    case "Jan": return names.AbbreviatedMonthNames[date.Month - 1];
                    default: return date.Day.ToString(appCulture);
                }
            });
        }

        /// <summary>
        /// Writes an amount in the host's format: decimals, separators, currency symbol and the
        /// place of the negative sign. Without a format the value is written as sent.
        /// </summary>
        internal static string FormatAmount(string value, AmountFormat format, bool suppressCurrency)
        {
            decimal amount;
            // With no format, or text that does not parse, the value is returned unchanged.
            if (format == null || !decimal.TryParse(value, NumberStyles.Number, appCulture, out amount)) return value;
            int places = Math.Max(format.DecimalPlaces, 0);
            // The sign is removed here and placed later; 2.345 at 2 places gives "2.35", since
            // midpoints round away from zero.
            string digits = Math.Round(Math.Abs(amount), places, MidpointRounding.AwayFromZero).ToString("F" + places, appCulture);
            string[] parts = digits.Split('.');
            // Inserts the separator before each group of three digits counted from the right but
            // never at the start, so "1234567" becomes "1,234,567".
            string number = Regex.Replace(parts[0], @"\B(?=(\d{3})+$)", format.ThousandsSymbol ?? string.Empty)
                + (places > 0 ? (format.DecimalSymbol ?? ".") + parts[1] : string.Empty);
            bool negative = amount < 0;
            string sign = negative ? format.NegationSymbol ?? "-" : string.Empty;
            // Example -1234.5 with "$" before the amount: both negative flags true give
            // "-$1,234.50", NegativeBeforeAmount alone gives "$-1,234.50", and neither gives
            // "$1,234.50-".
            if (!format.NegativeBeforeCurrency) number = format.NegativeBeforeAmount ? sign + number : number + sign;
            string symbol = suppressCurrency ? string.Empty : format.CurrencySymbol ?? string.Empty;
            // The space is added only when a symbol is shown.
            string space = format.CurrencySymbolSpace && symbol.Length > 0 ? " " : string.Empty;
            string text = format.CurrencySymbolBeforeAmount ? symbol + space + number : number + space + symbol;
            if (format.NegativeBeforeCurrency) text = format.NegativeBeforeAmount ? sign + text : text + sign;
            return text;
        }

        /// <summary>
        /// Text in its field's font and alignment, white on black when asked, padded with the
        /// fill character to the field's width, wrapped within the box when the field wraps, and
        /// turned within the box when it is vertical, upside down or backwards.
        /// </summary>
        private void DrawText(PageCanvas canvas, StubText item, string text, RectangleF bounds)
        {
            Font font = GetFont(item.fName, item.fSize, item.fStyle).FontFont;
            // Any value other than "Right" or "Center" aligns left.
            StringAlignment align = item.Align == "Right" ? StringAlignment.Far
                : item.Align == "Center" ? StringAlignment.Center : StringAlignment.Near;
            // Turned text is drawn about the box's centre; vertical text runs down the page, so its
            // lines run along the box's height.
            object turned = null;
            if (item.Vertical || item.UpsideDown || item.Backwards)
            {
                // Vertical gives 90 degrees, upside down 180, and both 270; Backwards mirrors the
                // text.
                turned = canvas.Turn(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2,
                    (item.Vertical ? 90 : 0) + (item.UpsideDown ? 180 : 0), item.Backwards);
                SizeF size = item.Vertical ? new SizeF(bounds.Height, bounds.Width) : bounds.Size;
                // The box is re-centred on the turned origin; a 20×200 vertical box becomes a
                // local box 200 wide and 20 high starting at (-100, -10).
                bounds = new RectangleF(-size.Width / 2, -size.Height / 2, size.Width, size.Height);
            }
            if (!string.IsNullOrEmpty(item.FillChar) && !string.IsNullOrEmpty(text))
            {
                SizeF fill = canvas.Measure(item.FillChar, font);
                // Whole fill characters that fit in the leftover width: a 300-wide box, text 120
                // wide and a "*" 10 wide give 18 stars.
                int count = fill.Width > 0 ? (int)((bounds.Width - canvas.Measure(text, font).Width) / fill.Width) : 0;
                if (count > 0)
                {
                    string pad = string.Concat(Enumerable.Repeat(item.FillChar, count));
                    // Left-aligned text is padded after the text; right and centre alignment pad
                    // before it.
                    text = align == StringAlignment.Near ? text + pad : pad + text;
                }
            }
            // The black fill goes down before the white text so that the text stays on top.
            if (item.WhiteOnBlack) canvas.Fill(Color.Black, bounds);
            canvas.Text(text, font, item.WhiteOnBlack ? Color.White : Color.Black, bounds, align, item.WordWrap);
            if (turned != null) canvas.Restore(turned);
        }

        private void DrawMicrLine(PageCanvas canvas, StubRegion region, string micr)
        {
            // Without a MICR value nothing is drawn.
            if (string.IsNullOrEmpty(micr)) return;
            // The MICR line sits in the clear band, the check's bottom 5/8 inch.
            var band = new RectangleF(region.Left + (float)(region.MICRAdjustH * 100) + MicrX,
                region.Top + region.Height - 62 + (float)(region.MICRAdjustV * 100) + MicrY, region.Width, 62);
            canvas.Text(micr, MICRFont, Color.Black, band, StringAlignment.Center);
        }

        private void DrawVoid(PageCanvas canvas, StubRegion region, string voidText)
        {
            float size = VoidFontSize != 0 ? VoidFontSize : 72;
            using (var font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold))
            {
                float width = canvas.Measure(voidText, font).Width;
                // Shrinks the size to make the text fit the region's width: 72 points measuring
                // 900 in a 600-wide region gives 48.
                if (width > region.Width) size = size * region.Width / width;
            }
            using (var font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Bold))
            {
                // The height at the fitted size centres the text vertically in the region.
                float height = canvas.Measure(voidText, font).Height;
                canvas.Text(voidText, font, VoidFontColor,
                    new RectangleF(region.Left, region.Top + (region.Height - height) / 2, region.Width, height), StringAlignment.Center);
            }
        }

        #region Canvases
        /// <summary>
        /// The few drawing calls a page needs, in stub units (1/100 inch).
        /// </summary>
        private abstract class PageCanvas
        {
            internal abstract void Line(Color color, DashStyle style, float x1, float y1, float x2, float y2);
            internal abstract void Rectangle(Color color, DashStyle style, RectangleF bounds);
            internal abstract void Fill(Color color, RectangleF bounds);
            internal abstract void Text(string text, Font font, Color color, RectangleF bounds, StringAlignment align, bool wrap = false);
            internal abstract SizeF Measure(string text, Font font);
            internal abstract void DrawImage(Image image, RectangleF bounds);

            /// <summary>
            /// Moves the origin to (x, y) and turns what is drawn next by angle degrees clockwise,
            /// mirrored left to right when asked, until Restore gets the state returned.
            /// </summary>
            internal abstract object Turn(float x, float y, float angle, bool mirror);
            internal abstract void Restore(object state);

            internal void Image(Image image, RectangleF bounds, bool keepAspectRatio)
            {
                if (image == null) return;
                if (keepAspectRatio)
                {
                    // Fits the whole image and rests it on the box's bottom-left corner: 400×200
                    // in a 300×100 box gives scale 0.5, so it is drawn 200×100.
                    float scale = Math.Min(bounds.Width / image.Width, bounds.Height / image.Height);
                    bounds = new RectangleF(bounds.Left, bounds.Bottom - image.Height * scale, image.Width * scale, image.Height * scale);
                }
                DrawImage(image, bounds);
            }
        }

        private class GdiCanvas : PageCanvas
        {
            private readonly Graphics g;
            private readonly float fontScale;

            internal GdiCanvas(Graphics g, float fontScale)
            {
                this.g = g;
                this.fontScale = fontScale;
            }

            private Font Scaled(Font font)
            {
                // Each call makes a new Font, which the callers dispose through using.
                return new Font(font.FontFamily, font.Size * fontScale, font.Style);
            }

            internal override void Line(Color color, DashStyle style, float x1, float y1, float x2, float y2)
            {
                using (var pen = new Pen(color) { DashStyle = style }) g.DrawLine(pen, x1, y1, x2, y2);
            }

            internal override void Rectangle(Color color, DashStyle style, RectangleF bounds)
            {
                using (var pen = new Pen(color) { DashStyle = style }) g.DrawRectangle(pen, bounds.X, bounds.Y, bounds.Width, bounds.Height);
            }

            internal override void Fill(Color color, RectangleF bounds)
            {
                using (var brush = new SolidBrush(color)) g.FillRectangle(brush, bounds);
            }

            internal override void Text(string text, Font font, Color color, RectangleF bounds, StringAlignment align, bool wrap = false)
            {
                using (var brush = new SolidBrush(color))
                using (var scaled = Scaled(font))
                using (var format = new StringFormat { Alignment = align, FormatFlags = wrap ? StringFormatFlags.NoClip : StringFormatFlags.NoWrap | StringFormatFlags.NoClip })
                    g.DrawString(text, scaled, brush, bounds, format);
            }

            internal override object Turn(float x, float y, float angle, bool mirror)
            {
                GraphicsState state = g.Save();
                g.TranslateTransform(x, y);
                g.RotateTransform(angle);
                if (mirror) g.ScaleTransform(-1, 1);
                // The caller passes this state back to Restore to undo the turn.
                return state;
            }

            internal override void Restore(object state)
            {
                g.Restore((GraphicsState)state);
            }

            internal override SizeF Measure(string text, Font font)
            {
                using (var scaled = Scaled(font)) return g.MeasureString(text, scaled);
            }

            internal override void DrawImage(Image image, RectangleF bounds)
            {
                g.DrawImage(image, bounds);
            }
        }

        /// <summary>
        /// Draws on a PDF page; stub units become points (1/100 inch = 0.72 pt).
        /// </summary>
        private class PdfCanvas : PageCanvas
        {
            private const double Points = 0.72;
            private readonly XGraphics gfx;

            internal PdfCanvas(XGraphics gfx)
            {
                this.gfx = gfx;
            }

            private static XRect ToPoints(RectangleF r)
            {
                return new XRect(r.X * Points, r.Y * Points, r.Width * Points, r.Height * Points);
            }

            private static XPen MakePen(Color color, DashStyle style)
            {
                // The pen is 0.72 pt wide, one stub unit.
                return new XPen(ConvertToXColor(color), Points) { DashStyle = ConvertToXDashStyle(style) };
            }

            internal override void Line(Color color, DashStyle style, float x1, float y1, float x2, float y2)
            {
                gfx.DrawLine(MakePen(color, style), x1 * Points, y1 * Points, x2 * Points, y2 * Points);
            }

            internal override void Rectangle(Color color, DashStyle style, RectangleF bounds)
            {
                gfx.DrawRectangle(MakePen(color, style), ToPoints(bounds));
            }

            internal override void Fill(Color color, RectangleF bounds)
            {
                gfx.DrawRectangle(new XSolidBrush(ConvertToXColor(color)), ToPoints(bounds));
            }

            internal override void Text(string text, Font font, Color color, RectangleF bounds, StringAlignment align, bool wrap = false)
            {
                // Empty text is skipped before any font conversion is done.
                if (string.IsNullOrEmpty(text)) return;
                XFont xFont = ConvertToXFont(font);
                var brush = new XSolidBrush(ConvertToXColor(color));
                if (wrap)
                {
                    // XTextFormatter accepts only a top-left string format, so the alignment is
                    // set on the formatter instead.
                    var formatter = new XTextFormatter(gfx)
                    {
                        Alignment = align == StringAlignment.Far ? XParagraphAlignment.Right
                            : align == StringAlignment.Center ? XParagraphAlignment.Center : XParagraphAlignment.Left
                    };
                    formatter.DrawString(text, xFont, brush, ToPoints(bounds), XStringFormats.TopLeft);
                    return;
                }
                var format = new XStringFormat
                {
                    Alignment = align == StringAlignment.Far ? XStringAlignment.Far
                        : align == StringAlignment.Center ? XStringAlignment.Center : XStringAlignment.Near,
                    LineAlignment = XLineAlignment.Near
                };
                gfx.DrawString(text, xFont, brush, ToPoints(bounds), format);
            }

            internal override object Turn(float x, float y, float angle, bool mirror)
            {
                XGraphicsState state = gfx.Save();
                gfx.TranslateTransform(x * Points, y * Points);
                gfx.RotateTransform(angle);
                if (mirror) gfx.ScaleTransform(-1, 1);
                return state;
            }

            internal override void Restore(object state)
            {
                gfx.Restore((XGraphicsState)state);
            }

            internal override SizeF Measure(string text, Font font)
            {
                XSize size = gfx.MeasureString(text, ConvertToXFont(font));
                // Converted back to stub units so DrawText's fill count and DrawVoid's fit use the
                // same numbers on both canvases.
                return new SizeF((float)(size.Width / Points), (float)(size.Height / Points));
            }

            internal override void DrawImage(Image image, RectangleF bounds)
            {
                using (var stream = new MemoryStream())
                {
                    // The image is written as PNG into memory so that XImage can load it from a
                    // stream.
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Position = 0;
                    using (XImage xImage = XImage.FromStream(stream)) gfx.DrawImage(xImage, ToPoints(bounds));
                }
            }
        }
        #endregion
    }
}
