/*
 * Converts a stub layout that ReadStubFile loads into a new XmlDocument with a StubFile root
 * holding Region elements, each holding Field elements, and saves it beside the source with a
 * .stbx extension. SaveToXML opens the file and passes the loaded document to GenerateStbx.
 * GenerateStbx walks the top-level nodes and calls SaveNode for each region and child. SaveNode
 * copies attributes under new or recoded values, using AddTextAttributes and GetLineStyle. For a
 * Check Region, GenerateStbx first writes MICRLine, XOffset and YOffset onto the source node so
 * SaveNode can copy them, then hands the new document back through its ref parameter. SaveStbzFile
 * adds packing of images into one XML comment of zipped Base64 data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Ionic.Zip;

namespace IxriZa {
    /// <summary>
    /// Its members follow, in the same order, the Type strings that SaveNode switches on, with the
    /// spaces removed, numbered 0 to 17.
    /// </summary>
    enum TypeEnum {
        CheckRegion = 0,
        StubRegion = 1,
        Label = 2,
        Box = 3,
        Line = 4,
        SignatureLine = 5,
        Picture = 6,
        PictureField = 7,
        MICRLine = 8,
        SingleText = 9,
        SingleCurrency = 10,
        SingleDate = 11,
        MultiText = 12,
        MultiTextReverse = 13,
        MultiNumeric = 14,
        MultiCurrency = 15,
        MultiDate = 16,
        Overflow = 17
    }

    /// <summary>
    /// Holds only static members: a load-convert-save entry point and the helpers that rebuild each
    /// node as an element of the new layout document.
    /// </summary>
    class SaveStbxFile {
        #region SaveToXML
        /// <summary>
        /// Returns false only when ReadStubFile cannot open the file; otherwise the converted
        /// document is written to the same path with its extension changed to .stbx, replacing any
        /// file already there.
        /// </summary>
        internal static bool SaveToXML(string filename) {
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "SaveToXML: " + filename);
            XmlDocument xStubFile = null;

            var xReadStub = new ReadStubFile();
            if (xReadStub.OpenFile(filename)) {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Finished");
                xStubFile = xReadStub.xStubFile;
                // Passing xStubFile by ref matters: GenerateStbx swaps it for the newly built
                // document, so the Save on the next line writes the converted layout and not the
                // loaded one.
                GenerateStbx(Path.ChangeExtension(filename, ".stbx"), ref xStubFile);
                xStubFile.Save(Path.ChangeExtension(filename, ".stbx"));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The filename only becomes the root's Name attribute; nothing is written here. Returns
        /// false when a region node cannot be rebuilt, leaving xDoc unchanged, and true after
        /// replacing xDoc with the new document.
        /// </summary>
        internal static bool GenerateStbx(string filename, ref XmlDocument xDoc) {
            var xFile = new XmlDocument();
            // Root node
            XmlNode xReg = xFile.CreateNode(XmlNodeType.Element, "StubFile", "");
            xFile.AppendChild(xReg);
    
            // The source root's Product, Height and Width attributes are read once and become the
            // attributes of the new StubFile root.
            var xRoot = xDoc.DocumentElement;
            XmlAttributeCollection xAttList = xRoot.Attributes;
            string sProduct = ElravioStub.GetAttr(xAttList, "Product");
            string sCtrlHeight = ElravioStub.GetAttr(xAttList, "Height");
            string sCtrlWidth = ElravioStub.GetAttr(xAttList, "Width");
            // Width and height are passed with 8.5 and 11 as ElravioMain.DoubleParse's second
            // argument. They are then written with the N2 format, so a width of 8.5 comes out as
            // 8.50 in a culture that uses a decimal point.
            var dblWidth = ElravioMain.DoubleParse(sCtrlWidth, 8.5f);
            var dblHeight = ElravioMain.DoubleParse(sCtrlHeight, 11f);
            xReg = xFile.DocumentElement;
            xAttList = xReg.Attributes;
            AddAttr(xFile, xAttList, "Name", filename);
            // Any casing of "Canadian Payroll" is stored as CANADIANPAYROLL; every other product
            // string is copied unchanged.
            sProduct = (sProduct.ToUpper(ElravioMain.appCulture) == "CANADIAN PAYROLL" ? "CANADIANPAYROLL" : sProduct);
            AddAttr(xFile, xAttList, "Product", sProduct);
            AddAttr(xFile, xAttList, "Height", dblHeight.ToString("N2", ElravioMain.appCulture));
            AddAttr(xFile, xAttList, "Width", dblWidth.ToString("N2", ElravioMain.appCulture));
            XmlNode xNewReg = null;

            // Each top-level node is handled in turn: a Check Region is prepared, any node whose
            // Type contains "Region" becomes a Region element, then its children become Field
            // elements under the most recent Region.
            for (XmlNode xRegNode = xRoot.FirstChild; xRegNode != null; xRegNode = xRegNode.NextSibling) {
                xAttList = xRegNode.Attributes;
                string sRegNodeType = ElravioStub.GetAttr(xAttList, "Type");
                // These defaults stay "0" unless a MICR Line child is found, so every Check Region
                // gets MICRLine, XOffset and YOffset attributes even without one.
                string pMicrLineFlag = "0";
                string pOldMicrTop = "0";
                string pOldMicrHeight = "0";
                string pOldMicrLeft = "0";
                string pOldMicrWidth = "0";
                string pOldXOffset = "0";
                string pOldYOffset = "0";
                bool IsCheckRegion = false;
                // Only the first MICR Line child is used. Its offsets come from the child, but the
                // top, left, height and width come from the enclosing region.
                if (sRegNodeType == "Check Region") {
                    var xChildNodes = xRegNode.ChildNodes;
                    foreach (XmlNode xChildNode in xChildNodes) {
                        var childAttrList = xChildNode.Attributes;
                        string temp = ElravioStub.GetAttr(childAttrList, "Type");
                        if (temp == "MICR Line") {
                            pMicrLineFlag = "1";
                            pOldXOffset = ElravioStub.GetAttr(xChildNode.Attributes, "XOffset");
                            pOldYOffset = ElravioStub.GetAttr(xChildNode.Attributes, "YOffset");
                            pOldMicrTop = ElravioStub.GetAttr(xRegNode.Attributes, "Top");
                            pOldMicrLeft = ElravioStub.GetAttr(xRegNode.Attributes, "Left");
                            pOldMicrHeight = ElravioStub.GetAttr(xRegNode.Attributes, "Height");
                            pOldMicrWidth = ElravioStub.GetAttr(xRegNode.Attributes, "Width");
                            IsCheckRegion = true;
                            break;
                        }
                    }
                    // These attributes are added to the source node, not the new one. SaveNode's
                    // Check Region case reads MICRLine, XOffset and YOffset back from the source,
                    // so this must happen before SaveNode runs on it.
                    AddAttr(xDoc, xRegNode.Attributes, "MICRLine", pMicrLineFlag);
                    AddAttr(xDoc, xRegNode.Attributes, "XOffset", pOldXOffset);
                    AddAttr(xDoc, xRegNode.Attributes, "YOffset", pOldYOffset);
                }

                // A match by substring, so both "Check Region" and "Stub Region" qualify. A null
                // result aborts the whole conversion with false.
                if (sRegNodeType.Contains("Region")) {
                    xNewReg = SaveNode(xFile, xRegNode, "Region");
                    if (xNewReg == null) {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, "SaveToXML error, null region xml: " + XmlToString(xRegNode));
                        return false;
                    }
                    xReg.AppendChild(xNewReg);
                }

                // When set, the Check Region's MICR Line field is appended first among the
                // region's fields, ahead of the other children added below.
                if (IsCheckRegion) {
                    var xChildNodes = xRegNode.ChildNodes;
                    foreach (XmlNode xChildNode in xChildNodes) {
                        var childAttrList = xChildNode.Attributes;
                        string temp = ElravioStub.GetAttr(childAttrList, "Type");
                        if (temp == "MICR Line")
                        {
                            XmlNode pNewChild = SaveNode(xFile, xChildNode, "Field");
                            // Position and size come from the region, not the field. For example,
                            // a region at Top 800 with Height 300 and Left 50 gives the field Top
                            // 1037 (800 + 300 - 63), Left 49, Height 62 and the region's Width.
                            // Convert.ToInt32 throws if any of these strings is not an integer.
                            pNewChild.Attributes["Top"].Value = (Convert.ToInt32(pOldMicrTop, ElravioMain.appCulture) +
                                                                 Convert.ToInt32(pOldMicrHeight, ElravioMain.appCulture) -
                                                                 63).ToString(ElravioMain.appCulture);
                            pNewChild.Attributes["Left"].Value = (Convert.ToInt32(pOldMicrLeft, ElravioMain.appCulture) - 1).ToString(ElravioMain.appCulture);
                            pNewChild.Attributes["Height"].Value = "62";
                            pNewChild.Attributes["Width"].Value = pOldMicrWidth;
                            xNewReg.AppendChild(pNewChild);
                            break;
                        }
                    }
                }

                // Every child except a MICR Line is copied as a Field. MICR Line children are
                // skipped here in every region, because a Check Region's first one was already
                // written above. A child SaveNode cannot rebuild is logged and skipped rather than
                // failing the conversion.
                var xChildNodes2 = xRegNode.ChildNodes;
                foreach (XmlNode xChildNode2 in xChildNodes2) {
                    var childAttrList = xChildNode2.Attributes;
                    string temp = ElravioStub.GetAttr(childAttrList, "Type");
                    if (temp == "MICR Line") 
                    {
                        continue;
                    }
                    XmlNode pNewChild2 = SaveNode(xFile, xChildNode2, "Field");
                    if (pNewChild2 == null) {
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, "SaveToXML error, null child xml: " + XmlToString(xChildNode2));
                        continue;
                    }
                    xNewReg.AppendChild(pNewChild2);
                }
            }
            // After this the caller's variable refers to the new StubFile document; the source
            // document, with its added Check Region attributes, is no longer reachable through it.
            xDoc = xFile;
            return true;
        }

        /// <summary>
        /// The attribute is created by xFile, so xFile must own the element whose collection it
        /// joins. XmlAttributeCollection.Append replaces an existing attribute of the same name
        /// instead of adding a duplicate.
        /// </summary>
        internal static void AddAttr(XmlDocument xFile, XmlAttributeCollection xAttList, string name, string value) {
            XmlAttribute xNewAttr = xFile.CreateAttribute(name);
            xNewAttr.Value = value;
            xAttList.Append(xNewAttr);
        }

        /// <summary>
        /// Builds a new element named nodename in xFile from the source node's attributes. Every
        /// element gets Type, Name, Top, Left, Height and Width. Two switches then add attributes
        /// by Type, and a Type matched by neither case keeps only the common six. Returns null only
        /// when node is null.
        /// </summary>
        private static XmlNode SaveNode(XmlDocument xFile, XmlNode node, string nodename) {
            if (node == null)
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, "SaveNode error, null node: " + nodename);
                return null;
            }
            XmlNode xRegNode = xFile.CreateNode(XmlNodeType.Element, nodename, "");
            XmlAttributeCollection newxAttList = xRegNode.Attributes;
            var oldxAttList = node.Attributes;
            string type = ElravioStub.GetAttr(oldxAttList, "Type");
            string name = ElravioStub.GetAttr(oldxAttList, "Name");
            AddAttr(xFile, newxAttList, "Type", type);
            AddAttr(xFile, newxAttList, "Name", name);
            AddAttr(xFile, newxAttList, "Top", ElravioStub.GetAttr(oldxAttList, "Top"));
            AddAttr(xFile, newxAttList, "Left", ElravioStub.GetAttr(oldxAttList, "Left"));
            // Line and Signature Line always get a Height of 0, whatever the source holds.
            if (type == "Line" || type == "Signature Line")
                AddAttr(xFile, newxAttList, "Height", "0");
            else
                AddAttr(xFile, newxAttList, "Height", ElravioStub.GetAttr(oldxAttList, "Height"));
            AddAttr(xFile, newxAttList, "Width", ElravioStub.GetAttr(oldxAttList, "Width"));
            string temp;
            bool controltype = false;
            bool lockflag = true;

            // Decides which types can carry Outline and Lock. Text-bearing types may get
            // Outline="1". A MICR Line always gets Outline="0" and never gets Lock.
            switch (type) {
                case "MICR Line":
                    AddAttr(xFile, newxAttList, "Outline", "0");
                    lockflag = false;
                    break;
                case "Stub Region":
                    break;
                case "Label":
                case "Single Text":
                case "Single Currency":
                case "Single Date":
                case "Multi Text":
                case "Multi Text Reverse":
                case "Multi Numeric":
                case "Multi Currency":
                case "Multi Date":
                    controltype = true;
                    break;
            }

            // Outline="1" is written only for the text types listed above whose source OutlineFlag
            // is exactly "1"; in every other case no Outline attribute is added, except for MICR
            // Line.
            if (controltype && ElravioStub.GetAttr(oldxAttList, "OutlineFlag") == "1")
                AddAttr(xFile, newxAttList, "Outline", "1"); 
            
            // Lock is written only when LockFlag is exactly "1". Since lockflag is cleared just
            // for MICR Line, a Check Region can still be locked.
            if (lockflag && ElravioStub.GetAttr(oldxAttList, "LockFlag") == "1")
                AddAttr(xFile, newxAttList, "Lock", "1");

            // Adds the attributes specific to each Type. Text types take font settings from
            // AddTextAttributes. Numeric and currency types add the Total, NoCurrency or
            // HideWhenEmpty flags only when the source value is "1".
            switch (type) {
                case "MICR Line":
                    AddAttr(xFile, newxAttList, "XOffset", ElravioStub.GetAttr(oldxAttList, "XOffset"));
                    AddAttr(xFile, newxAttList, "YOffset", ElravioStub.GetAttr(oldxAttList, "YOffset"));
                    break;
                // A Check Region copies the MICRLine flag that GenerateStbx added to the source,
                // then continues into the MICR Line case to copy XOffset and YOffset too.
                case "Check Region":
                    AddAttr(xFile, newxAttList, "MICRLine", ElravioStub.GetAttr(oldxAttList, "MICRLine"));
                    goto case "MICR Line";
                case "Label":
                    AddTextAttributes(xFile, newxAttList, node);
                    break;
                case "Overflow":
                    AddTextAttributes(xFile, newxAttList, node);
                    AddAttr(xFile, newxAttList, "Overflow", ElravioStub.GetAttr(oldxAttList, "Overflow"));
                    break;
                case "Box":
                    // Box, Line and Picture elements have their Name overwritten with a fixed
                    // name, whereas Signature Line and Picture Field keep the source Name. The
                    // Name attribute already exists, so the indexer is never null here.
                    newxAttList["Name"].Value = "Box";
                    AddAttr(xFile, newxAttList, "LineStyle", GetLineStyle(ElravioStub.GetAttr(oldxAttList, "LineStyle")));
                    break;
                case "Line":
                    newxAttList["Name"].Value = "Line";
                    AddAttr(xFile, newxAttList, "LineStyle", GetLineStyle(ElravioStub.GetAttr(oldxAttList, "LineStyle")));
                    break;
                case "Signature Line":
                    AddAttr(xFile, newxAttList, "LineStyle", GetLineStyle(ElravioStub.GetAttr(oldxAttList, "LineStyle")));
                    break;
                case "Picture":
                    newxAttList["Name"].Value = "Picture";
                    AddAttr(xFile, newxAttList, "FilePath", ElravioStub.GetAttr(oldxAttList, "FilePath"));
                    temp = ElravioStub.GetAttr(oldxAttList, "AspectRatio");
                    // AspectRatio is written only when the source has a non-empty value, so an
                    // element may lack it entirely.
                    if (!string.IsNullOrEmpty(temp))
                        AddAttr(xFile, newxAttList, "AspectRatio", temp);
                    break;
                case "Picture Field":
                    AddAttr(xFile, newxAttList, "FilePath", ElravioStub.GetAttr(oldxAttList, "FilePath"));
                    temp = ElravioStub.GetAttr(oldxAttList, "AspectRatio");
                    if (!string.IsNullOrEmpty(temp))
                        AddAttr(xFile, newxAttList, "AspectRatio", temp);
                    break;
                case "Single Text":
                    AddTextAttributes(xFile, newxAttList, node);
                    break;
                case "Single Currency":
                    AddTextAttributes(xFile, newxAttList, node);
                    temp = ElravioStub.GetAttr(oldxAttList, "NoCurrency");
                     if (!string.IsNullOrEmpty(temp) && temp == "1")
                        AddAttr(xFile, newxAttList, "NoCurrency", "1");
                    temp = ElravioStub.GetAttr(oldxAttList, "HideWhenEmpty");
                    if (!string.IsNullOrEmpty(temp) && temp == "1")
                        AddAttr(xFile, newxAttList, "HideWhenEmpty", "1");
                    break;
                case "Single Date":
                    AddTextAttributes(xFile, newxAttList, node);
                    AddAttr(xFile, newxAttList, "DateFormat", ElravioStub.GetAttr(oldxAttList, "DateFormat"));
                    break;
                case "Multi Text":
                    AddTextAttributes(xFile, newxAttList, node);
                    break;
                case "Multi Text Reverse":
                    AddTextAttributes(xFile, newxAttList, node);
                    break;
                case "Multi Numeric":
                    AddTextAttributes(xFile, newxAttList, node);
                    temp = ElravioStub.GetAttr(oldxAttList, "Total");
                    if (!string.IsNullOrEmpty(temp) && temp == "1")
                        AddAttr(xFile, newxAttList, "Total", "1");
                    temp = ElravioStub.GetAttr(oldxAttList, "HideWhenEmpty");
                    if (!string.IsNullOrEmpty(temp) && temp == "1")
                        AddAttr(xFile, newxAttList, "HideWhenEmpty", "1");
                    break;
                case "Multi Currency":
                    AddTextAttributes(xFile, newxAttList, node);
                    temp = ElravioStub.GetAttr(oldxAttList, "Total");
                    if (!string.IsNullOrEmpty(temp) && temp == "1")
                        AddAttr(xFile, newxAttList, "Total", "1");
                    temp = ElravioStub.GetAttr(oldxAttList, "NoCurrency");
                    if (!string.IsNullOrEmpty(temp) && temp == "1")
                        AddAttr(xFile, newxAttList, "NoCurrency", "1");
                    temp = ElravioStub.GetAttr(oldxAttList, "HideWhenEmpty");
                    if (!string.IsNullOrEmpty(temp) && temp == "1")
                        AddAttr(xFile, newxAttList, "HideWhenEmpty", "1");
                    break;
                case "Multi Date":
                    AddTextAttributes(xFile, newxAttList, node);
                    AddAttr(xFile, newxAttList, "DateFormat", ElravioStub.GetAttr(oldxAttList, "DateFormat"));
                    break;
            }
            return xRegNode;
        }

        /// <summary>
        /// Maps line-style codes "0" to "4" to style names; any other input, including an empty or
        /// unknown code, gives "Solid".
        /// </summary>
        private static string GetLineStyle(string sLineStyle) {
            string newLineStyle = "Solid";
            switch (sLineStyle) {
                case "0": newLineStyle = "Solid"; break;
                case "1": newLineStyle = "Dash"; break;
                case "2": newLineStyle = "Dot"; break;
                case "3": newLineStyle = "Dash Dot"; break;
                case "4": newLineStyle = "Dash Dot Dot"; break;
            }
            return newLineStyle;
        }

        /// <summary>
        /// Copies font, alignment and colour settings onto a text element. The source WhiteOnBlack
        /// flag decides both whether WhiteOnBlack="1" is written and whether FontColor is White or
        /// Black. MaxWidth is added only when the source has a value.
        /// </summary>
        private static void AddTextAttributes(XmlDocument xFile, XmlAttributeCollection xAttList, XmlNode node) {
            XmlAttributeCollection rAttList = node.Attributes;
            string flag = ElravioStub.GetAttr(rAttList, "WhiteOnBlack");
            if (!string.IsNullOrEmpty(flag) && flag == "1") {
                AddAttr(xFile, xAttList, "WhiteOnBlack", "1");
            }
            AddAttr(xFile, xAttList, "FontName", ElravioStub.GetAttr(rAttList, "FontName"));
            AddAttr(xFile, xAttList, "FontSize", ElravioStub.GetAttr(rAttList, "FontSize"));
            AddAttr(xFile, xAttList, "Align", ElravioStub.GetAttr(rAttList, "Align"));
            // FontStyle is trimmed of surrounding whitespace before it is stored; the other font
            // attributes are copied as read.
            AddAttr(xFile, xAttList, "FontStyle", ElravioStub.GetAttr(rAttList, "FontStyle").Trim());
            if (!string.IsNullOrEmpty(flag) && flag == "1")
                AddAttr(xFile, xAttList, "FontColor", "White");
            else
                AddAttr(xFile, xAttList, "FontColor", "Black");
            string temp = ElravioStub.GetAttr(rAttList, "MaxWidth");
            if (!string.IsNullOrEmpty(temp)) {
                AddAttr(xFile, xAttList, "MaxWidth", temp);
            }
        }

        /// <summary>
        /// Produces the indented text used in trace messages. WriteContentTo writes the node's
        /// children, not the node's own tag and attributes.
        /// </summary>
        private static string XmlToString(XmlNode node)
        {
            using (var stringWriter = new StringWriter(ElravioMain.appCulture))
            {
                using (var xmlTextWriter = new XmlTextWriter(stringWriter) { Formatting = Formatting.Indented, Indentation = 4 })
                {
                    node.WriteContentTo(xmlTextWriter);
                }
                return stringWriter.ToString();
            }
        }
        #endregion
    }

    /// <summary>
    /// Reuses the inherited AddAttr to build the image document; the stbz handling here only adds
    /// image packing.
    /// </summary>
    class SaveStbzFile : SaveStbxFile {
        #region Variables
        private const string fileExtension = ".stbz";
        #endregion

        #region Methods
        #region Export Images to XML Comment String
        /// <summary>
        /// Returns an XML comment string of the form
        /// &lt;!--&lt;Pictures&gt;...&lt;/Pictures&gt;--&gt;. Each image becomes a Picture element
        /// named by its dictionary key, holding a CDATA section of Base64 text. Any exception is
        /// logged and yields an empty string, so a caller cannot tell a failure from nothing being
        /// written.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string ExportImagesToXMLComment(Dictionary<string, Image> dImages)
        {
            string result = string.Empty;
            try {
                XmlDocument pXMLDoc = new XmlDocument();
                XmlNode xNode, PicturesNode = pXMLDoc.CreateNode(XmlNodeType.Element, "Pictures", "");
                pXMLDoc.AppendChild(PicturesNode);
                
                // Write one Picture node per image
                foreach (KeyValuePair<string, Image> OPair in dImages)
                {
                    xNode = pXMLDoc.CreateNode(XmlNodeType.Element, "Picture", "");
                    XmlAttributeCollection newxAttList = xNode.Attributes;
                    AddAttr(pXMLDoc, newxAttList, "Name", OPair.Key);
                    PicturesNode.AppendChild(xNode);

                    // The key goes into ByteDataFromImage along with the image.
                    byte[] bImage = Zalvario.GPConnNet.ByteDataFromImage(OPair.Value, OPair.Key);

                    //Now compress the file data...
                    byte[] bCompressedData;
                    // Each image is wrapped in its own zip archive with a single entry named after
                    // the key's file name part; the whole archive's bytes become the stored data.
                    using (MemoryStream writeMemoryStream = new MemoryStream()) {
                        using (ZipFile zip = new ZipFile()) {
                            zip.AddEntry(Path.GetFileName(OPair.Key), bImage);
                            zip.Save(writeMemoryStream);
                            writeMemoryStream.Position = 0;
                            bCompressedData = writeMemoryStream.ToArray();
                        }
                    }

                    // Store the Base64 data in a CDATA section
                    XmlNode pCDATANode = pXMLDoc.CreateNode(XmlNodeType.CDATA, "PictureData", "");
                    pCDATANode.Value = Convert.ToBase64String(bCompressedData);
                    xNode.AppendChild(pCDATANode);
                }

                // An XML comment may not contain "--", so each occurrence is rewritten as
                // "-&#45;". Base64 text has no hyphen, so only names such as "logo--v2.png" are
                // changed. Whatever reads the comment back must undo this to recover the names.
                result = "<!--" + pXMLDoc.OuterXml.Replace("--", "-&#45;") + "-->";
            }

            catch (Exception ex) {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ExportImagesToXMLComment:" + ex.Message);
            }

            return result;
        }
        #endregion

        #endregion
    }
}
