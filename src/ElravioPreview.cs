/*
 * Shows the active queue's print jobs one page at a time in a panel, drawing each page through
 * Main.PreviewPage into an off-screen buffer. BuildPageList turns every job not printed from PDF
 * into a first page plus one page per overflow section. Before drawing, the paint handler copies
 * the chosen page's start line and overflow flag onto its job and makes that job Main.ActiveJob.
 * PageResize reads that active job's stub, so a job must be active before it runs. Zoom flows
 * through the cbZoom text, and the scroll bar values double as pan offsets. Window placement and
 * zoom are read from and written back to Main.properties.
 */
namespace IxriZa
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

   internal class ElravioPreview : Form
   {
      /// <summary>
      /// Owning main window; it provides the queue, the property store, the active job, the zoom
      /// factor and the drawing and printing calls, and it holds a reference to this form that is
      /// cleared on close.
      /// </summary>
      private ElravioMain Main;
      /// <summary>
      /// Both are fetched and allocated again on every paint; each paint releases the last buffer.
      /// </summary>
      private BufferedGraphicsContext context;
      private BufferedGraphics grafx;
      private readonly Brush GrayBrush = new SolidBrush(Color.LightGray);
      private List<VPage> PageList = new List<VPage>();         // list of page objects; each page object has a reference to a job and the line index it starts at; rebuilt when the window is opened
      /// <summary>
      /// Set from PageList.Count in BuildPageList; it bounds page navigation and the page numbers
      /// that can be typed.
      /// </summary>
      private int PageCount;                                    // count of pages
      /// <summary>
      /// Only written in Whole Page mode; bnZoomIn and bnZoomOut use it to choose the nearest fixed
      /// step when leaving that mode.
      /// </summary>
      private int currentPercentage;                            // zoom percentage of the whole page view
      /// <summary>
      /// Both are recomputed by PageResize as the stub size times ElravioMain.fZoom; the paint
      /// handler compares them with the panel size to centre or clamp the page.
      /// </summary>
      private int iPageHeight;                                  //scaled page height
      private int iPageWidth;                                   //scaled page width
      /// <summary>
      /// Zero-based; txtPage shows this value plus one.
      /// </summary>
      private int PageIndex;                                    //index of page currently displayed
      /// <summary>
      /// Overwritten on every drag move, so each step pans only by the distance since the previous
      /// mouse event.
      /// </summary>
      private int OldX;                                         // start of translate drag (horizontal)
      private int OldY;                                         // start of translate drag (vertical)
      private Panel Preview1;
      private VScrollBar vScrollBar1;
      private HScrollBar hScrollBar1;
      private ToolStrip toolStrip1;
      private ToolStripButton bnFirstPage;
      private ToolStripButton bnPrevPage;
      private ToolStripButton bnNextPage;
      private ToolStripButton bnLastPage;
      private ToolStripSeparator toolStripSeparator1;
      private ToolStripButton bnZoomOut;
      private ToolStripButton bnZoomIn;
      private ToolStripComboBox cbZoom;
      private ToolStripSeparator toolStripSeparator2;
      private ToolStripButton bnClose;
      private ContextMenuStrip contextMenuStrip1;
      private ToolStripMenuItem zoom25ToolStripMenuItem;
      private ToolStripMenuItem zoom50ToolStripMenuItem;
      private ToolStripMenuItem zoom100ToolStripMenuItem;
      private ToolStripMenuItem zoom200ToolStripMenuItem;
      private ToolStripMenuItem zoomWholePageToolStripMenuItem;
      private ToolStripSeparator toolStripSeparator3;
      private ToolStripMenuItem firstPageToolStripMenuItem;
      private ToolStripMenuItem previousPageToolStripMenuItem;
      private ToolStripMenuItem nextPageToolStripMenuItem;
      private ToolStripMenuItem lastPageToolStripMenuItem;
      private ToolStripButton bnPrint;
      private ToolStripSeparator toolStripSeparator4;
      private ToolStripLabel lblPages;
      private ToolStripTextBox txtPage;
       internal  ToolStripLabel lblTimer;
      private ToolStripSeparator toolStripSeparator5;

      internal ElravioPreview(ElravioMain mp)
      {
         this.Main = mp;
         this.InitializeComponent();

         // Saved values are parsed with the app culture; text that is not a number makes
         // Convert.ToInt32 throw.
         string TextValue;
         if (this.Main.properties.TryGetValue("PreviewWindowPositionX", out TextValue))
         {
            // A negative X keeps the designer's CenterScreen start. A missing or negative Y
            // becomes 0 while X is still applied, so X=120 with no Y places the window at (120,
            // 0).
            if (System.Convert.ToInt32(TextValue, ElravioMain.appCulture) >= 0)
            {
               int x = System.Convert.ToInt32(TextValue, ElravioMain.appCulture);
               int y = 0;
               if ((this.Main.properties.TryGetValue("PreviewWindowPositionY", out TextValue)) && (System.Convert.ToInt32(TextValue, ElravioMain.appCulture) >= 0))
               {
                  y = System.Convert.ToInt32(TextValue, ElravioMain.appCulture);
               }
               this.StartPosition = FormStartPosition.Manual;
               this.Location = new Point(x, y);
            }
         }
         if (this.Main.properties.TryGetValue("PreviewWindowSizeW", out TextValue))
         {
            // Width must be positive to apply. Height falls back to 665 when it is missing or
            // negative. Both are applied as the outer size, which FormClosing saves.
            if (System.Convert.ToInt32(TextValue, ElravioMain.appCulture) > 0)
            {
               int width = System.Convert.ToInt32(TextValue, ElravioMain.appCulture);
               int height = 665;
                if ((this.Main.properties.TryGetValue("PreviewWindowSizeH", out TextValue)) && (System.Convert.ToInt32(TextValue, ElravioMain.appCulture) >= 0))
               {
                  height = System.Convert.ToInt32(TextValue, ElravioMain.appCulture);
               }
               this.Size = new System.Drawing.Size(width, height);

            }
         }
          // Applies only when the saved text parses as true.
          if ((this.Main.properties.TryGetValue("PreviewWindowSizeMax", out TextValue)) && (System.Convert.ToBoolean(TextValue, ElravioMain.appCulture)))
          {
              this.WindowState = FormWindowState.Maximized;
          }

         // A saved positive integer such as "150" is shown as is, and the saved text Whole Page
         // restores fit mode. Anything else selects index 5, the 100% entry. Setting the text
         // raises cbZoom_TextChanged at once, so ChangeZoom runs before the page list is built.
         int percent = 0;
         if ((this.Main.properties.TryGetValue("PreviewZoomPercent", out TextValue)) && ((int.TryParse(TextValue, out percent)) && (percent > 0)))
         {
            this.cbZoom.Text = TextValue;
         }
         else if ((!string.IsNullOrEmpty(TextValue)) && (TextValue.Equals("Whole Page", ElravioMain.appStringComparisonIgnoreCase)))
         {
            this.cbZoom.Text = "Whole Page";
         }
         else
         {
            this.cbZoom.SelectedIndex = 5;
         }

         // The wheel steps through the cbZoom entries rather than scrolling.
         this.Preview1.MouseWheel += new MouseEventHandler(this.Preview1_MouseWheel);
         // Cleared here, and set again below only if at least one page exists.
         this.Main.ActiveJob = null;
          this.Preview1.Cursor = Cursors.Hand;
          this.bnPrint.Visible = Main.bEnablePrintButton;

          this.BuildPageList();         // build page list

         // Must follow BuildPageList, which sets PageCount.
         this.lblPages.Text = this.PageCount.ToString() + " Pages";
         this.txtPage.Text = "1";
         this.PageIndex = 0;
         this.SetButtons();

         // PageResize needs Main.ActiveJob, so it runs only when a first page exists. With zero
         // pages the scroll bars keep their designer settings.
         if (this.PageCount > 0)
         {
             this.Main.ActiveJob = this.PageList[0].Job;
             this.PageResize();
         }
      }

      /// <summary>
      /// Recomputes the scroll ranges for the new panel size. In Whole Page mode it also refits the
      /// zoom through the same path as a combo box change.
      /// </summary>
      private void Preview1_Resize(object sender, EventArgs e)
      {
          this.PageResize();
          Preview1.Invalidate();
          if (this.cbZoom.Text.Equals("Whole Page", ElravioMain.appStringComparisonIgnoreCase))
              cbZoom_TextChanged(null, null);
      }

      /// <summary>
      /// Runs for typed text, for list selection and for text set from code, including
      /// SelectedIndex changes made by the buttons and the wheel.
      /// </summary>
      private void cbZoom_TextChanged(object sender, EventArgs e)
      {
         this.ChangeZoom();
         this.Preview1.Invalidate();
      }

      /// <summary>
      /// Whole Page fits the active job's stub into the panel. Any other text is reduced to its
      /// digits and used as a percentage, and the page point under the mouse (or a fallback point)
      /// is kept in place.
      /// </summary>
      private void ChangeZoom()
      {
         if (this.cbZoom.Text.Equals("Whole Page", ElravioMain.appStringComparisonIgnoreCase))
         {
            // Overflow pages use OverflowStub when one exists, the same choice PageResize makes.
            StubFile f = this.Main.ActiveJob.CheckStub;
            if (this.Main.ActiveJob.IsOverflow)
            {
               if (this.Main.ActiveJob.OverflowStub != null)
               {
                  f = this.Main.ActiveJob.OverflowStub;
               }
            }

            // The fit percentage is the smaller of the width and height ratios, truncated. For
            // example, a 786x621 panel and an 850x1100 stub give x=92.47 and y=56.45, so the zoom
            // is 56.
            float x = this.Preview1.ClientSize.Width;
            x = (x / f.Width) * 100F;

            float y = this.Preview1.ClientSize.Height;
            y = (y / f.Height) * 100F;

            int newzoom;
            if (x < y) newzoom = (int)x; else newzoom = (int)y;
            ElravioMain.SetZoom(newzoom);
            // Saves the mode name rather than the number, so the next window refits instead of
            // restoring a fixed percent.
            this.Main.SetProperty("PreviewZoomPercent", "Whole Page");
            // Kept so the zoom buttons can step out of Whole Page from the fitted value.
            this.currentPercentage = newzoom;
            this.PageResize();
            
         }
         else
         {
            // Keeps only the characters 0 to 9, so "150%" gives "150" and "1.5" gives "15". Text
            // with no digits leaves the zoom unchanged.
            string zoomstr = "";
            for (int i = 0; i < this.cbZoom.Text.Length; i++)
            {
               if (this.cbZoom.Text[i] == '0') zoomstr += "0";
               if (this.cbZoom.Text[i] == '1') zoomstr += "1";
               if (this.cbZoom.Text[i] == '2') zoomstr += "2";
               if (this.cbZoom.Text[i] == '3') zoomstr += "3";
               if (this.cbZoom.Text[i] == '4') zoomstr += "4";
               if (this.cbZoom.Text[i] == '5') zoomstr += "5";
               if (this.cbZoom.Text[i] == '6') zoomstr += "6";
               if (this.cbZoom.Text[i] == '7') zoomstr += "7";
               if (this.cbZoom.Text[i] == '8') zoomstr += "8";
               if (this.cbZoom.Text[i] == '9') zoomstr += "9";
            }

            if (!string.IsNullOrEmpty(zoomstr))
            {
               // The pointer is read in panel coordinates before the zoom changes; it is the
               // anchor held in place.
               Point mp = this.Preview1.PointToClient(new Point(Control.MousePosition.X, Control.MousePosition.Y));

               // The factor before SetZoom; the scroll bars still hold ranges built from it.
               float oldzoom = ElravioMain.fZoom;
                ElravioMain.SetZoom(int.Parse(zoomstr, ElravioMain.appCulture));
               this.Main.SetProperty("PreviewZoomPercent", zoomstr);

               // When the factor is unchanged, nothing is repositioned here.
               if (oldzoom != ElravioMain.fZoom)
               {
                  // The largest reachable offsets under the old ranges, floored at zero.
                  int hMaxOffset = this.hScrollBar1.Maximum - this.hScrollBar1.LargeChange;
                  int vMaxOffset = this.vScrollBar1.Maximum - this.vScrollBar1.LargeChange;
                  if (hMaxOffset < 0) hMaxOffset = 0;
                  if (vMaxOffset < 0) vMaxOffset = 0;
                  // A pointer outside the panel, as after a toolbar click, is replaced by half of
                  // those old maximum offsets.
                  if ((mp.X < 0) || (mp.Y < 0) || (mp.X > this.Preview1.Width) || (mp.Y > this.Preview1.Height))
                  {
                     mp.X = hMaxOffset / 2;
                     mp.Y = vMaxOffset / 2;
                  }

                  // Converts the anchor to unscaled page units as (screen position + scroll
                  // offset) / old factor. For example, mouse X 400, scroll 200 and factor 1.0 give
                  // 600.
                  float pageX = mp.X;
                  if (this.hScrollBar1.Value > 0) pageX = pageX + this.hScrollBar1.Value;
                  pageX = pageX / oldzoom;

                  float pageY = mp.Y;
                  if (this.vScrollBar1.Value > 0) pageY = pageY + this.vScrollBar1.Value;
                  pageY = pageY / oldzoom;

                  // New ranges must be set before the new offsets are assigned, and the offsets
                  // are clamped to them.
                  this.PageResize();
                  hMaxOffset = this.hScrollBar1.Maximum - this.hScrollBar1.LargeChange;
                  vMaxOffset = this.vScrollBar1.Maximum - this.vScrollBar1.LargeChange;

                  if (this.hScrollBar1.Maximum > this.hScrollBar1.LargeChange)
                  {
                     // Puts the same page point back under the anchor. At a new factor of 2.0, 600
                     // * 2.0 - 400 = 800, which is then clamped to 0..hMaxOffset.
                     float offset = (pageX * ElravioMain.fZoom) - mp.X;
                     if (offset < 0.0f) offset = 0.0f;
                     if (offset > hMaxOffset) offset = hMaxOffset;
                     this.hScrollBar1.Value = (int)offset;
                  }
                  else 
                  {
                      // The page fits across the panel, so there is no horizontal offset.
                      this.hScrollBar1.Value = 0;
                  }

                  // The same steps are repeated for the vertical offset using the Y anchor.
                  if (this.vScrollBar1.Maximum > this.vScrollBar1.LargeChange)
                  {
                     float offset = (pageY * ElravioMain.fZoom) - mp.Y;
                     if (offset < 0.0f) offset = 0.0f;
                     if (offset > vMaxOffset) offset = vMaxOffset;
                     this.vScrollBar1.Value = (int)offset;
                  }

                  else
                  {
                      this.vScrollBar1.Value = 0;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Derives the scaled page size from the active job's stub and fits both scroll bars to it.
      /// With no active job, as when the queue has no pages, there is nothing to fit.
      /// </summary>
      private void PageResize()
      {
         if (this.Main.ActiveJob == null) return;
         StubFile MyStub = this.Main.ActiveJob.CheckStub;
         if (this.Main.ActiveJob.IsOverflow)
         {
            if (this.Main.ActiveJob.OverflowStub != null)
            {
               MyStub = this.Main.ActiveJob.OverflowStub;
            }
         }

         // For example, a stub 1100 high at factor 0.5 gives 550.
         this.iPageHeight = (int)(MyStub.Height * ElravioMain.fZoom);
         this.iPageWidth = (int)(MyStub.Width * ElravioMain.fZoom);

         // A bar is enabled only when the scaled page is larger than the panel in that direction.
         this.vScrollBar1.Enabled = this.iPageHeight > this.Preview1.ClientSize.Height;
         this.hScrollBar1.Enabled = this.iPageWidth > this.Preview1.ClientSize.Width;

         this.vScrollBar1.Minimum = 0;
         // The small step is a twentieth of the panel, for example 31 for a panel 621 high.
         this.vScrollBar1.SmallChange = this.Preview1.ClientSize.Height / 20;
         // LargeChange is the visible span capped at the page size, so Maximum - LargeChange is
         // the largest offset and is zero when the page fits. A page of 1100 in a panel of 621
         // allows offsets 0 to 479.
         if (this.iPageHeight < this.Preview1.ClientSize.Height) this.vScrollBar1.LargeChange = this.iPageHeight; else this.vScrollBar1.LargeChange = this.Preview1.ClientSize.Height;
         this.vScrollBar1.Maximum = this.iPageHeight;

         this.hScrollBar1.Minimum = 0;
         this.hScrollBar1.SmallChange = this.Preview1.ClientSize.Width / 20;
         this.hScrollBar1.LargeChange = this.Preview1.ClientSize.Width;
         if (this.iPageWidth < this.Preview1.ClientSize.Width) this.hScrollBar1.LargeChange = this.iPageWidth; else this.hScrollBar1.LargeChange = this.Preview1.ClientSize.Width;
         // The same rule is applied horizontally.
         this.hScrollBar1.Maximum = this.iPageWidth;

      }

      /// <summary>
      /// The paint handler reads the new Value, so a repaint is all that is needed.
      /// </summary>
      private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
      {
         this.Preview1.Invalidate();
      }

      private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
      {
         this.Preview1.Invalidate();
      }

      /// <summary>
      /// Draws the current page into a buffer the size of the panel, then copies it to the screen
      /// in one step.
      /// </summary>
      private void Preview1_Paint(object sender, PaintEventArgs e)
      {
         // set context
         this.context = BufferedGraphicsManager.Current;
         // Sized just above the panel so a buffer for the whole panel fits within the context's
         // limit.
         this.context.MaximumBuffer = new Size(this.Preview1.Width + 1, this.Preview1.Height + 1);

         // establish buffered graphics and add objects to be painted; the last paint's buffer is
         // released first
         if (this.grafx != null) this.grafx.Dispose();
         this.grafx = this.context.Allocate(e.Graphics, new Rectangle(0, 0, this.Preview1.Width, this.Preview1.Height));
         // The gray fill is all that shows when there is no page.
         this.grafx.Graphics.FillRectangle(this.GrayBrush, 0, 0, Preview1.Width, Preview1.Height);

         // plus page image
         if (PageList.Count > PageIndex)
         {
             // Several pages can share one job, so each page's start line and overflow flag are
             // copied onto the job before it becomes active and is drawn.
             VPage pp = PageList[PageIndex];
             pp.Job.StartingIndex = pp.StartingIndex;
             pp.Job.IsOverflow = pp.StartingIndex > 0;
             this.Main.ActiveJob = pp.Job;

             // Whole Page is refitted on every paint because pages of one job can use different
             // stubs.
             if (this.cbZoom.Text.Equals("Whole Page", ElravioMain.appStringComparisonIgnoreCase)) ChangeZoom();
             this.PageResize();

             // A page narrower than the panel gets a negative offset of half the gap. For example,
             // a page of 500 in a panel of 786 gives -143. That value goes to PreviewPage, but the
             // bar is not set because its Minimum is 0.
             int hVal = this.hScrollBar1.Value;
             if (this.iPageWidth < this.Preview1.ClientSize.Width)
             {
                 hVal = (this.iPageWidth - this.Preview1.ClientSize.Width) / 2;
             }
             else
             {
                 // Clamps so the page's far edge stays at the panel edge after a resize or zoom
                 // has shrunk the range.
                 if (hVal > (this.iPageWidth - this.Preview1.ClientSize.Width)) { hVal = this.iPageWidth - this.Preview1.ClientSize.Width; }

             }
             if (hVal >= 0) this.hScrollBar1.Value = hVal;

             // The same centring and clamping is applied vertically.
             int vVal = this.vScrollBar1.Value;
             if (this.iPageHeight < this.Preview1.ClientSize.Height)
             {
                 vVal = (this.iPageHeight - this.Preview1.ClientSize.Height) / 2;
             }
             else
             {
                 if (vVal > (this.iPageHeight - this.Preview1.ClientSize.Height))
                 {
                     vVal = this.iPageHeight - this.Preview1.ClientSize.Height;
                 }
             }
             if (vVal >= 0) this.vScrollBar1.Value = vVal;


             // Offsets may be negative for a centred page even while both bars hold 0.
             this.Main.PreviewPage(this.grafx.Graphics, hVal, vVal);


         }


         // Runs even with no page, so the panel is always refreshed.
         this.grafx.Render(e.Graphics);


      }      

      private void bnClose_Click(object sender, EventArgs e)
      {
         this.Close();
      }

      /// <summary>
      /// From Whole Page (index 0), the fitted percent picks the first fixed entry above it; for
      /// example, 56 selects index 4, 75%. At 400 or more nothing changes. Other entries step up
      /// one, stopping at the last.
      /// </summary>
      private void bnZoomIn_Click(object sender, EventArgs e)
      {
         if (this.cbZoom.SelectedIndex == 0)
         {
            if ((this.currentPercentage >= 0) && (this.currentPercentage < 15)) this.cbZoom.SelectedIndex = 1;
            else if ((this.currentPercentage >= 15) && (this.currentPercentage < 30)) this.cbZoom.SelectedIndex = 2;
            else if ((this.currentPercentage >= 30) && (this.currentPercentage < 50)) this.cbZoom.SelectedIndex = 3;
            else if ((this.currentPercentage >= 50) && (this.currentPercentage < 75)) this.cbZoom.SelectedIndex = 4;
            else if ((this.currentPercentage >= 75) && (this.currentPercentage < 100)) this.cbZoom.SelectedIndex = 5;
            else if ((this.currentPercentage >= 100) && (this.currentPercentage < 150)) this.cbZoom.SelectedIndex = 6;
            else if ((this.currentPercentage >= 150) && (this.currentPercentage < 200)) this.cbZoom.SelectedIndex = 7;
            else if ((this.currentPercentage >= 200) && (this.currentPercentage < 300)) this.cbZoom.SelectedIndex = 8;
            else if ((this.currentPercentage >= 300) && (this.currentPercentage < 400)) this.cbZoom.SelectedIndex = 9;
         }
         else
         {
            if (this.cbZoom.SelectedIndex < (this.cbZoom.Items.Count - 1))
            {
               this.cbZoom.SelectedIndex++;
            }

         }

      }

      /// <summary>
      /// From Whole Page, the fitted percent picks the nearest entry at or below it; for example,
      /// 56 selects index 3, 50%. At 15 or less nothing changes. Other entries step down one, so
      /// index 1 returns to Whole Page.
      /// </summary>
      private void bnZoomOut_Click(object sender, EventArgs e)
      {
         if (this.cbZoom.SelectedIndex == 0)
         {
            if ((this.currentPercentage > 15) && (this.currentPercentage <= 30)) this.cbZoom.SelectedIndex = 1;
            else if ((this.currentPercentage > 30) && (this.currentPercentage <= 50)) this.cbZoom.SelectedIndex = 2;
            else if ((this.currentPercentage > 50) && (this.currentPercentage <= 75)) this.cbZoom.SelectedIndex = 3;
            else if ((this.currentPercentage > 75) && (this.currentPercentage <= 100)) this.cbZoom.SelectedIndex = 4;
            else if ((this.currentPercentage > 100) && (this.currentPercentage <= 150)) this.cbZoom.SelectedIndex = 5;
            else if ((this.currentPercentage > 150) && (this.currentPercentage <= 200)) this.cbZoom.SelectedIndex = 6;
            else if ((this.currentPercentage > 200) && (this.currentPercentage <= 300)) this.cbZoom.SelectedIndex = 7;
            else if ((this.currentPercentage > 300) && (this.currentPercentage <= 400)) this.cbZoom.SelectedIndex = 8;
            else if (this.currentPercentage > 400) this.cbZoom.SelectedIndex = 9;
         }
         else if (this.cbZoom.SelectedIndex > 0)
         {
            this.cbZoom.SelectedIndex--;
         }
      }

      /// <summary>
      /// Only a result from 1 to PageCount changes the page; other input leaves it as is, though
      /// the buttons are still refreshed. The navigation buttons set this text, so this handler
      /// runs for them as well.
      /// </summary>
      private void txtPage_TextChanged(object sender, EventArgs e)
      {
         int result = ElravioMain.IntParse(this.txtPage.Text);
         if (result > 0)
         {
            if (result <= this.PageCount)
            {
               this.PageIndex = result - 1;
               this.Preview1.Invalidate();
            }
         }
         this.SetButtons();
      }

      /// <summary>
      /// Setting txtPage raises txtPage_TextChanged, which sets the same index and invalidates
      /// again.
      /// </summary>
      private void bnNextPage_Click(object sender, EventArgs e)
      {
         if (this.PageIndex < this.PageCount - 1)
         {
            this.PageIndex++;
            this.txtPage.Text = (this.PageIndex + 1).ToString(ElravioMain.appCulture);
            this.Preview1.Invalidate();
         }
         this.SetButtons();
      }

      private void bnPrevPage_Click(object sender, EventArgs e)
      {
         if (this.PageIndex > 0)
         {
            this.PageIndex--;
            this.txtPage.Text = (this.PageIndex + 1).ToString(ElravioMain.appCulture);
            this.Preview1.Invalidate();
         }
         this.SetButtons();
      }

      private void bnFirstPage_Click(object sender, EventArgs e)
      {
            // Runs even when already on the first page, and with zero pages it still sets index 0.
            this.PageIndex = 0;
            this.txtPage.Text = this.PageIndex.ToString(ElravioMain.appCulture);
            this.txtPage.Text = (this.PageIndex + 1).ToString(ElravioMain.appCulture);
            this.Preview1.Invalidate();
            this.SetButtons();
      }

      private void bnLastPage_Click(object sender, EventArgs e)
      {
            // Max keeps the index at 0 when there are no pages.
            this.PageIndex = Math.Max(this.PageCount - 1, 0);
            this.txtPage.Text = (this.PageIndex +1).ToString(ElravioMain.appCulture);
            this.Preview1.Invalidate();
            this.SetButtons();
      }

      /// <summary>
      /// With one page or none, every button is disabled, because PageIndex 0 is not below
      /// PageCount - 1.
      /// </summary>
      private void SetButtons()
      {
            this.bnFirstPage.Enabled = this.PageIndex > 0;
            this.bnPrevPage.Enabled = this.PageIndex > 0;
            this.bnNextPage.Enabled = this.PageIndex < this.PageCount - 1;
            this.bnLastPage.Enabled = this.PageIndex < this.PageCount - 1;

      }
      private void BuildPageList()
      {
          this.PageList.Clear();

         for (int index = 0; index < this.Main.ActiveQueue.PrintJobs.Count; index++)
         {
            PrintJob pj = this.Main.ActiveQueue.PrintJobs[index];

            if (!pj.PrintFromPDF)
            {
                // Reset and recounted on every build, so Pages matches this list.
                pj.Pages = 1;
                VPage p = new VPage
                  {
                     Job = pj,
                     StartingIndex = 0
                  };
                 
                PageList.Add(p);
                 int startingIndex = pj.CheckStub.OverflowSize;
                 while (pj.MaxLines > startingIndex)
                 {
                     p = new VPage();
                     p.Job = pj;
                     p.StartingIndex = startingIndex;
                     PageList.Add(p);
                     pj.Pages++;
                     if (pj.OverflowStub != null)
                     {
                         startingIndex += pj.OverflowStub.OverflowSize;
                     }
                     else
                     {
                         startingIndex += pj.CheckStub.OverflowSize;
                     }
                 }
            }
            // Set on every pass, so it equals PageList.Count after the last job.
            this.PageCount = this.PageList.Count;
         }
      }

      private void bnPrint_Click(object sender, EventArgs e)
      {
          using (PrintDialog dlg = new PrintDialog())
          {
             // Only the chosen printer name and the default paper source name are passed on; other
             // dialog choices are not used here.
             dlg.UseEXDialog = true;
             if (dlg.ShowDialog(this) == DialogResult.OK)
             {
                this.Main.PrintPreviewCheck(dlg.PrinterSettings.PrinterName, dlg.PrinterSettings.DefaultPageSettings.PaperSource.SourceName);
             }
          }
      }

        /// <summary>
        /// Wheel up moves to the next cbZoom entry and wheel down to the previous one, so one notch
        /// up from 100% gives 150%. Wheel down from Whole Page does nothing.
        /// </summary>
        private void Preview1_MouseWheel(object sender, MouseEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (this.cbZoom.SelectedIndex < (this.cbZoom.Items.Count - 1))
                {
                    this.cbZoom.SelectedIndex++;
                }
            }
            else
            {
                if (this.cbZoom.SelectedIndex > 0)
                {
                    this.cbZoom.SelectedIndex--;
                }
            }
        }

        /// <summary>
        /// Dragging moves the page with the pointer by shifting the offsets the opposite way,
        /// clamped to the scroll ranges. For example, scroll 100, OldX 300 and the pointer now at
        /// 250 give 150.
        /// </summary>
        private void Preview1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                //translate screen
                int x = hScrollBar1.Value + OldX - e.X;
                int y = vScrollBar1.Value + OldY - e.Y;
                if (x < 0) x = 0;
                if (x > (hScrollBar1.Maximum - hScrollBar1.LargeChange)) x = hScrollBar1.Maximum - hScrollBar1.LargeChange;
                if (y < 0) y = 0;
                if (y > (vScrollBar1.Maximum - vScrollBar1.LargeChange)) y = vScrollBar1.Maximum - vScrollBar1.LargeChange;
                // Updated before the early return, so moves made while pinned at an edge do not
                // build up.
                OldX = e.X;
                OldY = e.Y;
                // Skipping unchanged offsets avoids repaints while pinned at an edge.
                if (hScrollBar1.Value == x && vScrollBar1.Value == y) {return;}   
                hScrollBar1.Value = x;
                vScrollBar1.Value = y;
                Preview1.Invalidate();

            }
        }

        /// <summary>
        /// Records the drag start that MouseMove measures from.
        /// </summary>
        private void Preview1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                OldX = e.X; OldY = e.Y;
            }
        }

        private void ElravioPreview_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Done in FormClosed rather than FormClosing, so a cancelled close keeps Main's
            // reference.
            this.Main.PreviewWindow = null;
        }

        private void ElravioPreview_Resize(object sender, EventArgs e)
        {
            // Fires on every resize, including minimize and restore.
            this.BringToFront();
        }

        private void ElravioPreview_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so these keys reach it even when a toolbar item has
            // focus. Handled keys are suppressed so the focused control does not also act on them.
            switch (e.KeyCode)
            {
                case Keys.PageDown:
                    bnNextPage_Click(sender, null);
                    e.SuppressKeyPress = true;
                    break;
                case Keys.PageUp:
                    bnPrevPage_Click(sender, null);
                    e.SuppressKeyPress = true;
                    break;
                case Keys.Home:
                    bnFirstPage_Click(sender, null);
                    e.SuppressKeyPress = true;
                    break;
                case Keys.End:
                    bnLastPage_Click(sender, null);
                    e.SuppressKeyPress = true;
                    break;
            }

        }

        private void ElravioPreview_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Saves the outer bounds, those of the normal window when it is minimized or
            // maximized. The zoom choice is saved separately by ChangeZoom whenever it changes.
            Rectangle bounds = this.WindowState == FormWindowState.Normal ? this.Bounds : this.RestoreBounds;
            this.Main.properties["PreviewWindowPositionY"] = bounds.Top.ToString(ElravioMain.appCulture);
            this.Main.properties["PreviewWindowPositionX"] = bounds.Left.ToString(ElravioMain.appCulture);
            this.Main.properties["PreviewWindowSizeH"] = bounds.Height.ToString(ElravioMain.appCulture);
            this.Main.properties["PreviewWindowSizeW"] = bounds.Width.ToString(ElravioMain.appCulture);

        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the container that owns the context menu before the base form is disposed.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            if (disposing && (this.grafx != null)) this.grafx.Dispose();
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;        // required for winforms designer

        /// <summary>
        /// Places the panel under the toolbar with scroll bars on the right and at the bottom. The
        /// cbZoom entries are ordered so that index 0 is Whole Page and index 5 is 100%; the
        /// constructor and the zoom buttons depend on these positions.
        /// </summary>
        private void InitializeComponent()
      {
          this.components = new System.ComponentModel.Container();
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ElravioPreview));
          this.Preview1 = new System.Windows.Forms.Panel();
          this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
          this.zoom25ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.zoom50ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.zoom100ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.zoom200ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.zoomWholePageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
          this.firstPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.previousPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.nextPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.lastPageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
          this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
          this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
          this.toolStrip1 = new System.Windows.Forms.ToolStrip();
          this.bnPrint = new System.Windows.Forms.ToolStripButton();
          this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
          this.lblPages = new System.Windows.Forms.ToolStripLabel();
          this.bnFirstPage = new System.Windows.Forms.ToolStripButton();
          this.bnPrevPage = new System.Windows.Forms.ToolStripButton();
          this.txtPage = new System.Windows.Forms.ToolStripTextBox();
          this.bnNextPage = new System.Windows.Forms.ToolStripButton();
          this.bnLastPage = new System.Windows.Forms.ToolStripButton();
          this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
          this.bnZoomOut = new System.Windows.Forms.ToolStripButton();
          this.bnZoomIn = new System.Windows.Forms.ToolStripButton();
          this.cbZoom = new System.Windows.Forms.ToolStripComboBox();
          this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
          this.bnClose = new System.Windows.Forms.ToolStripButton();
          this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
          this.lblTimer = new System.Windows.Forms.ToolStripLabel();
          this.contextMenuStrip1.SuspendLayout();
          this.toolStrip1.SuspendLayout();
          this.SuspendLayout();
          // 
          // Preview1
          // 
          this.Preview1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
          this.Preview1.BackColor = System.Drawing.SystemColors.Window;
          this.Preview1.Location = new System.Drawing.Point(0, 28);
          this.Preview1.Name = "Preview1";
          this.Preview1.Size = new System.Drawing.Size(786, 621);
          this.Preview1.TabIndex = 2;
          this.Preview1.Paint += new System.Windows.Forms.PaintEventHandler(this.Preview1_Paint);
          this.Preview1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Preview1_MouseDown);
          this.Preview1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Preview1_MouseMove);
          this.Preview1.Resize += new System.EventHandler(this.Preview1_Resize);
          // 
          // contextMenuStrip1
          // 
          this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoom25ToolStripMenuItem,
            this.zoom50ToolStripMenuItem,
            this.zoom100ToolStripMenuItem,
            this.zoom200ToolStripMenuItem,
            this.zoomWholePageToolStripMenuItem,
            this.toolStripSeparator3,
            this.firstPageToolStripMenuItem,
            this.previousPageToolStripMenuItem,
            this.nextPageToolStripMenuItem,
            this.lastPageToolStripMenuItem});
          this.contextMenuStrip1.Name = "contextMenuStrip1";
          this.contextMenuStrip1.Size = new System.Drawing.Size(173, 208);
          // 
          // zoom25ToolStripMenuItem
          // 
          this.zoom25ToolStripMenuItem.Name = "zoom25ToolStripMenuItem";
          this.zoom25ToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.zoom25ToolStripMenuItem.Text = "Zoom 25%";
          // 
          // zoom50ToolStripMenuItem
          // 
          this.zoom50ToolStripMenuItem.Name = "zoom50ToolStripMenuItem";
          this.zoom50ToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.zoom50ToolStripMenuItem.Text = "Zoom 50%";
          // 
          // zoom100ToolStripMenuItem
          // 
          this.zoom100ToolStripMenuItem.Name = "zoom100ToolStripMenuItem";
          this.zoom100ToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.zoom100ToolStripMenuItem.Text = "Zoom 100%";
          // 
          // zoom200ToolStripMenuItem
          // 
          this.zoom200ToolStripMenuItem.Name = "zoom200ToolStripMenuItem";
          this.zoom200ToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.zoom200ToolStripMenuItem.Text = "Zoom 200%";
          // 
          // zoomWholePageToolStripMenuItem
          // 
          this.zoomWholePageToolStripMenuItem.Name = "zoomWholePageToolStripMenuItem";
          this.zoomWholePageToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.zoomWholePageToolStripMenuItem.Text = "Zoom Whole Page";
          // 
          // toolStripSeparator3
          // 
          this.toolStripSeparator3.Name = "toolStripSeparator3";
          this.toolStripSeparator3.Size = new System.Drawing.Size(169, 6);
          // 
          // firstPageToolStripMenuItem
          // 
          this.firstPageToolStripMenuItem.Name = "firstPageToolStripMenuItem";
          this.firstPageToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.firstPageToolStripMenuItem.Text = "First Page";
          // 
          // previousPageToolStripMenuItem
          // 
          this.previousPageToolStripMenuItem.Name = "previousPageToolStripMenuItem";
          this.previousPageToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.previousPageToolStripMenuItem.Text = "Previous Page";
          // 
          // nextPageToolStripMenuItem
          // 
          this.nextPageToolStripMenuItem.Name = "nextPageToolStripMenuItem";
          this.nextPageToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.nextPageToolStripMenuItem.Text = "Next Page";
          // 
          // lastPageToolStripMenuItem
          // 
          this.lastPageToolStripMenuItem.Name = "lastPageToolStripMenuItem";
          this.lastPageToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
          this.lastPageToolStripMenuItem.Text = "Last Page";
          // 
          // vScrollBar1
          // 
          this.vScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
          this.vScrollBar1.Location = new System.Drawing.Point(786, 28);
          this.vScrollBar1.Maximum = 11;
          this.vScrollBar1.Name = "vScrollBar1";
          this.vScrollBar1.Size = new System.Drawing.Size(15, 625);
          this.vScrollBar1.TabIndex = 0;
          this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar1_Scroll);
          // 
          // hScrollBar1
          // 
          this.hScrollBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
          this.hScrollBar1.Location = new System.Drawing.Point(0, 650);
          this.hScrollBar1.Name = "hScrollBar1";
          this.hScrollBar1.Size = new System.Drawing.Size(786, 15);
          this.hScrollBar1.TabIndex = 3;
          this.hScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.hScrollBar1_Scroll);
          // 
          // toolStrip1
          // 
          this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.bnPrint,
            this.toolStripSeparator4,
            this.lblPages,
            this.bnFirstPage,
            this.bnPrevPage,
            this.txtPage,
            this.bnNextPage,
            this.bnLastPage,
            this.toolStripSeparator1,
            this.bnZoomOut,
            this.bnZoomIn,
            this.cbZoom,
            this.toolStripSeparator2,
            this.bnClose,
            this.toolStripSeparator5,
            this.lblTimer});
          this.toolStrip1.Location = new System.Drawing.Point(0, 0);
          this.toolStrip1.Name = "toolStrip1";
          this.toolStrip1.Size = new System.Drawing.Size(802, 25);
          this.toolStrip1.TabIndex = 8;
          this.toolStrip1.Text = "toolStrip1";
          // 
          // bnPrint
          // 
          this.bnPrint.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
          this.bnPrint.Image = ((System.Drawing.Image)(resources.GetObject("bnPrint.Image")));
          this.bnPrint.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnPrint.Name = "bnPrint";
          this.bnPrint.Size = new System.Drawing.Size(23, 22);
          this.bnPrint.Text = "toolStripButton1";
          this.bnPrint.ToolTipText = "Print";
          this.bnPrint.Click += new System.EventHandler(this.bnPrint_Click);
          // 
          // toolStripSeparator4
          // 
          this.toolStripSeparator4.Name = "toolStripSeparator4";
          this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
          // 
          // lblPages
          // 
          this.lblPages.Name = "lblPages";
          this.lblPages.Size = new System.Drawing.Size(38, 22);
          this.lblPages.Text = "Pages";
          this.lblPages.ToolTipText = "Number of Pages";
          // 
          // bnFirstPage
          // 
          this.bnFirstPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
          this.bnFirstPage.Image = ((System.Drawing.Image)(resources.GetObject("bnFirstPage.Image")));
          this.bnFirstPage.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnFirstPage.Name = "bnFirstPage";
          this.bnFirstPage.Size = new System.Drawing.Size(23, 22);
          this.bnFirstPage.Text = "toolStripButton1";
          this.bnFirstPage.ToolTipText = "First Page";
          this.bnFirstPage.Click += new System.EventHandler(this.bnFirstPage_Click);
          // 
          // bnPrevPage
          // 
          this.bnPrevPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
          this.bnPrevPage.Image = ((System.Drawing.Image)(resources.GetObject("bnPrevPage.Image")));
          this.bnPrevPage.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnPrevPage.Name = "bnPrevPage";
          this.bnPrevPage.Size = new System.Drawing.Size(23, 22);
          this.bnPrevPage.Text = "toolStripButton2";
          this.bnPrevPage.ToolTipText = "Previous Page";
          this.bnPrevPage.Click += new System.EventHandler(this.bnPrevPage_Click);
          // 
          // txtPage
          // 
          this.txtPage.Name = "txtPage";
          this.txtPage.Size = new System.Drawing.Size(30, 25);
          this.txtPage.ToolTipText = "Current Page Number";
          this.txtPage.TextChanged += new System.EventHandler(this.txtPage_TextChanged);
          // 
          // bnNextPage
          // 
          this.bnNextPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
          this.bnNextPage.Image = ((System.Drawing.Image)(resources.GetObject("bnNextPage.Image")));
          this.bnNextPage.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnNextPage.Name = "bnNextPage";
          this.bnNextPage.Size = new System.Drawing.Size(23, 22);
          this.bnNextPage.Text = "toolStripButton3";
          this.bnNextPage.ToolTipText = "Next Page";
          this.bnNextPage.Click += new System.EventHandler(this.bnNextPage_Click);
          // 
          // bnLastPage
          // 
          this.bnLastPage.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
          this.bnLastPage.Image = ((System.Drawing.Image)(resources.GetObject("bnLastPage.Image")));
          this.bnLastPage.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnLastPage.Name = "bnLastPage";
          this.bnLastPage.Size = new System.Drawing.Size(23, 22);
          this.bnLastPage.Text = "toolStripButton4";
          this.bnLastPage.ToolTipText = "Last Page";
          this.bnLastPage.Click += new System.EventHandler(this.bnLastPage_Click);
          // 
          // toolStripSeparator1
          // 
          this.toolStripSeparator1.Name = "toolStripSeparator1";
          this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
          // 
          // bnZoomOut
          // 
          this.bnZoomOut.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
          this.bnZoomOut.Image = ((System.Drawing.Image)(resources.GetObject("bnZoomOut.Image")));
          this.bnZoomOut.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnZoomOut.Name = "bnZoomOut";
          this.bnZoomOut.Size = new System.Drawing.Size(23, 22);
          this.bnZoomOut.Text = "toolStripButton5";
          this.bnZoomOut.ToolTipText = "Zoom Out";
          this.bnZoomOut.Click += new System.EventHandler(this.bnZoomOut_Click);
          // 
          // bnZoomIn
          // 
          this.bnZoomIn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
          this.bnZoomIn.Image = ((System.Drawing.Image)(resources.GetObject("bnZoomIn.Image")));
          this.bnZoomIn.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnZoomIn.Name = "bnZoomIn";
          this.bnZoomIn.Size = new System.Drawing.Size(23, 22);
          this.bnZoomIn.Text = "toolStripButton6";
          this.bnZoomIn.ToolTipText = "Zoom In";
          this.bnZoomIn.Click += new System.EventHandler(this.bnZoomIn_Click);
          // 
          // cbZoom
          // 
          this.cbZoom.AutoSize = false;
          this.cbZoom.Items.AddRange(new object[] {
            "Whole Page",
            "15%",
            "30%",
            "50%",
            "75%",
            "100%",
            "150%",
            "200%",
            "300%",
            "400%"});
          this.cbZoom.Name = "cbZoom";
          this.cbZoom.Size = new System.Drawing.Size(100, 23);
          this.cbZoom.ToolTipText = "Current Zoom Ratio";
          this.cbZoom.TextChanged += new System.EventHandler(this.cbZoom_TextChanged);
          // 
          // toolStripSeparator2
          // 
          this.toolStripSeparator2.Name = "toolStripSeparator2";
          this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
          // 
          // bnClose
          // 
          this.bnClose.AutoSize = false;
          this.bnClose.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
          this.bnClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
          this.bnClose.ImageTransparentColor = System.Drawing.Color.Magenta;
          this.bnClose.Name = "bnClose";
          this.bnClose.Size = new System.Drawing.Size(60, 22);
          this.bnClose.Text = "Close";
          this.bnClose.TextImageRelation = System.Windows.Forms.TextImageRelation.Overlay;
          this.bnClose.Click += new System.EventHandler(this.bnClose_Click);
          // 
          // toolStripSeparator5
          // 
          this.toolStripSeparator5.Name = "toolStripSeparator5";
          this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
          // 
          // lblTimer
          // 
          this.lblTimer.Name = "lblTimer";
          this.lblTimer.Size = new System.Drawing.Size(0, 22);
          // 
          // ElravioPreview
          // 
          this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.ClientSize = new System.Drawing.Size(802, 665);
          this.Controls.Add(this.toolStrip1);
          this.Controls.Add(this.hScrollBar1);
          this.Controls.Add(this.vScrollBar1);
          this.Controls.Add(this.Preview1);
          this.DoubleBuffered = true;
          this.Icon = global::IxriZa.Properties.Resources.form;
          this.KeyPreview = true;
          this.Name = "ElravioPreview";
          this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
          this.Text = "Print Preview";
          this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ElravioPreview_FormClosing);
          this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ElravioPreview_FormClosed);
          this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ElravioPreview_KeyDown);
          this.Resize += new System.EventHandler(this.ElravioPreview_Resize);
          this.contextMenuStrip1.ResumeLayout(false);
          this.toolStrip1.ResumeLayout(false);
          this.toolStrip1.PerformLayout();
          this.ResumeLayout(false);
          this.PerformLayout();

      }  // end InitializeComponent

       
   }
}
