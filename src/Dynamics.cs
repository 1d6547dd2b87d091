/*
 * Builds an in-memory StubFile model from a stub layout XML document, and separately prints PDF
 * files through an external command-line tool. OpenStubFile reads the page size from the root
 * element, treats each child of the root as a region, and hands each region child to a handler
 * chosen by its Type attribute. Fields are grouped per region by the category and name split from
 * a "Category::Name" attribute. FieldIsTable looks each pair up in the field-list documents held
 * in xmlDocuments, so those must be assigned before any stub is opened. Table fields update each
 * region's largest font height and smallest field height, and ShowStubFile turns those into the
 * file-wide OverflowSize.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;

using Ionic.Zip;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using PdfSharp.Pdf.Advanced;

namespace IxriZa {
  /// <summary>
  /// Exception whose two richer constructors store a numeric code and a category and fold both into
  /// the message through FormatMessage; the plain constructors leave Code at 0 and Category null.
  /// </summary>
  [Guid("83F8C35F-896D-34AC-B8DE-8769BE729F0E")]
  [ClassInterface(ClassInterfaceType.AutoDual)]
  public class DynamicsException : Exception {
    public int Code { get; protected set; }
    public string Category { get; protected set; }

    public DynamicsException()
      : base() {

    }

    public DynamicsException(string message)
      : base(message) {

    }

    public DynamicsException(string message, Exception innerException)
      : base(message, innerException) {

    }

    public DynamicsException(string message, Exception innerException, int code, string category)
      : base(FormatMessage(message, code, category), innerException) {

      Category = category;
      Code = code;

    }

    /// <summary>
    /// Chains to the single-message constructor with the already formatted text, so it yields the
    /// same message as the public four-argument constructor but with no inner exception.
    /// </summary>
    internal DynamicsException(string message, int code, string category)
      : this(FormatMessage(message, code, category)) {

      Category = category;
      Code = code;
    }

    /// <summary>
    /// The category is shown as the "Method", with the code in parentheses and the caller's message
    /// on a new line; for example, category "Print", code 5 and message "x" give "A
    /// DynamicsException was raised by Method = Print (5)." followed by a line break and "x".
    /// </summary>
    private static string FormatMessage(string message, int code, string category) {

      return string.Format(CultureInfo.InvariantCulture, "A DynamicsException was raised by Method = {0} ({1}).{2}{3}", category,code, Environment.NewLine,message);

    }
  }

  #region ElravioStub

  /// <summary>
  /// Parser that fills one StubFile per OpenStubFile call; stbfile and CurrentRegion are instance
  /// state shared by all the Show methods, so one instance must not parse two stubs at the same
  /// time.
  /// </summary>
  internal class ElravioStub {
    private XmlDocument xStb = new XmlDocument();
    private StubFile stbfile; private StubRegion CurrentRegion;
    /// <summary>
    /// Field-list documents searched by FieldIsTable; this must be non-null before parsing, because
    /// the foreach over a null array throws as soon as the first field is met.
    /// </summary>
    internal XmlDocument[] xmlDocuments;

    /////////////////////////////////////////////////////

    internal ElravioStub() {

    }

    /////////////////////////////////////////////////////

    internal StubFile OpenStubFile(String file) {
      // Each call starts a fresh StubFile and drops the one built by the previous call.
      stbfile = new StubFile();
      Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "File Open: " + file);
      stbfile.Name = file;

      ReadStubFile rsf = new ReadStubFile();
      // Null is returned when ReadStubFile reports failure; callers must check for it.
      bool fileWasRead = rsf.OpenFile (file);

      // Read Document
      if (fileWasRead) {
        xStb = rsf.xStubFile;

        XmlNode xRoot = xStb.DocumentElement;
        XmlAttributeCollection xAtt = xRoot.Attributes;

        stbfile.Product = ElravioStub.GetAttr(xAtt, "Product");

        var sWidth = ElravioStub.GetAttr(xAtt, "Width");
        // Page size is stored as the attribute value times 100, truncated to an int; a Width of
        // "8.5" becomes 850, and 8.5 is also the fallback passed to DoubleParse.
        stbfile.Width = (int)(ElravioMain.DoubleParse(sWidth, 8.5) * 100);

        var sHeight = ElravioStub.GetAttr(xAtt, "Height");
        stbfile.Height = (int)(ElravioMain.DoubleParse(sHeight, 11) * 100);

        ShowStubFile();
        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Finished");
        return (stbfile);
      }
      else {
        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Failed");
        return null;
      }
    }

    /// <summary>
    /// Same as the file overload but takes an already loaded document, so it never returns null;
    /// the document must have a root element, or reading its attributes throws.
    /// </summary>
    internal StubFile OpenStubFile(String filename, XmlDocument stubXML) {
      stbfile = new StubFile();
      Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "File XMLDocument Open: " + filename);
      stbfile.Name = filename;
      // Read Document
      xStb = stubXML;
      XmlNode xRoot = xStb.DocumentElement;
      XmlAttributeCollection xAtt = xRoot.Attributes;

      stbfile.Product = ElravioStub.GetAttr(xAtt, "Product");

      var sWidth = ElravioStub.GetAttr(xAtt, "Width");
      stbfile.Width = (int)(ElravioMain.DoubleParse(sWidth, 8.5) * 100);

      var sHeight = ElravioStub.GetAttr(xAtt, "Height");
      stbfile.Height = (int)(ElravioMain.DoubleParse(sHeight, 11) * 100);

      ShowStubFile();
      Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Finished");
      return (stbfile);
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    internal static XmlDocument OpenXmlFile(String fileName) {
      var xDoc = new XmlDocument();
      try {
        xDoc.Load(fileName);
      }
      catch (Exception e) {
        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, String.Format(ElravioMain.appCulture, "Unable to open {0}:\r{1}", fileName, e.Message));

        return null;
      }

      return xDoc;
    }

    /////////////////////////////////////////////////////

    private void ShowStubFile() {
      // Every child element of the root becomes a region, in document order.
      XmlNode xRoot = xStb.DocumentElement;
      for (XmlNode xReg = xRoot.FirstChild; xReg != null; xReg = xReg.NextSibling) {
        // A comment or other non-element node has no attributes and is no region.
        if (xReg.NodeType != XmlNodeType.Element) continue;
        stbfile.Regions.Add(ShowRegion(xReg));

      }
      //
      // determine the number of overflow pages - using the smallest region as the base
      // 
      stbfile.OverflowSize = 999999;
      for (Int32 i = 0; i < stbfile.Regions.Count; i++) {
        StubRegion region = stbfile.Regions[i];
        if (region.MaxFontHeight > 0) {
          // Rows that fit in the region's shortest table field at its tallest table font,
          // truncated; a MinFieldHeight of 120 with a MaxFontHeight of 15.3 gives 7.84, so 7, and
          // the smallest result over all regions wins.
          Int32 sz = (Int32)(region.MinFieldHeight / region.MaxFontHeight);
          if (sz < stbfile.OverflowSize) stbfile.OverflowSize = sz;
        }

      }
    }

    /// <summary>
    /// A missing attribute yields an empty string rather than null, which the callers rely on when
    /// they compare to "1" or test with IsNullOrEmpty.
    /// </summary>
    internal static string GetAttr(XmlAttributeCollection xAttFld, String NamedItem) {
      XmlAttribute xAtt;
      xAtt = (XmlAttribute)xAttFld.GetNamedItem(NamedItem);
      if (xAtt != null) {
        return xAtt.Value;
      }
      else {
        return "";
      }
    }

    private StubRegion ShowRegion(XmlNode xReg) {
      // CurrentRegion must be set before the child loop below, because GetCategory, ShowField and
      // ShowDate attach to it.
      CurrentRegion = new StubRegion();

      XmlAttributeCollection xAttReg = xReg.Attributes;
      CurrentRegion.Name = ElravioStub.GetAttr(xAttReg, "Name");
      string regType = ElravioStub.GetAttr(xAttReg, "Type");

      Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "ShowRegion: " + CurrentRegion.Name);
      ShowPoint(xReg, CurrentRegion);

      // "Unassigned" leaves Type at its default value; any other unlisted type, including an empty
      // one, becomes a stub region.
      switch (regType) {
        case "Unassigned":
          break;
        case "Check Region":
          CurrentRegion.Type = TypeEnum.CheckRegion;
          String MICR = ElravioStub.GetAttr(xAttReg, "MICRLine");
          String sXOff = ElravioStub.GetAttr(xAttReg, "XOffset");
          String sYOff = ElravioStub.GetAttr(xAttReg, "YOffset");
          CurrentRegion.bMICRLine = (MICR == "1");
          if (!string.IsNullOrEmpty(sXOff)) {
            // Offsets are divided by 100, so an XOffset of "25" becomes 0.25; a missing attribute
            // leaves the adjustment at 0.
            CurrentRegion.MICRAdjustH = ElravioMain.DoubleParse(sXOff, 0) / 100;
          }
          if (!string.IsNullOrEmpty(sYOff)) {
            CurrentRegion.MICRAdjustV = ElravioMain.DoubleParse(sYOff, 0) / 100;
          }
          break;
        default:
          CurrentRegion.Type = TypeEnum.StubRegion;
          break;
      }

      // Children are handled in order, so a later "MICR Line" child overwrites the MICR settings
      // taken from the region's own attributes.
      for (XmlNode xFld = xReg.FirstChild; xFld != null; xFld = xFld.NextSibling) {
        if (xFld.NodeType == XmlNodeType.Element) ShowNode(xFld);
      }

      return CurrentRegion;
    }

    private void ShowNode(XmlNode xFld) {
      XmlAttributeCollection xAtt = xFld.Attributes;

      // Type values not listed here fall through without effect, so unknown elements are skipped
      // silently.
      switch (ElravioStub.GetAttr(xAtt, "Type")) {
        case "Single Text":
          ShowField(xFld, TypeEnum.SingleText, false);
          break;
        case "Single Currency":
          ShowField(xFld, TypeEnum.SingleCurrency, false);
          break;
        case "Single Date":
          ShowDate(xFld, TypeEnum.SingleDate, false);
          break;

        case "Multi Text":
          ShowField(xFld, TypeEnum.MultiText, true);
          break;
        case "Multi Text Reverse":
          ShowField(xFld, TypeEnum.MultiTextReverse, true);
          break;
        case "Multi Numeric":
          ShowField(xFld, TypeEnum.MultiNumeric, true);
          break;
        case "Multi Currency":
          ShowField(xFld, TypeEnum.MultiCurrency, true);
          break;
        case "Multi Date":
          ShowDate(xFld, TypeEnum.MultiDate, true);
          break;

        case "Label":
          ShowLabel(xFld, false);
          break;
        case "Overflow":
          ShowLabel(xFld, true);
          break;
        case "Box":
          ShowStaticSquare(xFld);
          break;
        case "Line":
          ShowStaticLine(xFld);
          break;
        case "Signature Line":
          ShowSignatureLine(xFld);
          break;
        case "Picture":
          ShowPicture(xFld);
          break;
        case "Picture Field":
          ShowDynBmp(xFld);
          break;
        case "MICR Line":
          ShowMICR(xFld);
          break;

      }

    }

    /// <summary>
    /// Always turns the MICR line on for the current region and overwrites both adjustments,
    /// passing 0 as the parse fallback when an offset attribute is missing.
    /// </summary>
    private void ShowMICR(XmlNode xNode) {

      XmlAttributeCollection xAtt = xNode.Attributes;
      String sXOff = ElravioStub.GetAttr(xAtt, "XOffset");
      String sYOff = ElravioStub.GetAttr(xAtt, "YOffset");

      CurrentRegion.bMICRLine = true;
      CurrentRegion.MICRAdjustH = ElravioMain.DoubleParse(sXOff, 0) / 100;
      CurrentRegion.MICRAdjustV = ElravioMain.DoubleParse(sYOff, 0) / 100;

    }

    /// <summary>
    /// Plain lines, boxes, pictures and labels go into file-wide lists, not into the region they
    /// are nested in.
    /// </summary>
    private void ShowStaticLine(XmlNode xNode) {
      StubLine xLin = new StubLine();
      stbfile.Lines.Add(xLin);

      XmlAttributeCollection xAtt = xNode.Attributes;
      String sLineStyle = ElravioStub.GetAttr(xAtt, "LineStyle");
      xLin.LineStyle = ElravioStub.GetLineStyle(sLineStyle);

      ShowPoint(xNode, xLin);
    }

    /// <summary>
    /// Only names that split into exactly two parts on "::" are kept; "Sig::Main" gives a line
    /// named "Main", while "Main" or "A::B::C" adds nothing.
    /// </summary>
    private void ShowSignatureLine(XmlNode xNode) {

      XmlAttributeCollection xAtt = xNode.Attributes;

      String sName = ElravioStub.GetAttr(xAtt, "Name");
      if (!string.IsNullOrEmpty(sName)) {

        string[] sTypeName = sName.Split(new string[] { "::" }, StringSplitOptions.None);
        if (sTypeName.GetLength(0) == 2)
        {
          StubLine xLin = new StubLine();
          stbfile.SigLines.Add(xLin);

          xLin.Name = sTypeName[1];
          String sLineStyle = ElravioStub.GetAttr(xAtt, "LineStyle");
          xLin.LineStyle = ElravioStub.GetLineStyle(sLineStyle);

          ShowPoint(xNode, xLin);
        }

      }
    }

    private void ShowStaticSquare(XmlNode xNode) {
      StubBox xSqr = new StubBox();
      stbfile.Boxes.Add(xSqr);

      XmlAttributeCollection xAtt = xNode.Attributes;
      String sLineStyle = ElravioStub.GetAttr(xAtt, "LineStyle");
      xSqr.LineStyle = ElravioStub.GetLineStyle(sLineStyle);

      ShowPoint(xNode, xSqr);

    }

    /// <summary>
    /// Maps the stored codes 0 to 4, or the names SaveStbxFile writes for them, to dash styles;
    /// any other value, including an empty string, falls back to Solid.
    /// </summary>
    private static DashStyle GetLineStyle(String sLineStyle) {
      var retStyle = DashStyle.Solid;
      switch (sLineStyle) {
        case "0":
          retStyle = DashStyle.Solid;
          break;
        case "1": case "Dash":
          retStyle = DashStyle.Dash;
          break;
        case "2": case "Dot":
          retStyle = DashStyle.Dot;
          break;
        case "3": case "Dash Dot":
          retStyle = DashStyle.DashDot;
          break;
        case "4": case "Dash Dot Dot":
          retStyle = DashStyle.DashDotDot;
          break;
      }
      return retStyle;
    }

    /// <summary>
    /// Like ShowPicture, but takes the picture name from the part after "::" and goes to DynPics; a
    /// name without exactly one "::" adds nothing.
    /// </summary>
    private void ShowDynBmp(XmlNode xNode) {
      XmlAttributeCollection xAtt = xNode.Attributes;

      String sName = ElravioStub.GetAttr(xAtt, "Name");
      if (!string.IsNullOrEmpty(sName)) {

        var sTypeName = sName.Split(new string[] { "::" }, StringSplitOptions.None);
        if (sTypeName.GetLength(0) == 2) {
          StubPicture xPic = new StubPicture();
          stbfile.DynPics.Add(xPic);
          xPic.Name = sTypeName[1];

          xPic.FilePath = ElravioStub.GetAttr(xAtt, "FilePath");
          xPic.AspectRatio = (ElravioStub.GetAttr(xAtt, "AspectRatio") == "1");

          ShowPoint(xNode, xPic);
        }

      }
    }

    private void ShowPicture(XmlNode xNode) {
      StubPicture xPic = new StubPicture();
      stbfile.Pictures.Add(xPic);

      XmlAttributeCollection xAtt = xNode.Attributes;
      xPic.Name = "";
      xPic.FilePath = ElravioStub.GetAttr(xAtt, "FilePath");
      xPic.AspectRatio = (ElravioStub.GetAttr(xAtt, "AspectRatio") == "1");

      ShowPoint(xNode, xPic);

    }

    /// <summary>
    /// Shared by "Label" and "Overflow" nodes; the label's text comes from the Name attribute, and
    /// only overflow labels keep their Overflow attribute as OverflowFlag, while all others get an
    /// empty string.
    /// </summary>
    private void ShowLabel(XmlNode xNode, Boolean bOvf) {
      StubLabel xLab = new StubLabel();
      stbfile.Labels.Add(xLab);

      ShowPoint(xNode, xLab);

      XmlAttributeCollection xAtt = xNode.Attributes;
      xLab.Text = ElravioStub.GetAttr(xAtt, "Name");
      ShowText(xNode, xLab);
      // Labels belong to no category or region and are never table rows.
      xLab.Category = null;
      xLab.Region = null;
      xLab.IsTable = false;
      if (bOvf) {
        String sOvf = ElravioStub.GetAttr(xAtt, "Overflow");
        xLab.OverflowFlag = sOvf;
      }
      else {
        xLab.OverflowFlag = "";
      }
    }

    private void ShowText(XmlNode xNode, StubText text) {

      XmlAttributeCollection xAtt = xNode.Attributes;
      text.Align = ElravioStub.GetAttr(xAtt, "Align");
      text.WhiteOnBlack = (ElravioStub.GetAttr(xAtt, "WhiteOnBlack") == "1");
      text.UpsideDown = (ElravioStub.GetAttr(xAtt, "UpsideDown") == "1");
      text.Backwards = (ElravioStub.GetAttr(xAtt, "Backwards") == "1");
      text.Vertical = (ElravioStub.GetAttr(xAtt, "Vertical") == "1");
      text.FillChar = ElravioStub.GetAttr(xAtt, "FillChar");
      text.PadAlign = ElravioStub.GetAttr(xAtt, "PadAlign");

      var sFontName = ElravioStub.GetAttr(xAtt, "FontName");
      var sFontSize = ElravioStub.GetAttr(xAtt, "FontSize");
      var sFontStyle = ElravioStub.GetAttr(xAtt, "FontStyle");
      // Font settings are applied only when both FontName and FontSize are present; otherwise
      // fName stays null and fSize stays 0, and those values still reach GetFont for table and
      // multi fields.
      if (!string.IsNullOrEmpty(sFontName)){
        if (!string.IsNullOrEmpty(sFontSize))
        {
          var fsz = ElravioMain.FloatParse(sFontSize, 8f);
          text.fStyle = ElravioStub.ParseFontStyle(sFontStyle);
          text.fName = sFontName;
          text.fSize = fsz;
        }
      }

    }

    /// <summary>
    /// Returns the current region's category of that name and creates and registers an empty one on
    /// first use, so categories are unique per region but not across regions.
    /// </summary>
    private StubCategory GetCategory(String category) {
      StubCategory xCat; // retrieve a matching list
      if (CurrentRegion.Categories.TryGetValue(category, out xCat)) {
        // list exists
      }
      else {
        // add new list
        xCat = new StubCategory();
        xCat.Name = category;
        CurrentRegion.Categories.Add(category, xCat);
      }
      return xCat;
    }

    /// <summary>
    /// Name must have the form "Category::Field"; anything else adds nothing.
    /// </summary>
    private void ShowField(XmlNode xNode, TypeEnum type, Boolean IsMulti) {
      XmlAttributeCollection xAtt = xNode.Attributes;

      String xName = ElravioStub.GetAttr(xAtt, "Name");
      if (!string.IsNullOrEmpty(xName)) {
        string[] sCategory_FieldName = xName.Split(new string[] { "::" }, StringSplitOptions.None);
        if (sCategory_FieldName.GetLength(0) == 2) {

          // special case for static labels
          if (sCategory_FieldName[0] == "Labels") {
            StubLabel xLab = new StubLabel();
            stbfile.Labels.Add(xLab);
            ShowPoint(xNode, xLab);
            xLab.Text = sCategory_FieldName[1];
            ShowText(xNode, xLab);
            xLab.Category = null;
            xLab.Region = null;
            xLab.IsTable = false;
            xLab.OverflowFlag = "";
          }
          else {
            String xTotal = ElravioStub.GetAttr(xAtt, "Total");
            String xSuppress = ElravioStub.GetAttr(xAtt, "NoCurrency");
            String xHide = ElravioStub.GetAttr(xAtt, "HideWhenEmpty");

            StubField xFld = new StubField();
            StubCategory xCat = GetCategory(sCategory_FieldName[0]);

            xFld.Type = type;
            ShowPoint(xNode, xFld);
            xFld.Name = sCategory_FieldName[1];
            ShowText(xNode, xFld);
            xFld.Category = xCat;
            xFld.Region = CurrentRegion;
            xFld.IsMulti = IsMulti;
            xFld.TotalLine = (xTotal == "1");
            xFld.HideWhenEmpty = (xHide == "1");
            xFld.SuppressCurrency = (xSuppress == "1");
            // Word wrapping is switched on by the field name itself containing "Word Wrapping",
            // compared with the application's string comparison.
            xFld.WordWrap = (xFld.Name.IndexOf("Word Wrapping", ElravioMain.appStringComparison) > -1);

            List<StubField> xFldLst;
            // Fields with the same name in one category collect in one list, in document order, so
            // a repeated field holds one entry per placement.
            if (xCat.Fields.TryGetValue(xFld.Name, out xFldLst)) {
              xFldLst.Add(xFld);
            }
            else {
              xFldLst = new List<StubField>();
              xFldLst.Add(xFld);
              xCat.Fields.Add(xFld.Name, xFldLst);
            }

            // Check if it's static or a table
            if (this.FieldIsTable (sCategory_FieldName[0], xFld.Name)) {
              xFld.IsTable = true;
              stbfile.TableFields++;

              // Table fields widen the region's overflow inputs: the tallest table font and the
              // shortest table field; for a Vertical field the Width counts as its height.
              FontObj fRtn = ElravioMain.GetFont (xFld.fName, xFld.fSize, xFld.fStyle);
              float fHeight = fRtn.FontFont.GetHeight();
              if (CurrentRegion.MaxFontHeight < fHeight) CurrentRegion.MaxFontHeight = fHeight;
              if (xFld.Vertical) {
                if (CurrentRegion.MinFieldHeight > xFld.Width) CurrentRegion.MinFieldHeight = xFld.Width;
              }
              else {
                if (CurrentRegion.MinFieldHeight > xFld.Height) CurrentRegion.MinFieldHeight = xFld.Height;
              }
            }
            else {
              xFld.IsTable = false;

              // Determine number of lines available for non-table Multis for overflow calculation.
              if (IsMulti) {
                FontObj fRtn = ElravioMain.GetFont (xFld.fName, xFld.fSize, xFld.fStyle);
                // Lines that fit in a non-table multi field, truncated; a Height of 100 with a
                // font height of 14.2 gives 7.
                xFld.OverFlowSizeNonTable = (int)(xFld.Height / fRtn.FontFont.GetHeight());
              }

            }
          }
        }
      }
    }

    /// <summary>
    /// Follows ShowField for dates, but with no "Labels" special case, no Total, NoCurrency or
    /// HideWhenEmpty flags and no non-table line count; DateFormat is stored as read.
    /// </summary>
    private void ShowDate(XmlNode xNode, TypeEnum type, Boolean IsMulti) {

      XmlAttributeCollection xAtt = xNode.Attributes;

      String xName = ElravioStub.GetAttr(xAtt, "Name");
      if (!string.IsNullOrEmpty(xName)) {
        string[] sCategory_FieldName = xName.Split(new string[] { "::" }, StringSplitOptions.None);
        if (sCategory_FieldName.GetLength(0) == 2) {
          StubDate xDte = new StubDate();
          StubCategory xCat = GetCategory(sCategory_FieldName[0]);

          xDte.Type = type;
          ShowPoint(xNode, xDte);
          xDte.Name = sCategory_FieldName[1];
          ShowText(xNode, xDte);
          xDte.Category = xCat;
          xDte.Region = CurrentRegion;
          xDte.IsMulti = IsMulti;

          List<StubField> xFldLst;
          if (xCat.Fields.TryGetValue(xDte.Name, out xFldLst)) {
            xFldLst.Add(xDte);
          }
          else {
            xFldLst = new List<StubField>();
            xFldLst.Add(xDte);
            xCat.Fields.Add(xDte.Name, xFldLst);
          }


          // Check if it's static or a table

          if (FieldIsTable(sCategory_FieldName[0], xDte.Name)) {
            xDte.IsTable = true;
            stbfile.TableFields++;

            FontObj fRtn = ElravioMain.GetFont(xDte.fName, xDte.fSize, xDte.fStyle);
            float fHeight = fRtn.FontFont.GetHeight();
            if (CurrentRegion.MaxFontHeight < fHeight) CurrentRegion.MaxFontHeight = fHeight;
            if (xDte.Vertical) {
              if (CurrentRegion.MinFieldHeight > xDte.Width) CurrentRegion.MinFieldHeight = xDte.Width;
            }
            else {
              if (CurrentRegion.MinFieldHeight > xDte.Height) CurrentRegion.MinFieldHeight = xDte.Height;
            }
          }
          else {
            xDte.IsTable = false;
          }
          String xFmt = ElravioStub.GetAttr(xAtt, "DateFormat");
          xDte.DateFormat = xFmt;
        }
      }
    }

    /// <summary>
    /// Builds flags from substrings, so "Bold Italic" gives Bold | Italic; with no match, or an
    /// empty string, the style is Regular.
    /// </summary>
    private static FontStyle ParseFontStyle(String sFontStyle) {
      FontStyle fsc = FontStyle.Regular;
      if (sFontStyle.IndexOf("Bold", ElravioMain.appStringComparison) > -1) {
        fsc |= FontStyle.Bold;
      }
      if (sFontStyle.IndexOf("Italic", ElravioMain.appStringComparison) > -1) {
        fsc |= FontStyle.Italic;
      }
      if (sFontStyle.IndexOf("Underline", ElravioMain.appStringComparison) > -1) {
        fsc |= FontStyle.Underline;
      }
      if (sFontStyle.IndexOf("Strikeout", ElravioMain.appStringComparison) > -1) {
        fsc |= FontStyle.Strikeout;
      }
      return fsc;
    }

    /// <summary>
    /// Reads the four position attributes into integers through IntParse; this is also applied to
    /// region nodes themselves.
    /// </summary>
    private static void ShowPoint(XmlNode xNode, StubBase sbase) {
      XmlAttributeCollection xAtt = xNode.Attributes;

      String sLeft = ElravioStub.GetAttr(xAtt, "Left");
      String sWidth = ElravioStub.GetAttr(xAtt, "Width");
      String sTop = ElravioStub.GetAttr(xAtt, "Top");
      String sHeight = ElravioStub.GetAttr(xAtt, "Height");

      sbase.Left = ElravioMain.IntParse(sLeft);
      sbase.Width = ElravioMain.IntParse(sWidth);
      sbase.Top = ElravioMain.IntParse(sTop);
      sbase.Height = ElravioMain.IntParse(sHeight);
    }

    /////////////////////////////////////////////////////

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    internal bool FieldIsTable(string category, string field) {

      // Searches only documents whose root element is named ZalvarioFields, and returns true at the
      // first matching field whose IsTable attribute is "TRUE" in any case.
      foreach (var xd in xmlDocuments) {

        XmlNode node = xd.DocumentElement;
        if (node != null && node.Name == "ZalvarioFields") {

          try {
            // Both names go through XPathLiteral, so quotes inside a category or field name cannot
            // break the query.
            node = node.SelectSingleNode (string.Format (ElravioMain.appCulture, "//Category[@Name={0}]//Field[@Name={1}]", XPathLiteral(category), XPathLiteral(field)));

            if (node != null) {
              XmlAttribute xAtt = (XmlAttribute)node.Attributes.GetNamedItem("IsTable");
              if (xAtt != null && xAtt.Value.ToUpper(ElravioMain.appCulture) == "TRUE") {
                return true;
              }
            }
          }
          catch {
            // An XPath or attribute error stops the search and reports false, even if a later
            // document would have matched.
            return false; // defaults to false for return, if error occurs.
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Quotes a string as an XPath literal: with no apostrophe it uses single quotes, with no
    /// double quote it uses double quotes, and with both it splits on the apostrophes into
    /// concat(); for example, a'b"c becomes concat('a',"'",'b"c').
    /// </summary>
    private static string XPathLiteral(string value) {
      if (value == null) value = "";
      if (value.IndexOf('\'') < 0) return "'" + value + "'";
      if (value.IndexOf('"') < 0) return "\"" + value + "\"";
      return "concat('" + value.Replace("'", "',\"'\",'") + "')";
    }
  }

  #endregion

  #region Stub Classes

  /// <summary>
  /// The parsed stub: page size, regions with their categorised fields, and file-wide lists of
  /// static elements.
  /// </summary>
  internal class StubFile {
    public String Name;
    public String Product;
    public Int32 Height;
    public Int32 Width;
    /// <summary>
    /// Table rows that fit before overflow, as worked out in ShowStubFile.
    /// </summary>
    public Int32 OverflowSize;
    /// <summary>
    /// Counts every table field and date across all regions.
    /// </summary>
    public Int32 TableFields;
    public List<StubRegion> Regions = new List<StubRegion>();
    public List<StubLabel> Labels = new List<StubLabel>();
    public List<StubLine> Lines = new List<StubLine>();
    public List<StubLine> SigLines = new List<StubLine>();
    public List<StubBox> Boxes = new List<StubBox>();
    public List<StubPicture> Pictures = new List<StubPicture>();
    public List<StubPicture> DynPics = new List<StubPicture>();
  }

  internal class StubBase {
    public TypeEnum Type;

    public int Left;
    public int Top;
    public int Width;
    public int Height;
  }

  internal class StubRegion : StubBase {
    public String Name;
    public bool bMICRLine;
    public double MICRAdjustH;
    public double MICRAdjustV;
    /// <summary>
    /// Tallest font height among the region's table fields; it stays 0 when there are none, and
    /// such regions are left out of the overflow calculation.
    /// </summary>
    public float MaxFontHeight;
    public Dictionary<String, StubCategory> Categories = new Dictionary<String, StubCategory>();
    /// <summary>
    /// Shortest table field height, starting from a sentinel that any real field lowers.
    /// </summary>
    public Int32 MinFieldHeight = 999999;
  }

  // A collection of Fields with the same name (used for repeating Fields Multiple-Line Fields)
  internal class StubCategory {
    public String Name;
    /// <summary>
    /// Keyed by field name; each list holds every placement of that name within the category.
    /// </summary>
    public Dictionary<String, List<StubField>> Fields = new Dictionary<String, List<StubField>>();
  }

  internal class StubPicture : StubBase {
    public String Name;
    public String FilePath;
    public bool AspectRatio;
  }

  internal class StubBox : StubBase {
    public DashStyle LineStyle;
  }

  internal class StubLine : StubBase {
    public String Name;
    public DashStyle LineStyle;
    public bool Selected;
  }

  internal class StubText : StubBase {
    public StubRegion Region;
    public StubCategory Category;
    public String Name = "";

    public String fName;
    public float fSize;
    public FontStyle fStyle;
    public bool WhiteOnBlack;

    public String Align;
    public bool IsTable;
    public bool WordWrap;
    public bool UpsideDown;
    public bool Backwards;
    public bool Vertical;
    public string FillChar;
    public string PadAlign;
  }

  internal class StubLabel : StubText {
    public String Text;
    /// <summary>
    /// Holds the Overflow attribute for "Overflow" nodes and is empty for all other labels.
    /// </summary>
    public String OverflowFlag;

  }

  internal class StubField : StubText {
    public bool IsMulti;
    public bool TotalLine;
    public bool SuppressCurrency;
    public bool HideWhenEmpty;
    public Int32 OverFlowSizeNonTable; // to store OF size non-table multis when filling stubs
  }

  internal class StubDate : StubField {
    public string DateFormat;
  }

  #endregion

  #region Printer Support

  /// <summary>
  /// Runs the external PDF print tool for one file at a time and reports problems as text instead
  /// of throwing.
  /// </summary>
  internal class PdfFilePrinter
  {

    private StringBuilder printInfo;
    private string PdfPrintFullPath = string.Empty;
    /// <summary>
    /// Milliseconds to wait for the tool before it is killed.
    /// </summary>
    private int processWaitTime = 10000;

    internal PdfFilePrinter (string PDFPrintPath)
    {
      PdfPrintFullPath = PDFPrintPath;
    }

    /// <summary>
    /// This method will print pdf file.
    /// </summary>
    /// <param name="fileName">File name to print</param>
    /// <param name="printerName">Printer Name</param>
    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
    internal string Print (string fileName, string printerName, int trayNo)
    {
      printInfo = new StringBuilder ("");
      if (File.Exists (fileName))
      {
        Process proc = new Process();
        // Double quotes are stripped so the printer name cannot close its quoted argument early.
        string safePrinterName = (printerName ?? string.Empty).Replace("\"", string.Empty);
        proc.StartInfo.FileName = PdfPrintFullPath;
        // For printer HP, tray 2 and file out.pdf, the arguments are -printer "HP"  -chgbin 2
        // "out.pdf", and the tray number is sent as given.
        proc.StartInfo.Arguments = "-printer \"" + safePrinterName + "\" " + " -chgbin " + trayNo.ToString(ElravioMain.appCulture) + " \"" + fileName + "\"";
        // The tool runs from its own folder.
        proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(PdfPrintFullPath);
        proc.StartInfo.UseShellExecute = true;
        proc.StartInfo.CreateNoWindow = true;
        proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
        try
        {
          proc.Start();
          // WaitForExit returns false when the 10000 ms limit passes, and only then is the process
          // killed; errors from Start or Kill land in the catch below.
          if (!proc.WaitForExit(processWaitTime))
          {
            // Tried to print file but process took too long. Kill process
            proc.Kill();
            printInfo.Append (String.Format(ElravioMain.appCulture, "Printing file: {0} took longer than {1}ms, process killed.", fileName, processWaitTime));
          }

        }
        catch (Exception ex) {
          printInfo.Append(ex.Message);
        }
        finally
        {
          // The Process object is disposed on every path, including after a timeout or an
          // exception.
          proc.Dispose();
        }
      }
      else
        printInfo.Append (fileName + " couldn't be found.");
      return printInfo.ToString();
    }
  }

  #endregion

}
