/*
 * Parses a stub layout XML document into a StubFile object model: the header attributes of the
 * root element first, then each element child as a region whose own child elements become labels,
 * data fields, dates, lines, boxes, pictures and MICR settings. Either OpenStubFile overload
 * resets the instance state before ShowStubFile walks the regions. ShowRegion sets CurrentRegion,
 * which ShowNode's handlers, GetCategory and the table bookkeeping all read, so each child is
 * processed while its own region is current. Fields are filed per region into categories named by
 * the part of their Name before "::", and FieldIsTable looks them up in the separately assigned
 * xmlDocuments. After all regions are read, each region's smallest table field extent and tallest
 * table font give the file-wide OverflowSize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Xml;
namespace IxriZa
{
    /// <summary>
    /// Parsing state lives in instance fields, so one instance handles one stub at a time; the
    /// parsed result is both returned and kept in stbfile.
    /// </summary>
    internal class ElravioStub
    {
        /// <summary>
        /// Field-definition documents searched by FieldIsTable; only those whose root element is
        /// named ZalvarioFields are consulted. The array must be assigned before opening any stub
        /// with category::name data fields, since FieldIsTable iterates it with no null check.
        /// </summary>
        internal XmlDocument[] xmlDocuments;
        /// <summary>
        /// The document currently being parsed; each OpenStubFile call replaces it, and
        /// ShowStubFile reads it.
        /// </summary>
        private XmlDocument xStb = new XmlDocument();
        /// <summary>
        /// The result under construction; every Show method appends into it, which is why each open
        /// starts by creating a new one.
        /// </summary>
        private StubFile stbfile;
        /// <summary>
        /// Region whose children are being parsed; ShowRegion sets it, and ShowMICR, GetCategory,
        /// ShowField and ShowDate write into it.
        /// </summary>
        private StubRegion CurrentRegion;
        //**************************************************** Class Code

        // Constructor ////////////////////////////////////
        internal ElravioStub()
        {
        }

        // OpenStubFile ////////////////////////////////////
        internal StubFile OpenStubFile( string file )
        {
            // A fresh StubFile keeps items from an earlier open out of this result; when loading
            // fails, this empty object stays in stbfile but null is returned.
            stbfile = new StubFile();
            System.Diagnostics.Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "File Open: " + file);

            // Read the XmlDoc from the File
            stbfile.Name = file;
            ReadStubFile objR = new ReadStubFile();
            // ReadStubFile does the loading; its xStubFile becomes the document to parse only when
            // it reports success.
            bool b = objR.OpenFile(file);
            if (b)
            {
                xStb = objR.xStubFile;
                // Get the Attributes of the <Zalvario> Element
                XmlNode xElravio = xStb.DocumentElement;
                XmlAttributeCollection xAttHdr = xElravio.Attributes;
                stbfile.Product = GetAttr(xAttHdr, "Product");

                // Convert Strings to Hs & Vs
                string sWidth = GetAttr(xAttHdr, "Width");
                // Width is scaled by 100 and truncated to int, so 8.256 gives 825; 8.5 is passed
                // as DoubleParse's second argument, and if that value comes back the width is 850.
                stbfile.Width = (int)(ElravioMain.DoubleParse(sWidth, 8.5) * 100);

                string sHeight = GetAttr(xAttHdr, "Height");
                // Height is scaled the same way, with 11 as DoubleParse's second argument, which
                // would give 1100.
                stbfile.Height = (int)(ElravioMain.DoubleParse(sHeight, 11) * 100);

                // ShowStubFile needs both xStb and stbfile set, so it runs only after the header
                // values are stored.
                ShowStubFile();
                System.Diagnostics.Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Finished");
                return stbfile;
            }
            else
            {
                System.Diagnostics.Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Failed");
                // Callers get null when the file could not be read and must check for it.
                return null;
            }
        }

        // OpenStubFile ////////////////////////////////////
        internal StubFile OpenStubFile(string filename, XmlDocument stubXML)
        {
            stbfile = new StubFile();
            System.Diagnostics.Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "File XMLDocument Open: " + filename);

            // Read the XmlDoc from the File
            stbfile.Name = filename;
            // The caller's document is used as it is, and filename only becomes stbfile.Name; a
            // null document, or one with no root element, throws at DocumentElement.Attributes.
            xStb = stubXML;
                // Get the Attributes of the <Zalvario> Element
                XmlNode xElravio = xStb.DocumentElement;
                XmlAttributeCollection xAttHdr = xElravio.Attributes;
                stbfile.Product = GetAttr(xAttHdr, "Product");

                // Convert Strings to Hs & Vs
                string sWidth = GetAttr(xAttHdr, "Width");
                stbfile.Width = (int)(ElravioMain.DoubleParse(sWidth, 8.5) * 100);

                string sHeight = GetAttr(xAttHdr, "Height");
                stbfile.Height = (int)(ElravioMain.DoubleParse(sHeight, 11) * 100);

                ShowStubFile();
                System.Diagnostics.Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Finished");
                // Unlike the file overload, this one has no null return path.
                return stbfile;
        }
        //  OpenXmlFile /////////////////////////////////////
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static XmlDocument OpenXmlFile( string fileName )
        {
            XmlDocument xOverrideFile = new XmlDocument();
            // Any load failure, whether a missing file or malformed XML, is caught, traced and
            // turned into a null return.
            try
            {
                xOverrideFile.Load(fileName);
            }
            catch( Exception E )
            {
                System.Diagnostics.Trace.WriteLineIf( ElravioMain.TraceLevelSwitch.TraceInfo,
                                            string.Format( ElravioMain.appCulture, "Unable to open {0}:\r{1}", fileName, E.Message ) );

                return null;
            }
            return xOverrideFile;
        }

        // ShowStubFile ////////////////////////////////////
        private void ShowStubFile()
        {
            // Get the Attributes of the (.stb) Element
            XmlNode xElravio = xStb.DocumentElement;

            // Show Child <Region>, and <StaticLine> Nodes
            for( XmlNode xNode = xElravio.FirstChild; xNode != null;
                                            xNode = xNode.NextSibling )
            {
                // A comment or other non-element node has no attributes and is no region.
                if (xNode.NodeType != XmlNodeType.Element) continue;
                // Every element child of the root becomes a region, whatever its element name, so
                // stbfile.Regions follows document order.
                stbfile.Regions.Add(ShowRegion(xNode));
            }

            // 999999 serves as no limit and stays when no region has a positive MaxFontHeight,
            // which only a table field's font can set.
            stbfile.OverflowSize = 999999;
            for(int ii=0;ii<stbfile.Regions.Count;ii++)
            {
                StubRegion r = stbfile.Regions[ii];
                if(r.MaxFontHeight>0f)
                {
                    // Gives the number of lines of the tallest table font that fit in the region's
                    // shortest table field, truncated, and the file keeps the smallest such count.
                    // MinFieldHeight 50 and MaxFontHeight 12.5 give 4, and a second region giving
                    // 6 still leaves 4.
                    int OvSize = (int) (r.MinFieldHeight / r.MaxFontHeight);
                    if(OvSize<stbfile.OverflowSize)
                        stbfile.OverflowSize = OvSize;
                }
            }
        }

        // GetAttr ////////////////////////////////////
        internal static string GetAttr( XmlAttributeCollection xAttFld, string NamedItem )
        {
            // A missing attribute yields an empty string rather than null, which lets callers
            // compare with "1" or call IndexOf without null checks; xAttFld itself must not be
            // null.
            XmlAttribute xAtt = (XmlAttribute) xAttFld.GetNamedItem(NamedItem);
            if (xAtt != null)
            {
                return xAtt.Value;
            }
            else
            {
                return "";
            }
        }

        // ShowRegion ////////////////////////////////////
        private StubRegion ShowRegion( XmlNode xReg )
        {
            // The new region stays current until the next ShowRegion call, which is what lets the
            // child handlers attach categories, fields and MICR settings to it.
            CurrentRegion = new StubRegion();
            // Get the Region's Attributes
            XmlAttributeCollection xAttRegion = xReg.Attributes;
            CurrentRegion.Name = GetAttr(xAttRegion, "Name");
            string xType = GetAttr(xAttRegion, "Type");
            System.Diagnostics.Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "ShowRegion: " + CurrentRegion.Name);

            // Add the Region's Screen Point
            ShowPoint(xReg, CurrentRegion);

            // "Unassigned" leaves Type at its field default, "Check Region" also reads MICR
            // settings, and any other value, including a missing Type, makes a plain stub region.
            if (xType == "Unassigned")
            {
                // No Additional Info
            }
            else if (xType == "Check Region")
            {
                CurrentRegion.Type = TypeEnum.CheckRegion;

                string sMICRLine = GetAttr(xAttRegion, "MICRLine");
                string sMICRAdjustH = GetAttr(xAttRegion, "XOffset");
                string sMICRAdjustV = GetAttr(xAttRegion, "YOffset");
                // Only the exact string "1" turns the MICR line on.
                CurrentRegion.bMICRLine = sMICRLine == "1";

                if (!string.IsNullOrEmpty(sMICRAdjustH))
                {
                    // Offsets are divided by 100, so an XOffset of 250 becomes 2.5; an empty
                    // offset leaves the adjustment unchanged.
                    CurrentRegion.MICRAdjustH = ElravioMain.DoubleParse(sMICRAdjustH, 0) / 100;
                }
                if (!string.IsNullOrEmpty(sMICRAdjustV))
                {
                    CurrentRegion.MICRAdjustV = ElravioMain.DoubleParse(sMICRAdjustV, 0) / 100;
                }
            }
            else
            {
                CurrentRegion.Type = TypeEnum.StubRegion;
            }

            // Show All Child Nodes
            for (XmlNode xFld = xReg.FirstChild; xFld != null;
                                                     xFld = xFld.NextSibling)
            {
                // Comments and other non-element children are skipped. Because children run after
                // the attributes above, a MICR Line child overwrites the offsets read from the
                // region.
                if (xFld.NodeType == XmlNodeType.Element) ShowNode(xFld);
            }

            return CurrentRegion;
        }

        // ShowNode ///////////////////////////////////
        private void ShowNode( XmlNode xFld )
        {
            // Get the Field's Attributes
            XmlAttributeCollection xAttFld = xFld.Attributes;
            string xType = GetAttr(xAttFld, "Type");

            // Type values not listed here, including an empty one, are ignored without error.
            switch (xType)
            {
                // Label and Overflow both become StubLabels; only Overflow keeps the element's
                // Overflow attribute.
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

                // The final argument marks multi-line kinds; it sets IsMulti and, for fields drawn
                // outside a table, triggers the per-field line count in ShowField.
                case "Single Text":
                    ShowField(xFld, TypeEnum.SingleText, false);
                    break;

                case "Single Currency":
                    ShowField(xFld, TypeEnum.SingleCurrency, false);
                    break;

                case "Single Date":
                    // Dates go through ShowDate so the DateFormat attribute is captured.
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
            }
        }

        // ShowMICR /////////////////////////////////
        private void ShowMICR( XmlNode xNode )
        {
            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;
            string sMeasure = GetAttr(xAtts, "XOffset");
            string sMeasure2 = GetAttr(xAtts, "YOffset");

            // A MICR Line element turns the region's MICR line on whatever the region's Type, and
            // always overwrites both offsets, scaled by 1/100 like the region attributes.
            CurrentRegion.bMICRLine = true;
            CurrentRegion.MICRAdjustH = ElravioMain.DoubleParse(sMeasure, 0) / 100;
            CurrentRegion.MICRAdjustV = ElravioMain.DoubleParse(sMeasure2, 0) / 100;
        }

        // ShowStaticLine ////////////////////////////////////
        private void ShowStaticLine( XmlNode xNode )
        {
            StubLine stbLine = new StubLine();
            // The line is added before its properties are filled; the list holds the reference, so
            // later assignments show through. Static lines belong to the file, not to
            // CurrentRegion.
            stbfile.Lines.Add(stbLine);

            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;
            string sLineStyle = GetAttr(xAtts, "LineStyle");
            stbLine.LineStyle = GetLineStyle(sLineStyle);

            // absolute position:
            ShowPoint(xNode, stbLine);

        }

        // ShowSignatureLine ////////////////////////////////////
        private void ShowSignatureLine( XmlNode xNode )
        {
            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;
            string sFieldname = GetAttr(xAtts, "Name");

            if (!string.IsNullOrEmpty(sFieldname))
            {
                // Only a Name with exactly one "::" splits into two parts: "Sig::Main" gives a
                // line named Main, while "Main" or "a::b::c" add nothing, and the part before "::"
                // is dropped.
                string[] strParts = sFieldname.Split(new[] { "::" }, StringSplitOptions.None);

                if (strParts.GetLength(0) == 2) // a label category and name were passed
                {
                    StubLine stbLine = new StubLine();
                    stbfile.SigLines.Add(stbLine);
                    stbLine.Name = strParts[1];

                    // Get the Attribute
                    string sLineStyle = GetAttr(xAtts, "LineStyle");
                    stbLine.LineStyle = GetLineStyle(sLineStyle);

                    // absolute position:
                    ShowPoint(xNode, stbLine);

                }
            }
        }

        // ShowStaticSquare /////////////////////////////////
        private void ShowStaticSquare( XmlNode xNode )
        {
            StubBox stbBox = new StubBox();
            stbfile.Boxes.Add(stbBox);

            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;
            string sLineStyle = GetAttr(xAtts, "LineStyle");
            stbBox.LineStyle = GetLineStyle(sLineStyle);

            // absolute position:
            ShowPoint(xNode, stbBox);

        }
        private static DashStyle GetLineStyle( string sLineStyle )
        {
            // Codes "0" through "4" pick a dash style; any other value, including an empty string,
            // falls back to Solid.
            DashStyle lineStyle = DashStyle.Solid;
            switch (sLineStyle)
            {
                case "0": lineStyle = DashStyle.Solid;
                    break;
                case "1": lineStyle = DashStyle.Dash;
                    break;
                case "2": lineStyle = DashStyle.Dot;
                    break;
                case "3": lineStyle = DashStyle.DashDot;
                    break;
                case "4": lineStyle = DashStyle.DashDotDot;
                    break;
            }
            return lineStyle;
        }

        // ShowDynBmp ///////////////////////////////////////
        private void ShowDynBmp( XmlNode xNode )
        {
            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;
            string sFieldname = GetAttr(xAtts, "Name");

            if (!string.IsNullOrEmpty(sFieldname))
            {
                string[] strParts = sFieldname.Split(new[] { "::" }, StringSplitOptions.None);

                // Dynamic pictures need a category::name Name like fields do and are kept in
                // DynPics under the name part, whereas ShowPicture's static pictures take no name.
                if (strParts.GetLength(0) == 2) // then a label category and name were passed
                {
                    StubPicture stbPicture = new StubPicture();
                    stbfile.DynPics.Add(stbPicture);
                    stbPicture.Name = strParts[1];
                    stbPicture.FilePath = GetAttr(xAtts, "FilePath");
                    stbPicture.AspectRatio = GetAttr(xAtts, "AspectRatio") == "1";

                    ShowPoint(xNode, stbPicture);
                }
            }
        }
        // ShowPicture ///////////////////////////////////////
        private void ShowPicture( XmlNode xNode )
        {
            StubPicture stbPicture = new StubPicture();
            stbfile.Pictures.Add(stbPicture);

            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;
            // An empty Name marks static pictures; FilePath is taken as given, and AspectRatio is
            // true only for "1".
            stbPicture.Name = "";
            stbPicture.FilePath = GetAttr(xAtts, "FilePath");
            stbPicture.AspectRatio = GetAttr(xAtts, "AspectRatio") == "1";

            ShowPoint(xNode, stbPicture);
        }

        // ShowLabel /////////////////////////////////
        private void ShowLabel( XmlNode xNode, bool bOvf )
        {
            StubLabel stbLabel = new StubLabel();
            stbfile.Labels.Add(stbLabel);

            ShowPoint(xNode, stbLabel);

            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;
            // The whole Name attribute is the label text, with none of the "::" splitting that
            // fields use.
            stbLabel.Text = GetAttr(xAtts, "Name");

            // Show the Label
            ShowText(xNode, stbLabel);
            // Labels belong to no category or region and are never treated as table cells.
            stbLabel.Category = null;
            stbLabel.Region = null;
            stbLabel.IsTable = false;

            if (bOvf)
            {
                string sOvFlag = GetAttr(xAtts, "Overflow");
                // Only Overflow-type labels keep their Overflow value, which may be empty;
                // ordinary labels get an empty flag.
                stbLabel.OverflowFlag = sOvFlag;
            }
            else
            {
                stbLabel.OverflowFlag = "";
            }

        }
        // ShowText ///////////////////////////////////
        private void ShowText( XmlNode xNode, StubText text )
        {
            // Get the Attribute
            XmlAttributeCollection xAtts = xNode.Attributes;

            // Boolean appearance flags are true only for the exact value "1"; Align, FillChar and
            // PadAlign stay as raw strings, empty when absent.
            text.Align = GetAttr(xAtts, "Align");
            text.WhiteOnBlack = GetAttr(xAtts, "WhiteOnBlack") == "1";
            text.UpsideDown = GetAttr(xAtts, "UpsideDown") == "1";
            text.Backwards = GetAttr(xAtts, "Backwards") == "1";
            text.Vertical = GetAttr(xAtts, "Vertical") == "1";
            text.FillChar = GetAttr(xAtts, "FillChar");
            text.PadAlign = GetAttr(xAtts, "PadAlign");

            string strFontName = GetAttr(xAtts, "FontName");
            string strFontSize = GetAttr(xAtts, "FontSize");
            string strFontStyle = GetAttr(xAtts, "FontStyle");
            // A font is set only when both FontName and FontSize are present; otherwise fName
            // stays null, fSize 0 and fStyle Regular, and FontStyle is ignored. 8f is passed as
            // FloatParse's second argument.
            if (!string.IsNullOrEmpty(strFontName))
            {
                if (!string.IsNullOrEmpty(strFontSize))
                {
                    float fontSize = ElravioMain.FloatParse(strFontSize, 8f);
                    text.fStyle = ParseFontStyle(strFontStyle);
                    text.fName = strFontName;
                    text.fSize = fontSize;
                }
            }
        }

        // GetCategory //////////////////////////////////
        private StubCategory GetCategory( string category )
        {
            StubCategory categoryObj;
            // Categories are scoped to CurrentRegion: the same category name in two regions yields
            // two objects, while repeats within one region share a single object.
            if (CurrentRegion.Categories.TryGetValue(category, out categoryObj) == false)
            {
                categoryObj = new StubCategory();
                categoryObj.Name = category;
                CurrentRegion.Categories.Add(category, categoryObj);
            }
            return categoryObj;
        }

        // ShowField /////////////////////////////////
        private void ShowField( XmlNode xNode, TypeEnum type, bool IsMulti )
        {
            // Get the Attributes
            XmlAttributeCollection xAtts = xNode.Attributes;
            string sLblCat = GetAttr(xAtts, "Name");

            if (!string.IsNullOrEmpty(sLblCat))
            {
                string[] strParts = sLblCat.Split(new[] { "::" }, StringSplitOptions.None);

                if (strParts.GetLength(0) == 2) // then a category and name were passed
                {
                    // "Labels" is not a data category: "Labels::Total Due" produces a fixed label
                    // with text Total Due, no category entry and no table lookup.
                    if (strParts[0] == "Labels") // a fixed label
                    {
                        StubLabel stbLabel = new StubLabel();
                        stbfile.Labels.Add(stbLabel);

                        ShowPoint(xNode, stbLabel);
                        stbLabel.Text = strParts[1];

                        // Show the Label
                        ShowText(xNode, stbLabel);
                        stbLabel.Category = null;
                        stbLabel.Region = null;
                        stbLabel.IsTable = false;
                        stbLabel.OverflowFlag = "";
                    }
                    else
                    {
                        // Each of these optional flags is true only when its attribute is exactly
                        // "1".
                        string strTotal = GetAttr(xAtts, "Total");
                        string strNoCurrency = GetAttr(xAtts, "NoCurrency");
                        string strHideWhenEmpty = GetAttr(xAtts, "HideWhenEmpty");

                        StubField stbField = new StubField();
                        StubCategory categoryObj = GetCategory(strParts[0]);

                        stbField.Type = type;
                        ShowPoint(xNode, stbField);
                        stbField.Name = strParts[1];

                        ShowText(xNode, stbField);
                        stbField.Category = categoryObj;
                        stbField.Region = CurrentRegion;
                        stbField.IsMulti = IsMulti;
                        stbField.TotalLine = strTotal == "1";
                        stbField.HideWhenEmpty = strHideWhenEmpty == "1";
                        stbField.SuppressCurrency = strNoCurrency == "1";
                        // Word wrapping comes from the field name, not an attribute: a name
                        // containing Word Wrapping, under the application's string comparison,
                        // turns it on.
                        stbField.WordWrap = stbField.Name.IndexOf("Word Wrapping", ElravioMain.appStringComparison) > -1;

                        // Fields with the same name in one category share one list, so a duplicate
                        // is appended rather than rejected.
                        List<StubField> fieldList;
                        if (categoryObj.Fields.TryGetValue(stbField.Name, out fieldList))
                        {
                            fieldList.Add(stbField);
                        }
                        else // add to the list
                        {
                            fieldList = new List<StubField>();
                            fieldList.Add(stbField);
                            categoryObj.Fields.Add(stbField.Name, fieldList);
                        }

                        // Table membership comes from the external field definitions, looked up by
                        // category and field name.
                        if(FieldIsTable(strParts[0], stbField.Name))
                        {
                            // this field will be drawn as part of a table
                            stbField.IsTable = true;
                            // TableFields counts table fields across the whole file, while the
                            // font and extent tracking below is per region and feeds
                            // ShowStubFile's OverflowSize.
                            stbfile.TableFields++;
                            FontObj fo = ElravioMain.GetFont(stbField.fName, stbField.fSize, stbField.fStyle);
                            float fH = fo.FontFont.GetHeight(); // convert lineHeight to screen coords.
                            // The region keeps its tallest table font height and its smallest
                            // table field extent; for vertical text Width is the extent used,
                            // otherwise Height.
                            if (CurrentRegion.MaxFontHeight < fH)
                                CurrentRegion.MaxFontHeight = fH;
                            if (stbField.Vertical)
                            {
                                if(CurrentRegion.MinFieldHeight > stbField.Width)
                                    CurrentRegion.MinFieldHeight = stbField.Width;
                            }
                            else
                            {
                                if(CurrentRegion.MinFieldHeight > stbField.Height)
                                    CurrentRegion.MinFieldHeight = stbField.Height;
                            }
                        }
                        else
                        {
                            // this field will be drawn by itself
                            stbField.IsTable = false;
                            if(IsMulti)
                            {
                                FontObj fo = ElravioMain.GetFont(stbField.fName, stbField.fSize, stbField.fStyle);
                                // A multi-line field drawn alone gets its own line count: Height
                                // 100 with a font height of 14.2 gives 7.04, truncated to 7.
                                // Single-line non-table fields leave it at 0.
                                stbField.OverFlowSizeNonTable = (int) (stbField.Height / fo.FontFont.GetHeight());
                            }
                        }
                    }
                }
            }
        }
        // ShowDate /////////////////////////////////
        private void ShowDate( XmlNode xNode, TypeEnum type, bool IsMulti )
        {
            // Get the Attributes
            XmlAttributeCollection xAtts = xNode.Attributes;
            // Dates follow ShowField's path without the Labels special case, the Total, NoCurrency
            // and HideWhenEmpty flags, word wrapping or the non-table line count, and add a
            // DateFormat string.
            string sLblCat = GetAttr(xAtts, "Name");

            if (!string.IsNullOrEmpty(sLblCat))
            {
                string[] strParts = sLblCat.Split(new string[] { "::" }, StringSplitOptions.None);

                if (strParts.GetLength(0) == 2) // then a category and name were passed
                {
                    // Get (or Create) the Category Object and Add the
                    // Field Object into the Category Object;
                    StubDate stbField = new StubDate();
                    StubCategory categoryObj = GetCategory(strParts[0]);
                    stbField.Type = type;
                    ShowPoint(xNode, stbField);
                    stbField.Name = strParts[1];

                    ShowText(xNode, stbField);
                    stbField.Category = categoryObj;
                    stbField.Region = CurrentRegion;

                    stbField.IsMulti = IsMulti;

                    List<StubField> fieldList;
                    if (categoryObj.Fields.TryGetValue(stbField.Name, out fieldList))
                    {
                        // StubDate derives from StubField, so dates share their category's
                        // name-keyed lists with other fields.
                        fieldList.Add((StubField) stbField);
                    }
                    else // add to the list
                    {
                        fieldList = new List<StubField>();
                        fieldList.Add((StubField) stbField);
                        categoryObj.Fields.Add(stbField.Name, fieldList);
                    }

                    if(FieldIsTable(strParts[0], stbField.Name))
                    {
                        // this field will be drawn as part of a table
                        stbField.IsTable = true;
                        // Table dates count toward TableFields and the region's font and extent
                        // bounds just as table fields do in ShowField.
                        stbfile.TableFields++;
                        FontObj fo = ElravioMain.GetFont(stbField.fName, stbField.fSize, stbField.fStyle);
                        float fH = fo.FontFont.GetHeight(); // convert lineHeight to screen coords.
                        if (CurrentRegion.MaxFontHeight < fH)
                            CurrentRegion.MaxFontHeight = fH;
                        if (stbField.Vertical)  // if Vertical, use Width min
                        {
                            if(CurrentRegion.MinFieldHeight > stbField.Width)
                                CurrentRegion.MinFieldHeight = stbField.Width;
                        }
                        else
                        {
                            if(CurrentRegion.MinFieldHeight > stbField.Height)
                                CurrentRegion.MinFieldHeight = stbField.Height;
                        }
                    }
                    else
                    {
                        // this field will be drawn by itself
                        stbField.IsTable = false;
                    }

                    string sDateFormat = GetAttr(xAtts, "DateFormat");
                    // DateFormat is stored as given, empty when absent.
                    stbField.DateFormat = sDateFormat;

                }
            }
        }

        // ParseFontStyle /////////////////////////////////
        private static FontStyle ParseFontStyle( string sFontStyle )
        {
            FontStyle style = FontStyle.Regular;

            // Each style word is matched as a substring, so "Bold Italic" and "BoldItalic" both
            // give Bold|Italic, and an empty string gives Regular; case handling follows
            // appStringComparison.
            if (sFontStyle.IndexOf("Bold", ElravioMain.appStringComparison) > -1)
            {
                style = style | FontStyle.Bold;
            }
            if (sFontStyle.IndexOf("Italic", ElravioMain.appStringComparison) > -1)
            {
                style = style | FontStyle.Italic;
            }
            if (sFontStyle.IndexOf("Underline", ElravioMain.appStringComparison) > -1)
            {
                style = style | FontStyle.Underline;
            }
            if (sFontStyle.IndexOf("Strikeout", ElravioMain.appStringComparison) > -1)
            {
                style = style | FontStyle.Strikeout;
            }
            return style;
        }
        // ShowPoint ////////////////////////////////////
        private static void ShowPoint( XmlNode xNode, StubBase sbase )
        {
            // Get the Attributes and get the X & Y Coordinates
            XmlAttributeCollection xAtts = xNode.Attributes;

            // Missing attributes reach IntParse as empty strings. The four values are stored
            // unscaled, unlike the header Width and Height, which OpenStubFile multiplies by 100.
            string strLeft = GetAttr(xAtts, "Left");
            string strWidth = GetAttr(xAtts, "Width");

            string strTop = GetAttr(xAtts, "Top");
            string strHeight = GetAttr(xAtts, "Height");

            sbase.Left = ElravioMain.IntParse(strLeft);
            sbase.Width = ElravioMain.IntParse(strWidth);
            sbase.Top = ElravioMain.IntParse(strTop);
            sbase.Height = ElravioMain.IntParse(strHeight);
        }
        //  FieldIsTable /////////////////////////////////
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal bool FieldIsTable( string category, string field )
        {
            // Documents are checked in order, and the first one whose matching Field has an
            // IsTable of TRUE, in any letter case, returns true.
            foreach (XmlDocument xFields in xmlDocuments)
            {
                XmlNode xRoot = xFields.DocumentElement;
                if (xRoot != null && xRoot.Name == "ZalvarioFields")
                {
                    try
                    {
                        XmlNode xFound = null;
                        // The //Category path searches the whole document. If a matching Category
                        // lacks the field, the search moves on to later categories with the same
                        // name.
                        foreach (XmlNode xCat in xRoot.SelectNodes("//Category"))
                        {
                            if (GetAttr(xCat.Attributes, "Name") != category)
                                continue;
                            foreach (XmlNode xFld in xCat.SelectNodes(".//Field"))
                            {
                                if (GetAttr(xFld.Attributes, "Name") == field)
                                {
                                    xFound = xFld;
                                    break;
                                }
                            }
                            if (xFound != null)
                                break;
                        }
                        // xRoot is reused to hold the found Field, or null when nothing matched,
                        // in which case the next document is tried.
                        xRoot = xFound;
                        if (xRoot != null)
                        {
                            XmlAttribute xAttrIsTable = (XmlAttribute)xRoot.Attributes.GetNamedItem("IsTable");
                            // ToUpper makes the test case-insensitive, so True and true both
                            // count; any other value, or no IsTable attribute, lets the search go
                            // on to the next document.
                            if (xAttrIsTable != null && xAttrIsTable.Value.ToUpper(ElravioMain.appCulture) == "TRUE")
                            {
                                return true;
                            }
                        }
                    }
                    catch
                    {
                        // An exception while searching one document ends the whole lookup with
                        // false, and the remaining documents are not checked.
                        return false;
                    }
                }
            }
            return false;
        }
    }

    #region StubData

    // ---------------------------------------------------


    internal class StubFile
    {
        /// <summary>
        /// Name is the path or name given to OpenStubFile; Height and Width are the header values
        /// scaled by 100.
        /// </summary>
        public string Name;
        public string Product;
        public int Height;
        public int Width;

        /// <summary>
        /// OverflowSize is the smallest per-region line count from ShowStubFile, or 999999 if there
        /// is none; TableFields counts the fields marked as table cells.
        /// </summary>
        public int OverflowSize;
        public int TableFields;
        /// <summary>
        /// Labels and graphic items are collected file-wide in document order, while data and date
        /// fields appear only under Regions, inside their region's categories.
        /// </summary>
        public List<StubRegion> Regions = new List<StubRegion>();
        public List<StubLabel> Labels = new List<StubLabel>();
        public List<StubLine> Lines = new List<StubLine>();
        public List<StubLine> SigLines = new List<StubLine>();
        public List<StubBox> Boxes = new List<StubBox>();
        public List<StubPicture> Pictures = new List<StubPicture>();
        public List<StubPicture> DynPics = new List<StubPicture>();
    }

    internal class StubBase
    {
        /// <summary>
        /// Left, Top, Width and Height come from ShowPoint; Type is set only for regions, fields
        /// and dates.
        /// </summary>
        public TypeEnum Type;
        public int Left;
        public int Top;
        public int Width;
        public int Height;
    }

    internal class StubRegion : StubBase
    {
        public string Name;
        /// <summary>
        /// MICR settings come from a Check Region's attributes or from a MICR Line child, with
        /// offsets equal to the attribute values divided by 100.
        /// </summary>
        public bool bMICRLine;
        public double MICRAdjustH;
        public double MICRAdjustV;
        public float MaxFontHeight;
        public Dictionary<string, StubCategory> Categories = new Dictionary<string, StubCategory>();
        /// <summary>
        /// MaxFontHeight and MinFieldHeight track table fields only; starting at 999999 lets the
        /// first table field lower MinFieldHeight unless that field's extent is at least that
        /// large.
        /// </summary>
        public int MinFieldHeight = 999999;
    }

    internal class StubCategory
    {
        public string Name;
        /// <summary>
        /// Maps a field name to every field with that name in the category, in document order.
        /// </summary>
        public Dictionary<string, List<StubField>> Fields = new Dictionary<string, List<StubField>>();
    }

    internal class StubPicture : StubBase
    {
        public string Name;
        public string FilePath;
        public bool AspectRatio;
    }

    internal class StubBox : StubBase
    {
        public DashStyle LineStyle;
    }

    internal class StubLine : StubBase
    {
        public string Name;
        public DashStyle LineStyle;
        public bool Selected;
    }

    internal class StubText : StubBase
    {
        /// <summary>
        /// Labels keep their text in StubLabel.Text and leave Name empty; fields hold the part
        /// after "::" here.
        /// </summary>
        public string Name = "";
        public StubRegion Region;
        public StubCategory Category;
        /// <summary>
        /// The font values keep their defaults unless both FontName and FontSize were present.
        /// </summary>
        public string fName;
        public float fSize;
        public FontStyle fStyle;
        public bool WhiteOnBlack;
        public string Align;
        public bool IsTable;
        public bool WordWrap;
        public bool UpsideDown;
        public bool Backwards;
        public bool Vertical;
        public string FillChar;
        public string PadAlign;
    }

    internal class StubLabel : StubText
    {
        public string Text;
        /// <summary>
        /// Empty except on Overflow-type labels.
        /// </summary>
        public string OverflowFlag;
    }

    internal class StubField : StubText
    {
        public bool IsMulti;
        public bool TotalLine;
        public bool SuppressCurrency;
        public bool HideWhenEmpty;
        /// <summary>
        /// Set only for multi-line fields drawn outside a table; otherwise 0.
        /// </summary>
        public int OverFlowSizeNonTable;
    }

    internal class StubDate : StubField
    {
        /// <summary>
        /// Raw DateFormat attribute, empty when absent.
        /// </summary>
        public string DateFormat;
    }
    #endregion
}
