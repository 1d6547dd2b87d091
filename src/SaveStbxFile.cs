/* This file contains procedures for writing *.stbx files and exporting others to *.stbx.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace IxriZa
{
    /// <summary>
    /// Save stub data to .stbx files
    /// </summary>
    class SaveStbxFile
    {
        /// <summary>
        /// Open a stub file, write the data as an xml file (.stbx file)
        /// </summary>
        /// <param name="filename">The xml (.stbx) file to export to.</param>
        /// <returns>Returns true on success</returns>
        internal static bool SaveToXML(string filename)
        {
			// Reads the stub file through ReadStubFile, converts the loaded document with
			// GenerateStbx, and writes the result next to the input with the extension swapped, so
			// pay.xml becomes pay.stbx; the method returns false only when OpenFile fails.
			Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "SaveToXML: " + filename);
            XmlDocument xDoc = null;

            // Load stub data
            ReadStubFile readStub = new ReadStubFile();
            if (readStub.OpenFile(filename))
            {
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, "File Open Finished");

                // xStubFile is the document the reader built. It is passed to GenerateStbx by ref,
                // and on its success path GenerateStbx replaces this reference with the new
                // document, so the Save below writes the converted tree.
                xDoc = readStub.xStubFile;

                // save to XML
                GenerateStbx(Path.ChangeExtension(filename, ".stbx"), ref xDoc);

                // save to a stbx file
                xDoc.Save(Path.ChangeExtension(filename, ".stbx"));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Generate a stbx XML document from a non-xml doument
        /// </summary>
        /// <param name="filename">The xml (.stbx) file to export to.</param>
        /// <param name="xDoc">The xml document created from File.Open</param>
        /// <returns>Returns true on success</returns>
        internal static bool GenerateStbx(string filename, ref XmlDocument xDoc)
        {
            // Position and size strings of the current check region, captured before its MICR
            // child is rebuilt; they hold "0" for any node without a MICR child.
            string x;
            string y;
            string height;
            string width;
            string micrLineFlag;
            string micrXOffset;
            string micrYOffset;
            double pageWidth;
            double pageHeight;

            // This XmlDocument is open
            XmlNode nodeOldParent = xDoc.DocumentElement;
            XmlAttributeCollection xmlAttList;

            // set header information
            XmlDocument sDoc = new XmlDocument();
            // The new tree is built in a separate document, sDoc. Nodes created by one XmlDocument
            // cannot be appended to another, so every node added below is created from sDoc.
            XmlNode root = sDoc.CreateNode(XmlNodeType.Element, "StubFile", "");
            sDoc.AppendChild(root);
            XmlNode nodeNewParent;

            // Get old header information
            xmlAttList = nodeOldParent.Attributes;

            string hProduct = ElravioStub.GetAttr(xmlAttList, "Product");
            string sHeight = ElravioStub.GetAttr(xmlAttList, "Height");      // in inches
            string sWidth = ElravioStub.GetAttr(xmlAttList, "Width");       // in inches
            // Width and Height are parsed with DoubleParse, with 8.5 and 11.0 passed as its second
            // argument, and are then written back formatted rather than copied as the raw source
            // strings.
            pageWidth = ElravioMain.DoubleParse(sWidth, 8.5);
            pageHeight = ElravioMain.DoubleParse(sHeight, 11.0);

            // set new header values
            nodeNewParent = sDoc.DocumentElement;
            xmlAttList = nodeNewParent.Attributes;

            // Add new header info 
            AddAttr(sDoc, xmlAttList, "Name", filename);
            // change "CANADIAN PAYROLL" to "CANADIANPAYROLL
            hProduct = (hProduct.ToUpper(ElravioMain.appCulture) == "CANADIAN PAYROLL" ? "CANADIANPAYROLL" : hProduct);
            // The product test upper-cases with appCulture, so "Canadian Payroll" is also
            // rewritten to "CANADIANPAYROLL"; any other product value is kept in its original
            // case.
            AddAttr(sDoc, xmlAttList, "Product", hProduct);
            // N2 always writes two decimals using appCulture's separators, so 8.5 becomes "8.50",
            // and in a culture with comma grouping 1234.5 becomes "1,234.50".
            AddAttr(sDoc, xmlAttList, "Height", pageHeight.ToString("N2", ElravioMain.appCulture));
            AddAttr(sDoc, xmlAttList, "Width", pageWidth.ToString("N2", ElravioMain.appCulture));

            // now go thru each node of the old stub file
            XmlNode curNode;
            // newNode keeps its value across iterations, so fields under a top-level node whose
            // Type lacks "Region" are appended to the most recently created region.
            XmlNode newNode = null;
            // Only direct children of the root are visited here; their own children are handled by
            // the inner loops, and SaveNode copies attributes only, so deeper levels are not
            // carried over.
            for (curNode = nodeOldParent.FirstChild; curNode != null; curNode = curNode.NextSibling)
            {
                xmlAttList = curNode.Attributes;
                string type = ElravioStub.GetAttr(xmlAttList, "Type");
                // These are reset for every node, so a non-check node, or a check with no MICR
                // child, ends up with MICRLine, XOffset and YOffset of "0".
                width = "0";
                height = "0";
                x = "0";
                y = "0";
                micrYOffset = "0";
                micrXOffset = "0";
                micrLineFlag = "0";
                bool micrReadIn = false;

                // if this is a check, then the micr line node must be next to it
                if (type == "Check Region")
                {
                    // search child nodes for micr line
                    XmlNodeList nodeList = curNode.ChildNodes;
                    // Only the first child typed "MICR Line" is used, because the break stops at
                    // it; its offsets and the region's Top, Left, Height and Width are captured
                    // for the repositioning below.
                    foreach (XmlNode cnode in nodeList)
                    {
                        if (ElravioStub.GetAttr(cnode.Attributes, "Type") == "MICR Line")
                        {
                            // Micr line found
                            micrLineFlag = "1";
                            micrYOffset = ElravioStub.GetAttr(cnode.Attributes, "YOffset");
                            micrXOffset = ElravioStub.GetAttr(cnode.Attributes, "XOffset");
                            y = ElravioStub.GetAttr(curNode.Attributes, "Top");
                            x = ElravioStub.GetAttr(curNode.Attributes, "Left");
                            height = ElravioStub.GetAttr(curNode.Attributes, "Height");
                            width = ElravioStub.GetAttr(curNode.Attributes, "Width");

                            micrReadIn = true;
                            break;
                        }
                    }

                    // add attributes to check node
                    AddAttr(xDoc, curNode.Attributes, "MICRLine", micrLineFlag);
                    AddAttr(xDoc, curNode.Attributes, "XOffset", micrXOffset);
                    AddAttr(xDoc, curNode.Attributes, "YOffset", micrYOffset);
                }

                // save the region node
                if (type.Contains("Region"))
                {
                    newNode = SaveNode(sDoc, curNode, "Region");
                    // A null region ends the whole conversion with false, and xDoc keeps pointing
                    // at the old document because the swap at the end is never reached.
                    if (newNode == null)
                    {
						Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, "SaveToXML error, null region xml: " + XmlToString(curNode));
                        return false;
                    }
                    root.AppendChild(newNode);
                }

                // if need to create micr attribute 
                if (micrReadIn)
                {
                    // create a micr line node in the region section * but read in MICR data from micr node, not from region
                    XmlNodeList nodeList = curNode.ChildNodes;
                    foreach (XmlNode cnode in nodeList)
                    {
                        if (ElravioStub.GetAttr(cnode.Attributes, "Type") == "MICR Line")
                        {
                            // Add micr line
                            XmlNode mnode = SaveNode(sDoc, cnode, "Field");
                            // NOTE .xml files place the MICR line at the top left corner, not the bottm left corner.
                            // .xml files also use a top left corner rotation point for lines
                            // micr line in .xml file coordinates is the micr line following the check
                            // in .stbx file coordinates, place the micr line in the check region at the very bottom
                            // convert micr line XMLfile coordinates to STBXFile coordinates
                            mnode.Attributes["Top"].Value     = (Convert.ToInt32(y, ElravioMain.appCulture) + Convert.ToInt32(height, ElravioMain.appCulture) - 63).ToString(ElravioMain.appCulture);
                            // Worked example: a check at Top 100, Left 20, Height 300, Width 700
                            // gives a MICR field at Top 337 (100 + 300 - 63), Left 19, Height 62
                            // and Width 700, so it ends at 399, just inside the region's bottom
                            // edge at 400. The y, x and height strings must be integers, because
                            // Convert.ToInt32 throws FormatException on decimals or text.
                            mnode.Attributes["Left"].Value    = (Convert.ToInt32(x, ElravioMain.appCulture) - 1).ToString(ElravioMain.appCulture);
                            mnode.Attributes["Height"].Value  = "62";
                            mnode.Attributes["Width"].Value   = width;

                            // region node
                            newNode.AppendChild(mnode);
                            // Only one MICR field is added per region, matching the first-match
                            // rule used when the offsets were read. It becomes the region's first
                            // child, ahead of the ordinary fields.
                            break;
                        }
                    }
                }

                // Fields ahead of any region have no region to go in, and are skipped.
                if (newNode == null) continue;

                // add the rest of the fields
                XmlNodeList cNodeList = curNode.ChildNodes;
                // MICR children are skipped here because the repositioned copy was already
                // appended. Every other child becomes a Field after it, in source order.
                foreach (XmlNode cnode in cNodeList)
                {
                    if (ElravioStub.GetAttr(cnode.Attributes, "Type") == "MICR Line")
                    {
                        // in XML the MICR position was held in the check element, not as a child to the check.  Skip it.
                    }
                    else
                    {
                        // Add rest of children elements (fields)
                        XmlNode child = SaveNode(sDoc, cnode, "Field");
                        // A null child is only traced and skipped, unlike a null region, which
                        // ends the conversion.
                        if (child == null)
                        {
							Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, "SaveToXML error, null child xml: " + XmlToString(cnode));
                        }
                        else
                        {
                            // region node
                            newNode.AppendChild(child);
                        }
                    }
                }
            }

            // return the stubFile to caller for further processing and saving
            xDoc = sDoc;

            // done
            return true;
        }

        /// <summary>
        /// AddAttr - Add attribute to stXmlFile
        /// </summary>
        /// <param name="xFile">The xml file the attribute is being added to</param>
        /// <param name="xAttList">The attribute list append the new attribute to</param>
        /// <param name="name">The name of the new attribute</param>
        /// <param name="value">The vslue of the new attribute</param>
        /// <seealso cref="SaveNode">Uses add attr to create a Node and add attributes</seealso>
        internal static void AddAttr(XmlDocument xFile, XmlAttributeCollection xAttList, string name, string value)
        {
            // CreateAttribute makes an attribute owned by xFile, so xAttList must belong to an
            // element of that same document. Append replaces any existing attribute with the same
            // name instead of adding a duplicate, so the last value written wins.
            XmlAttribute xAtt = xFile.CreateAttribute(name);
            xAtt.Value = value;
            xAttList.Append(xAtt);
        }

        /// <summary>
        /// SaveNode - Copy stbxml attribute data to stbx data
        /// </summary>
        /// <param name="xFile">The xml file node is being added to</param>
        /// <param name="node">The old node to process</param>
        /// <param name="nodename">The new node name</param>
        /// <returns>returns a new XML Node</returns>
        /// <seealso cref="AddAttr">calls Add Attr For some nodes</seealso>
        /// <seealso cref="AddTextAttributes">calls AddTextAttributes For some nodes</seealso>
        private static XmlNode SaveNode(XmlDocument xFile, XmlNode node, string nodename)
        {
            // Returns null only when node is null. Otherwise it always returns a new element in
            // xFile holding the copied geometry plus the type-specific attributes chosen by the
            // two switches below.
            if (node == null)
            {
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, "SaveNode error, null node: " + nodename);
                return null;
            }

            // create a new node to be added to our xml file
            XmlNode xmlNode = xFile.CreateNode(XmlNodeType.Element, nodename, "");
            XmlAttributeCollection newAttList = xmlNode.Attributes;
            XmlAttributeCollection xmlAttList = node.Attributes;

            // context for theses is the stbx file
            string type = ElravioStub.GetAttr(xmlAttList, "Type");
            string name = ElravioStub.GetAttr(xmlAttList, "Name");

            // All of these elements will exist in both files
            AddAttr(xFile, newAttList, "Type", type);
            AddAttr(xFile, newAttList, "Name", name);
            AddAttr(xFile, newAttList, "Top", ElravioStub.GetAttr(xmlAttList, "Top"));
            AddAttr(xFile, newAttList, "Left", ElravioStub.GetAttr(xmlAttList, "Left"));

            // All lines have a height of 0 and width is height
            if (type == "Line" || type == "Signature Line")
            {
                // Line and Signature Line always get Height "0". Box, although drawn with a line
                // style, keeps its source height.
                AddAttr(xFile, newAttList, "Height", "0");
            }
            else
            {
                AddAttr(xFile, newAttList, "Height", ElravioStub.GetAttr(xmlAttList, "Height"));
            }
            AddAttr(xFile, newAttList, "Width", ElravioStub.GetAttr(xmlAttList, "Width"));

            // Set the default values for case statement below
            bool bOutline = false;
            bool bLock = true;
            string str;

            // Some of these elements may exist in one or the other
            switch (type)
            {
                case "Label":
                case "Single Text":
                case "Single Currency":
                case "Single Date":
                case "Multi Text":
                case "Multi Text Reverse":
                case "Multi Numeric":
                case "Multi Currency":
                case "Multi Date":
                    bOutline = true;
                    break;

                // A MICR field always gets Outline="0" and never a Lock attribute, whatever flags
                // its source carries.
                case "MICR Line":
                    AddAttr(xFile, newAttList, "Outline", "0");
                    bLock = false;
                    break;
            }

            // Outline and Lock are written only when the flag is exactly "1"; a value of "0", an
            // empty value or any other value leaves the attribute out.
            if (bOutline && ElravioStub.GetAttr(xmlAttList, "OutlineFlag") == "1")  // 1 is true
                AddAttr(xFile, newAttList, "Outline", "1");
            if (bLock && ElravioStub.GetAttr(xmlAttList, "LockFlag") == "1")  // 1 is true
                AddAttr(xFile, newAttList, "Lock", "1");

            // Give old node, create a new node that is compatable with stbx file.
            switch (type)
            {
                // A Check Region copies MICRLine and then jumps to the MICR Line case to copy
                // XOffset and YOffset as well. GenerateStbx writes all three onto the source node
                // before calling this method.
                case "Check Region":
                    AddAttr(xFile, newAttList, "MICRLine", ElravioStub.GetAttr(xmlAttList, "MICRLine"));
                    goto case "MICR Line";

                case "MICR Line":
                    AddAttr(xFile, newAttList, "XOffset", ElravioStub.GetAttr(xmlAttList, "XOffset"));
                    AddAttr(xFile, newAttList, "YOffset", ElravioStub.GetAttr(xmlAttList, "YOffset"));
                    break;

                // Stub Region gets nothing beyond the common geometry.
                case "Stub Region":
                    break;

                case "Label":
                    AddTextAttributes(xFile, newAttList, node);
                    break;

                // Overflow shares the text attributes and also carries its Overflow value. It is
                // not in the outline list above, so it never gets Outline.
                case "Overflow":
                    AddTextAttributes(xFile, newAttList, node);
                    AddAttr(xFile, newAttList, "Overflow", ElravioStub.GetAttr(xmlAttList, "Overflow"));
                    break;

                case "Box":
                    // Box, Line and Picture replace the copied Name with their type word;
                    // Signature Line and Picture Field keep their source Name.
                    newAttList["Name"].Value = "Box";
                    AddAttr(xFile, newAttList, "LineStyle", GetLineStyle(ElravioStub.GetAttr(xmlAttList, "LineStyle")));
                    break;

                case "Line":
                    newAttList["Name"].Value = "Line";
                    AddAttr(xFile, newAttList, "LineStyle", GetLineStyle(ElravioStub.GetAttr(xmlAttList, "LineStyle")));
                    break;

                case "Signature Line":
                    AddAttr(xFile, newAttList, "LineStyle", GetLineStyle(ElravioStub.GetAttr(xmlAttList, "LineStyle")));
                    break;

                case "Picture":
                    newAttList["Name"].Value = "Picture";
                    AddAttr(xFile, newAttList, "FilePath", ElravioStub.GetAttr(xmlAttList, "FilePath"));
                    // check for the presence of an AspectRatio
                    str = ElravioStub.GetAttr(xmlAttList, "AspectRatio");
                    // AspectRatio is optional and is copied only when non-empty, whereas FilePath
                    // is always written.
                    if (!String.IsNullOrEmpty(str)) AddAttr(xFile, newAttList, "AspectRatio", str);
                    break;

                case "Picture Field":
                    AddAttr(xFile, newAttList, "FilePath", ElravioStub.GetAttr(xmlAttList, "FilePath"));
                    // check for the presence of an AspectRatio
                    str = ElravioStub.GetAttr(xmlAttList, "AspectRatio");
                    if (!String.IsNullOrEmpty(str)) AddAttr(xFile, newAttList, "AspectRatio", str);
                    break;

                case "Single Text":
                    AddTextAttributes(xFile, newAttList, node);
                    break;

                // NoCurrency, HideWhenEmpty and Total are written only as "1", so a missing or "0"
                // source value produces no attribute at all.
                case "Single Currency":
                    AddTextAttributes(xFile, newAttList, node);
                    str = ElravioStub.GetAttr(xmlAttList, "NoCurrency");
                    if (!String.IsNullOrEmpty(str) && str == "1")
                        AddAttr(xFile, newAttList, "NoCurrency", "1");
                    str = ElravioStub.GetAttr(xmlAttList, "HideWhenEmpty");
                    if (!String.IsNullOrEmpty(str) && str == "1")
                        AddAttr(xFile, newAttList, "HideWhenEmpty", "1");
                    break;

                // Date fields always get DateFormat, copied unchanged.
                case "Single Date":
                    AddTextAttributes(xFile, newAttList, node);
                    AddAttr(xFile, newAttList, "DateFormat", ElravioStub.GetAttr(xmlAttList, "DateFormat"));
                    break;

                case "Multi Text":
                    AddTextAttributes(xFile, newAttList, node);
                    break;

                case "Multi Text Reverse":
                    AddTextAttributes(xFile, newAttList, node);
                    break;

                case "Multi Numeric":
                    AddTextAttributes(xFile, newAttList, node);
                    str = ElravioStub.GetAttr(xmlAttList, "Total");
                    if (!String.IsNullOrEmpty(str) && str == "1")
                        AddAttr(xFile, newAttList, "Total", "1");
                    str = ElravioStub.GetAttr(xmlAttList, "HideWhenEmpty");
                    if (!String.IsNullOrEmpty(str) && str == "1")
                        AddAttr(xFile, newAttList, "HideWhenEmpty", "1");
                    break;

                case "Multi Currency":
                    AddTextAttributes(xFile, newAttList, node);
                    str = ElravioStub.GetAttr(xmlAttList, "Total");
                    if (!String.IsNullOrEmpty(str) && str == "1")
                        AddAttr(xFile, newAttList, "Total", "1");
                    str = ElravioStub.GetAttr(xmlAttList, "NoCurrency");
                    if (!String.IsNullOrEmpty(str) && str == "1")
                        AddAttr(xFile, newAttList, "NoCurrency", "1");
                    str = ElravioStub.GetAttr(xmlAttList, "HideWhenEmpty");
                    if (!String.IsNullOrEmpty(str) && str == "1")
                        AddAttr(xFile, newAttList, "HideWhenEmpty", "1");
                    break;

                case "Multi Date":
                    AddTextAttributes(xFile, newAttList, node);
                    AddAttr(xFile, newAttList, "DateFormat", ElravioStub.GetAttr(xmlAttList, "DateFormat"));
                    break;
            }

            return xmlNode;
        }

        /// <summary>
        /// GetLineStyle - returns the correct string for the line style value
        /// </summary>
        /// <param name="sLineStyle">The xml lineStyle number</param>
        /// <returns>Returns the correct line style string for the stbx file.</returns>
        private static string GetLineStyle(string sLineStyle)
        {
            // Maps the numeric codes 0 to 4 to style names. Any other value, including an empty
            // one, keeps the "Solid" default, so "3" gives "Dash Dot" and "7" gives "Solid".
            string style = "Solid";
            switch (sLineStyle)
            {
                case "0":
                    style = "Solid";
                    break;

                case "1":
                    style = "Dash";
                    break;

                case "2":
                    style = "Dot";
                    break;

                case "3":
                    style = "Dash Dot";
                    break;

                case "4":
                    style = "Dash Dot Dot";
                    break;
            }
            return style;
        }

        /// <summary>
        /// AddTextAttributes - Add attributes that are common between several different node types
        /// </summary>
        /// <param name="xFile">The xml file node is being added to</param>
        /// <param name="xAttList">The attribute collection to add to</param>
        /// <param name="node">The node which contains the attributes</param>
        /// <seealso cref="AddAttr">calls Add Attr </seealso>
        private static void AddTextAttributes(XmlDocument xFile, XmlAttributeCollection xAttList, XmlNode node)
        {
            // Adds the font and colour attributes shared by text fields. FontColor is derived from
            // WhiteOnBlack: "1" yields WhiteOnBlack="1" plus FontColor="White", and any other
            // value yields only FontColor="Black".
            XmlAttributeCollection xmlAttList = node.Attributes;
            string sWhiteOnBlack = ElravioStub.GetAttr(xmlAttList, "WhiteOnBlack");

            if (!String.IsNullOrEmpty(sWhiteOnBlack) && sWhiteOnBlack == "1")
            {
                // White on Black
                AddAttr(xFile, xAttList, "WhiteOnBlack", "1");
            }

            // Font name, size and alignment are always written as read; FontStyle has its
            // surrounding spaces trimmed first.
            AddAttr(xFile, xAttList, "FontName", ElravioStub.GetAttr(xmlAttList, "FontName"));
            AddAttr(xFile, xAttList, "FontSize", ElravioStub.GetAttr(xmlAttList, "FontSize"));
            AddAttr(xFile, xAttList, "Align", ElravioStub.GetAttr(xmlAttList, "Align"));
            AddAttr(xFile, xAttList, "FontStyle", ElravioStub.GetAttr(xmlAttList, "FontStyle").Trim());

            if (!String.IsNullOrEmpty(sWhiteOnBlack) && sWhiteOnBlack == "1")
                AddAttr(xFile, xAttList, "FontColor", "White");     // White colour
            else
                AddAttr(xFile, xAttList, "FontColor", "Black");     // Black colour

            // MaxWidth is optional and is copied only when present and non-empty.
            string sMaxWidth = ElravioStub.GetAttr(xmlAttList, "MaxWidth");
            if (!String.IsNullOrEmpty(sMaxWidth))
            {
                AddAttr(xFile, xAttList, "MaxWidth", sMaxWidth);
            }
        }

        private static string XmlToString(XmlNode node)
        {
            // Renders the node as indented XML for trace messages. WriteContentTo writes only the
            // node's children, not its own tag or attributes.
            using (StringWriter sw = new StringWriter(ElravioMain.appCulture))
            {
                using (XmlTextWriter xw = new XmlTextWriter(sw) { Formatting = Formatting.Indented, Indentation = 4 })
                {
                    node.WriteContentTo(xw);
                }
                return sw.ToString();
            }
        }
    }
}
