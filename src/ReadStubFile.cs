/*
 * Builds an XML model of a check or stub template from either a ÿ-delimited text file (.stb) or an
 * XML file (.stbx/.stbz), and pulls zipped background images out of XML templates. For text files,
 * the whole file is read into bytes and ReadLine splits it into lines. ParseLine then splits each
 * line into the shared Bits array. The header lines become attributes on the root, and after that
 * each record's first field picks a Parse method that appends a Region or Field element. Those
 * methods share state: fields nest under the last region parsed (xRegion), and helpers add
 * attributes to the node ParseBase just made (xAttList). Short records are padded with "0" values
 * before their length is checked.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using Ionic.Zip;

namespace IxriZa
{
	class ReadStubFile
	{
		#region Public Variables
		/// <summary>
		/// Gets and Sets values for the Stub Objects created from the parsed Stub Template File
		/// </summary>
		public XmlDocument xStubFile;
		#endregion
		#region Private Variables
		/// <summary>
		/// Root StubFile element for text reads. OpenFile and OpenStbFile create it before
		/// ReadOldFile runs, because ReadOldFile adds Version, Width and the other header
		/// attributes to xRoot.Attributes.
		/// </summary>
		private XmlNode xRoot;
		/// <summary>
		/// Most recent Region element. Field records append to it, so a region record must come
		/// before its fields. It is not cleared between reads.
		/// </summary>
		private XmlNode xRegion;
		/// <summary>
		/// Text of the current line as built by ReadLine. Error messages quote it.
		/// </summary>
		private string FileLine;
		/// <summary>
		/// Whole file contents. FileIndex is the read cursor into this array, and
		/// ReadOldFile(byte[]) resets both before parsing.
		/// </summary>
		private byte[] FileArray;
		private int FileIndex;
        /// <summary>
        /// Number of lines ReadLine has returned, header lines included. CheckBits quotes it, and
        /// it restarts at zero for each text read.
        /// </summary>
        internal int lineNumber;
		/// <summary>
		/// Fields of the current record. The padding helpers may replace it with a longer array
		/// before the Parse methods index into it.
		/// </summary>
		private string[] Bits;
		/// <summary>
		/// Attribute list of the node ParseBase last created. ParseText, ParseAlign, ParseFontStyle
		/// and the type-specific AddAttr calls write here, so they must run right after ParseBase
		/// for the same record.
		/// </summary>
		private XmlAttributeCollection xAttList;
        /// <summary>
        /// Images keyed by name, disposed by ClearImages. The out parameter of OpenStbzFile has the
        /// same name but is a separate dictionary, filled by the static ReadXML.
        /// </summary>
        internal Dictionary<string, Image> tempImages = new Dictionary<string, Image>();
        /// <summary>
        /// Collects one line per problem. This class only appends to it and never clears it, so
        /// messages from several reads pile up.
        /// </summary>
        internal StringBuilder errors = new StringBuilder();
        /// <summary>
        /// Starts true and is only ever set to false. One bad record therefore makes ReadOldFile
        /// return false, and only the first bad record sets LastErrorMessage. The flag also stays
        /// false for later reads on the same instance.
        /// </summary>
        private bool bNoBadRecs = true;
       
        #endregion

		#region Public Functions
		/// <summary>
		/// Opens the Stub file and calls the function to parse the Stub template 
		/// to create Stub Objects to display in the Preview and Stub Edit screen of the Print Editor.
		/// </summary>
		/// <returns>Returns true if no errors</returns>
        public bool OpenFile(string FileName)
        {
            // A missing file fails here before xStubFile is replaced, so the previous document
            // stays in place.
            if (!File.Exists(FileName))
            {
                ElravioMain.LastErrorMessage = "File does not exist: " + FileName;
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< OpenFile: " + ElravioMain.LastErrorMessage);
                return false;
            }
            if (ElravioMain.TraceLevelSwitch.TraceVerbose) ElravioMain.MarkTrace();
            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Reading StubFile: " + FileName);
            xStubFile = new XmlDocument();
            // With a null resolver, Load does not fetch external DTDs or entities that the file
            // refers to.
            xStubFile.XmlResolver = null;
            // The file type is the text after the last dot, lower-cased. For example, "Pay.STBZ"
            // gives "stbz". A name without a dot gives -1, so the whole name is used, which
            // matches no case below.
            int iPos = FileName.LastIndexOf(".", ElravioMain.appStringComparison);
            string FileType = FileName.Substring(iPos + 1);

            FileType = FileType.ToLower(ElravioMain.appCulture);
            bool bOpenResult;

            // The root must exist before ReadOldFile, which reads xRoot.Attributes to store the
            // header values.
            if (FileType == "stb")
            {
                // Add the Root node
                xRoot = xStubFile.CreateNode(XmlNodeType.Element, "StubFile", "");
                xStubFile.AppendChild(xRoot);
                XmlAttributeCollection xRootAttList = xRoot.Attributes;
                AddAttr(xRootAttList, "Name", FileName);
                bOpenResult = ReadOldFile(FileName);
                if (!bOpenResult)
                {
                    return false;
                }
            }
            else if (FileType == "stbx" || FileType == "stbz")
            {
                bOpenResult = this.ReadXML(FileName);
                if (!bOpenResult)
                {
                    return false;
                }
            }
            else
            {

                ElravioMain.LastErrorMessage = "This is not a stub file: " + FileName;
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< OpenFile: " + ElravioMain.LastErrorMessage);
                return false;
            }
            if (ElravioMain.TraceLevelSwitch.TraceVerbose) ElravioMain.MarkTrace();
            return true;
        }

        /// <summary>
        /// Does the same work as the .stb branch of OpenFile, but on bytes already in memory. The
        /// extension is not checked, and no try/catch surrounds the parse here, so exceptions from
        /// malformed records reach the caller.
        /// </summary>
        public bool OpenStbFile(byte[] readBytes, string FileName)
        {
            xStubFile = new XmlDocument();
            // Add the Root node
            xRoot = xStubFile.CreateNode(XmlNodeType.Element, "StubFile", "");
            xStubFile.AppendChild(xRoot);
            XmlAttributeCollection xRootAttList = xRoot.Attributes;
            AddAttr(xRootAttList, "Name", FileName);
            return ReadOldFile(readBytes, FileName);
        }

        /// <summary>
        /// Loads the XML and extracts its background images. A new dictionary is returned through
        /// tempImages on each call, and the caller owns the images in it.
        /// </summary>
        internal bool OpenStbzFile(string fileName, out  Dictionary<string, Image> tempImages)
        {
            xStubFile = new XmlDocument();
            xStubFile.XmlResolver = null;
            xStubFile.Load(fileName);
            return ReadXML(xStubFile, out tempImages);
		}

        /// <summary>
        /// Disposes every non-null image in the field dictionary, then empties it so the same
        /// images are not disposed twice.
        /// </summary>
        internal void ClearImages()
        {
            foreach (var image in tempImages.Values)
            {
                if (image != null)
                {
                    image.Dispose();
                }
            }
            tempImages.Clear();
        }

        /// <summary>
        /// Reads Xml from xml document and passes back dictionary of images with the name attributes
        /// </summary>
        /// <param name="xStubFile"></param>
        /// <param name="dImages"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        internal static bool ReadXML(XmlDocument xStubFile, out Dictionary<string, Image> dImages)
        {
            // The dictionary is assigned before the try, so callers always receive one, even on a
            // false result. It may hold images that were added before the failure.
            dImages = new Dictionary<string, Image>();
            try
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Reading XML");
                var xRootLocal = xStubFile.DocumentElement;
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, xRootLocal.OuterXml);
                var sStrBackground = string.Empty;

                // The background data is the node after the root element. XML allows only
                // comments, processing instructions or whitespace there, and its text is itself an
                // XML document. When that node is absent or empty, no images are read and the
                // result is true.
                if (xRootLocal.NextSibling != null)
                    sStrBackground = xRootLocal.NextSibling.InnerText;
                if (!string.IsNullOrEmpty(sStrBackground))
                {

                    var pgbackgroundStub = new XmlDocument();
                    pgbackgroundStub.XmlResolver = null;
                    pgbackgroundStub.LoadXml(xRootLocal.NextSibling.InnerText);
                    var xChildback = pgbackgroundStub.DocumentElement;

                    var xPgNode = xChildback.FirstChild;
                    // Each child of the inner root is one image: base64 text of a zip archive
                    // whose first entry holds the image bytes.
                    for (; xPgNode != null; xPgNode = xPgNode.NextSibling)
                    {
                        // Children with empty text are skipped and get no dictionary entry.
                        if (!string.IsNullOrEmpty(xPgNode.InnerText))
                        {
                            var bytebase = Convert.FromBase64String(xPgNode.InnerText);
                            using (MemoryStream memBase = new MemoryStream(bytebase))
                            {
                                using (ZipFile zpBase = ZipFile.Read(memBase))
                                {
                                    using (MemoryStream msBase = new MemoryStream())
                                    {
                                        // Only entry 0 is extracted. Any further entries in the
                                        // archive are ignored.
                                        zpBase[0].Extract(msBase);

                                        var byteArr = msBase.ToArray();

                                        Image imageBck = Zalvario.GPConnNet.ImageFromByteData(byteArr);
                                        // The key is the child's Name attribute. A repeated Name
                                        // makes Dictionary.Add throw, the catch below handles it,
                                        // and the method returns false.
                                        dImages.Add(xPgNode.Attributes["Name"].Value, imageBck);
                                    }
                                }
                            }
                        }

                    }

                }
                return true;
            }
            catch (Exception ex)
            {
                // Bad base64, a bad archive or a bad inner XML document all end here.
                ElravioMain.LastErrorMessage = "This file is not a valid XML stub file " + ex.Message;
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< ReadXML ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Reads Xml from xml document within a file.
        /// </summary>
        /// <param name="FileName"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        bool ReadXML(string FileName)
        {
            try
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Reading XML");
                // Load replaces whatever xStubFile held. No StubFile root is built first, unlike
                // the text path.
                xStubFile.Load(FileName);
                // The full XML is only formatted when verbose tracing is on.
                if (ElravioMain.TraceLevelSwitch.TraceVerbose)
                {
                    XmlNode xRootLocal = xStubFile.DocumentElement;
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, xRootLocal.OuterXml);
                }
                return true;
            }
            catch (Exception ex)
            {
                ElravioMain.LastErrorMessage = "This file is not a valid XML stub file " + ex.Message;
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, string.Format(ElravioMain.appCulture, ">>>ERROR<<< ReadXML ({0}): {1}", ex.GetType(), ElravioMain.LastErrorMessage));
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
            }
            return false;
        }

		#endregion

		#region Read Subs
		/// <summary>
		/// Reads the Stub Template File
		/// </summary>
		/// <returns>Returns true until end of the file</returns>
		bool ReadLine()
		{
			// Returns false only when the cursor is already at the end. A file ending in LF
			// therefore yields no empty final line, but a blank line in the middle comes back as
			// "".
			if (FileIndex >= FileArray.Length)
				return false;
			FileLine = "";
			while (FileIndex < FileArray.Length)
			{
				// LF ends the line and is consumed. CR is dropped wherever it appears, so CRLF and
				// LF files read the same. Every other byte is cast straight to a char without
				// decoding, so byte 0xFF becomes 'ÿ', the delimiter ParseLine splits on.
				if (FileArray[FileIndex] == 0x0A)
				{
					FileIndex++;
					break;
				}
				else if ((FileArray[FileIndex] != 0x0D))
				{
                    FileLine += ((char)FileArray[FileIndex]).ToString();
					FileIndex++;
				}
				else
				{
					FileIndex++;
				}

			}
			lineNumber++;
			return true;
		}

		/// <summary>
		/// Reads the Stub Template File into a data stream to be used to create the Stub Objects
		/// </summary>
		/// <returns>Returns true if no errors</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		bool ReadOldFile(string FileName)
		{
			try
			{
                using (FileStream fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                {
                    // The whole file is read into one buffer whose size is the file length cast to
                    // int.
                    int iLen = (int)fileStream.Length;
                    // Empty files are rejected here, so the byte parser always sees at least one
                    // line.
                    if (iLen < 1)
                    {
                        ElravioMain.LastErrorMessage = "This file is empty: " + FileName;
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
                        errors.AppendLine(ElravioMain.LastErrorMessage);
                        return false;
                    }
                    byte[] readBytes = new byte[iLen];
                    fileStream.Read(readBytes, 0, iLen);
                    return ReadOldFile(readBytes, FileName);
                }
            }
			catch (Exception ex)
			{
                ElravioMain.LastErrorMessage = string.Format(ElravioMain.appCulture, "Error while reading file {0}\n{1}", FileName, ex.Message);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError,string.Format(ElravioMain.appCulture, ">>>ERROR<<< ReadOldFile({0}): {1}", ex.GetType(),ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ex.StackTrace);
				// Exceptions thrown inside the byte parser also land here, such as an index error
				// from a short header or record.
				errors.AppendLine("ValidateStub: Unexpected error: " + ex.Message);
			}
			return false;
		}

        bool ReadOldFile(byte[] readBytes, string FileName)
        {
            // Resets the cursor and line count so an instance can parse again. Neither bNoBadRecs
            // nor errors is reset.
            lineNumber = 0;
            FileIndex = 0;
            XmlAttributeCollection xRootAttList = xRoot.Attributes;
            FileArray = readBytes;
            // The first line is the version. Unless it begins with "Configurables", the method
            // returns false after adding only the Version attribute, and LastErrorMessage is not
            // set.
            ReadLine();
            if (ElravioMain.TraceLevelSwitch.TraceVerbose) Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
            string sVersion = FileLine;
            // Add a version branch
            AddAttr(xRootAttList, "Version", sVersion);
            if (sVersion.Length >= 13 && sVersion.Substring(0, 13) == "Configurables")
            {
                // read width height
                if (!ReadLine())
                {
                    ElravioMain.LastErrorMessage = "This file is incomplete: " + FileName;
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
                    errors.AppendLine(ElravioMain.LastErrorMessage);
                    return false;
                }
                if (ElravioMain.TraceLevelSwitch.TraceVerbose) Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
                // The second line is Width ÿ Height, optionally followed by Category ÿ
                // Description. For example, "600ÿ250" is padded to ["600","250","0","0"], so
                // Category and Description become "0".
                ParseLine(FileLine);
                AddAttr(xRootAttList, "Width", Bits[0]);
                AddAttr(xRootAttList, "Height", Bits[1]);
                if (Bits.Length == 2)
                {
                    Bits = AddtoStringArrayCfg2(Bits, 2, 4);
                }

                // read category description
                AddAttr(xRootAttList, "Category", Bits[2]);
                AddAttr(xRootAttList, "Description", Bits[3]);
                // Only the exact version "Configurables5" has a third header line, which holds
                // Product. Every other version gets an empty Product.
                if (sVersion == "Configurables5")
                {
                    if (!ReadLine())
                    {
                        ElravioMain.LastErrorMessage = "This file is incomplete: " + FileName;
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
                        errors.AppendLine(ElravioMain.LastErrorMessage);
                        return false;
                    }
                    if (ElravioMain.TraceLevelSwitch.TraceVerbose) Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
                    AddAttr(xRootAttList, "Product", FileLine);
                }
                else
                {
                    AddAttr(xRootAttList, "Product", "");
                }
                // Every remaining line is a record whose first field is a type code, compared as a
                // trimmed string. So " 8" matches "8", but "08" does not.
                while (ReadLine())
                {
                    if (ElravioMain.TraceLevelSwitch.TraceVerbose) Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
                    ParseLine(FileLine);

                    switch (Bits[0].Trim())
                    {
                        case "0":
                            ParseUnassignedRegion();
                            break;
                        case "1":
                            ParseReportFaceRegion();
                            break;
                        case "2":
                            ParseCheckFaceRegion();
                            break;
                        case "4":
                            ParseStaticSquare();
                            break;
                        case "8":
                            ParseStaticText();
                            break;
                        case "16":
                            ParseStaticLine();
                            break;
                        case "32":
                            ParsePicture();
                            break;
                        case "64":
                            ParseVarDate();
                            break;
                        case "128":
                            ParseSingleLine();
                            break;
                        case "256":
                            ParseMultiText();
                            break;
                        case "257":
                            ParseMultiTextReverse();
                            break;
                        case "512":
                            ParseMultiNumeric();
                            break;
                        case "999":
                            ParseOverflow();
                            break;
                        case "1024":
                            ParseMICR();
                            break;
                        case "2048":
                            ParseDynBmp();
                            break;
                        case "4096":
                            ParseMultiCurrency();
                            break;
                        case "8192":
                            ParseMultiDate();
                            break;
                        case "16384":
                            ParseSignatureLine();
                            break;
                        case "32768":
                            ParseSingleCurrency();
                            break;
                        // Unknown codes, including blank lines where Bits[0] is "", are logged and
                        // skipped. Reading continues, but the final result becomes false.
                        default:
                            Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: Unknown field type: " + FileLine);
                            errors.AppendLine("Unknown field type: " + Bits[0].Trim());
                            if (bNoBadRecs)
                            {
                                ElravioMain.LastErrorMessage = "This file contains some invalid records: " + FileName;
                                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
                                bNoBadRecs = false;
                            }
                            break;
                    }
                }
                // True only when no record was unknown or failed CheckBits, counting everything
                // this instance has read.
                return bNoBadRecs;
            }
            return false;
        }
		#endregion
		#region Parse Subs
		/// <summary>
		/// Parses the lines read from the Stub Template File based on the delimiter ÿ
		/// </summary>
		/// <returns> Returns true</returns>
		bool ParseLine(string Line)
		{
			// Split keeps empty fields. "aÿÿb" gives three fields, and a line with no delimiter
			// gives one.
			Bits = Line.Split(new char[] { 'ÿ' });
			return true;
		}

		/// <summary>
		/// Creates XMLNode to be displayed on the Preview and Stub Edit screen in the Print Editor.
		/// </summary>
		void AddAttr(XmlAttributeCollection mAttList, string name, string value)
		{
			// Attributes are created by xStubFile, so the target collection must belong to a node
			// of that same document.
			XmlAttribute xAtt = xStubFile.CreateAttribute(name);
			xAtt.Value = value;
			mAttList.Append(xAtt);
		}

		/// <summary>
		/// Assigns the location of the XMLNode
		/// </summary>
		/// <returns>Returns XMLNode with location</returns>
		XmlNode ParseBase(XmlNode Parent, string NodeType, string Type)
		{
			// Reads Bits[1] as Name, Bits[3] to Bits[6] as coordinates, and Bits[7] and Bits[8] as
			// flags. Bits[2] is not used, and callers must have confirmed at least 9 fields.
			XmlNode xNode = xStubFile.CreateNode(XmlNodeType.Element, NodeType, "");
			Parent.AppendChild(xNode);
			xAttList = xNode.Attributes;
			AddAttr(xAttList, "Type", Type);
			AddAttr(xAttList, "Name", Bits[1]);
			// Fields 4 and 6 are negated. Height = Bits[4] − Bits[6] and Width = Bits[5] − Bits[3],
			// both floored at 0. Top = −Bits[4] + 19 and Left = Bits[3] + 25. Example: 10, −20,
			// 110, −60 gives Top 39, Left 35, Height 40, Width 100.
			int iLeft = ElravioMain.IntParse(Bits[3]);
			int iTop = -ElravioMain.IntParse(Bits[4]);
			int iRight = ElravioMain.IntParse(Bits[5]);
			int iBottom = -ElravioMain.IntParse(Bits[6]);

			// adjusts the placement of the XMLNode
			iBottom -= iTop;
			if (iBottom < 0)
			{
				iBottom = 0;
			}
			iRight -= iLeft;
			if (iRight < 0)
			{
				iRight = 0;
			}
			iTop = iTop + 19;
			iLeft = iLeft + 25;
			// Boxes get one extra unit in each size, so the example above as a Box would be 40+1
			// high and 100+1 wide.
			if (Type == "Box")
			{
				iBottom++;
				iRight++;
			}
			AddAttr(xAttList, "Top", iTop.ToString(ElravioMain.appCulture));
			AddAttr(xAttList, "Left", iLeft.ToString(ElravioMain.appCulture));
			AddAttr(xAttList, "Height", iBottom.ToString(ElravioMain.appCulture));
			AddAttr(xAttList, "Width", iRight.ToString(ElravioMain.appCulture));
			AddAttr(xAttList, "LockFlag", Bits[7]);
			AddAttr(xAttList, "OutlineFlag", Bits[8]);
			return xNode;
		}
		
		/// <summary>
		/// Adds attributes to ParseBase
		/// </summary>
		/// <returns>Returns XMLNode with attributes</returns>
		void ParseText()
		{
			// Reads Bits[9] to Bits[13], so the caller must have confirmed at least 14 fields.
			AddAttr(xAttList, "WhiteOnBlack", Bits[9]);
			// Check if font name is valid
			if (Bits[0].Trim().Length == 0 || IsNumeric(Bits[10]))
			{
				AddAttr(xAttList, "FontName", "Tahoma");
			}
			else
			{
				AddAttr(xAttList, "FontName", Bits[10]);
			}
			// check if font size is valid
			if (Bits[11].Trim().Length == 0 || (IsNumeric(Bits[11]) && Convert.ToInt32(Bits[11].Trim(), ElravioMain.appCulture) <= 0))
			{
				AddAttr(xAttList, "FontSize", "8");
			}
			else
			{
				AddAttr(xAttList, "FontSize", Bits[11]);
			}
			ParseAlign();
			ParseFontStyle();
		}
		/// <summary>
		/// Checks if value is string for font name
		/// </summary>
		/// <returns>Returns if value is valid</returns>
		static bool IsNumeric(string value)
		{
			// Only digits pass, so a sign or decimal point gives false. Empty or whitespace-only
			// input has no characters left after Trim and returns true.
			char[] chArray = value.Trim().ToCharArray();
			foreach (char ch in chArray)
			{
				if (!Char.IsDigit(ch))
					return false;
			}
			return true;
		}
		/// <summary>
		/// Adds max width to ParseText
		/// </summary>
		/// <returns>Returns ParseText</returns>
		void ParseMaxWidth()
		{
			// MaxWidth comes from Bits[14], so these records need at least 15 fields.
			ParseText();
			AddAttr(xAttList, "MaxWidth", Bits[14]);
		}
		
		/// <summary>
		/// Changes the numeric value of the Date Format to a dateformat string an saves it as an attribute
		/// </summary>
		void ParseDateFormat()
		{
			string sDateFormat;
			// The Bits[14] code is compared as an exact string. Unknown codes fall back to
			// MM/DD/YYYY, the same as "0", and the stored value is the display pattern shown here.
			switch (Bits[14])
			{
				case "0":
					sDateFormat = "MM/DD/YYYY";
					break;
				case "1":
					sDateFormat = "DD/MM/YYYY";
					break;
				case "2":
					sDateFormat = "January 1, 2000";
					break;
				case "4":
					sDateFormat = "Jan 1, 2000";
					break;
				case "8":
					sDateFormat = "MMDDYYYY";
					break;
				case "16":
					sDateFormat = "DDMMYYYY";
					break;
				case "32":
					sDateFormat = "YYYYMMDD";
					break;
				case "101":
					sDateFormat = "MM/DD/YY";
					break;
				case "102":
					sDateFormat = "MMDDYY";
					break;
				case "103":
					sDateFormat = "1 January, 2000";
					break;
				case "104":
					sDateFormat = "1 Jan, 2000";
					break;
				case "105":
					sDateFormat = "DD/MM/YY";
					break;
				case "106":
					sDateFormat = "DDMMYY";
					break;
				case "107":
					sDateFormat = "YYYY/MM/DD";
					break;
				case "108":
					sDateFormat = "YY/MM/DD";
					break;
				case "109":
					sDateFormat = "YYMMDD";
					break;
				case "110":
					sDateFormat = "Jan-1-2000";
					break;
				case "111":
					sDateFormat = "MM-DD-YYYY";
					break;
				case "112":
					sDateFormat = "MM-DD-YY";
					break;
				case "113":
					sDateFormat = "1-Jan-2000";
					break;
				case "114":
					sDateFormat = "DD-MM-YYYY";
					break;
				case "115":
					sDateFormat = "DD-MM-YY";
					break;
				case "116":
					sDateFormat = "YYYY-MM-DD";
					break;
				case "117":
					sDateFormat = "YY-MM-DD";
					break;
				case "118":
					sDateFormat = "Jan.1.2000";
					break;
				case "119":
					sDateFormat = "MM.DD.YYYY";
					break;
				case "120":
					sDateFormat = "MM.DD.YY";
					break;
				case "121":
					sDateFormat = "1.Jan.2000";
					break;
				case "122":
					sDateFormat = "DD.MM.YYYY";
					break;
				case "123":
					sDateFormat = "DD.MM.YY";
					break;
				case "124":
					sDateFormat = "YYYY.MM.DD";
					break;
				case "125":
					sDateFormat = "YY.MM.DD";
					break;
				default:
					sDateFormat = "MM/DD/YYYY";
					break;
			}
			AddAttr(xAttList, "DateFormat", sDateFormat);
		}
	
		/// <summary>
		/// Changes the numeric value of the Text Alignment to a text alignment string an saves it as an attribute
		/// </summary>
		void ParseAlign()
		{
			string sAlignment;
			// Bits[12] holds 1, 2 or 4. Any other value, including "0", gives Left.
			switch (Bits[12])
			{
				case "1":
					sAlignment = "Left";
					break;
				case "2":
					sAlignment = "Center";
					break;
				case "4":
					sAlignment = "Right";
					break;
				default:
					sAlignment = "Left";
					break;
			}
			AddAttr(xAttList, "Align", sAlignment);
		}
	
		/// <summary>
		/// Checks for the numeric value of the Font Style to a text Font Style string an saves it as an attribute
		/// </summary>
		void ParseFontStyle()
		{
			int iFontStyle;
			string sFontStyle;
			// Bits[13] is a bit mask, and each matching bit adds its name, so 3 gives
			// "Bold Italic " and 12 gives "Underline Strikeout ". 0 gives "Regular ", and a value
			// such as 16 with none of the low four bits set gives "". The trailing space is stored.
			iFontStyle = ElravioMain.IntParse(Bits[13]);
            if (iFontStyle == 0)
                sFontStyle = "Regular ";
            else
                sFontStyle = "";
			if ((iFontStyle & 1) == 1)
			{
				sFontStyle += "Bold ";
			}
			if ((iFontStyle & 2) == 2)
			{
				sFontStyle += "Italic ";
			}
			if ((iFontStyle & 4) == 4)
			{
				sFontStyle += "Underline ";
			}
			if ((iFontStyle & 8) == 8)
			{
				sFontStyle += "Strikeout ";
			}
			AddAttr(xAttList, "FontStyle", sFontStyle);
		}
		
		/// <summary>
		/// Checks if Bits is equal to the number of parameters for Stub Regions and Fields
		/// </summary>
		public bool CheckBits(int iSize, string recordType)
		{
			// GetUpperBound(0) is Length − 1, so iSize is the highest index expected.
			// CheckBits(13) therefore requires exactly 14 fields.
			if (Bits.GetUpperBound(0) != iSize)
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< CheckBits: Record is not complete: " + FileLine);
				errors.AppendLine(string.Format(ElravioMain.appCulture, "Error on line {0}: {1} parameter index {2} doesn't match expected.{3}Fileline: {4}", 
                    lineNumber, recordType, Bits.Length, System.Environment.NewLine, FileLine));
				if (bNoBadRecs)
				{
					ElravioMain.LastErrorMessage = "This file contains some invalid records. Some fields were skipped";
					Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< CheckBits: " + ElravioMain.LastErrorMessage);
					bNoBadRecs = false;
				}
				// Callers skip a failing record entirely and create no node for it.
				return false;
			}
			return true;
		}
		#endregion

		#region Parse Regions
		/// <summary>
		/// Creates a "Region" node and calls the ParseBase Sub to append to its node
		/// </summary>
		public void ParseUnassignedRegion()
		{
			// Region records need 9 fields, and a valid one becomes the parent for the fields that
			// follow. When the check fails, xRegion keeps pointing at the earlier region, so later
			// fields attach there.
			if (CheckBits(8, "Unassigned"))
			{
				xRegion = ParseBase(xRoot, "Region", "Unassigned");
			}
		}
		
		/// <summary>
		/// Creates a "Region" node and calls the ParseBase Sub to append to its node
		/// </summary>
		public void ParseCheckFaceRegion()
		{
			if (CheckBits(8, "Check Region")) 
			{
				xRegion = ParseBase(xRoot, "Region", "Check Region");
			}
		}

		/// <summary>
		/// Creates a "Region" node and calls the ParseBase Sub to append to its node
		/// </summary>
		public void ParseReportFaceRegion()
		{
			if (CheckBits(8, "Stub Region")) 
			{
				xRegion = ParseBase(xRoot, "Region", "Stub Region");
			}
		}
		#endregion

		#region Parse Fields
		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseText Sub.
		/// </summary>
		public void ParseStaticText()
		{
			// A 13-field label whose Bits[9] is not all digits lacks the WhiteOnBlack value. Cfg1
			// inserts "0" at index 9 and shifts the font name and later fields up by one, giving
			// the 14 fields ParseText reads.
			if (Bits.Length == 13 && !IsNumeric(Bits[9]))
			{
				Bits = AddtoStringArrayCfg1(Bits, 13, 14);
			}
			if (CheckBits(13, "Label"))
			{
				ParseBase(xRegion, "Field", "Label");
				ParseText();
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase Sub.
		/// </summary>
		public void ParseStaticSquare()
		{
			if (CheckBits(9, "Box"))
			{
				ParseBase(xRegion, "Field", "Box");
				// Bits[9] is copied without validation.
				AddAttr(xAttList, "LineStyle", Bits[9]);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase Sub.
		/// </summary>
		public void ParseStaticLine()
		{
			if (CheckBits(9, "Line"))
			{
				ParseBase(xRegion, "Field", "Line");
				AddAttr(xAttList, "LineStyle", Bits[9]);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseText Sub.
		/// </summary>
		public void ParseOverflow()
		{
			if (CheckBits(14, "Overflow"))
			{
				ParseBase(xRegion, "Field", "Overflow");
				ParseText();
				string sOverflow;
				// Codes 1 to 8 in Bits[14] map to page sets. Any other value falls back to the
				// same text as code 1.
				switch (Bits[14])
				{
					case "1":
						sOverflow = "First and Middle Pages";
						break;
					case "2":
						sOverflow = "First Page";
						break;
					case "3":
						sOverflow = "Middle Page";
						break;
					case "4":
						sOverflow = "Last Page";
						break;
					case "5":
						sOverflow = "Middle and Last Pages";
						break;
					case "6":
						sOverflow = "First and Last Pages";
						break;
					case "7":
						sOverflow = "Only One Page";
						break;
					case "8":
						sOverflow = "Every Page";
						break;
					default:
						sOverflow = "First and Middle Pages";
						break;
				}
				AddAttr(xAttList, "Overflow", sOverflow);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase Sub.
		/// </summary>
		public void ParseSignatureLine()
		{
			if (CheckBits(9, "Signature Line"))
			{
				ParseBase(xRegion, "Field", "Signature Line");
				AddAttr(xAttList, "LineStyle", Bits[9]);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase Sub.
		/// </summary>
		public void ParsePicture()
		{
			if (CheckBits(8, "Picture"))
			{
				ParseBase(xRegion, "Field", "Picture");
				// FilePath repeats the Name value taken from Bits[1].
				AddAttr(xAttList, "FilePath", Bits[1]);
			}
		}
	
		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase Sub.
		/// </summary>
		public void ParseDynBmp()
		{
			if (CheckBits(9, "Dynamic Picture"))
			{
				// Checks for a 10-field record, but writes the Type attribute as "Picture Field".
				// The path comes from Bits[9].
				ParseBase(xRegion, "Field", "Picture Field");
				AddAttr(xAttList, "FilePath", Bits[9]);
			}
		}
	
		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase Sub.
		/// </summary>
		public void ParseMICR()
		{
			// A 9-field MICR record is padded to 11 fields, so XOffset and YOffset become "0".
			if (Bits.Length == 9)
			{
				Bits = AddtoStringArrayCfg2(Bits, 9, 11);
			}
			if (CheckBits(10, "MICR Line"))
			{
				ParseBase(xRegion, "Field", "MICR Line");
				AddAttr(xAttList, "XOffset", Bits[9]);
				AddAttr(xAttList, "YOffset", Bits[10]);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseMaxWidth Sub.
		/// </summary>
		public void ParseSingleLine()
		{
			// A 14-field record whose Bits[9] is not all digits gets "0" inserted as WhiteOnBlack,
			// giving the 15 fields that ParseMaxWidth reads.
			if (Bits.Length == 14 && !IsNumeric(Bits[9]))
			{
				Bits = AddtoStringArrayCfg1(Bits, 14, 15);
			}
			if (CheckBits(14, "Single Text"))
			{
				ParseBase(xRegion, "Field", "Single Text");
				ParseMaxWidth();
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseMaxWidth Sub.
		/// </summary>
		public void ParseSingleCurrency()
		{
			// Two short forms are accepted. With 14 fields and a non-digit Bits[9], "0" is
			// inserted at index 9, and NoCurrency and HideWhenEmpty are padded with "0". With 16
			// fields, only HideWhenEmpty is missing. Both end with 17 fields.
			if (Bits.Length == 14 && !IsNumeric(Bits[9]))
			{
				Bits = AddtoStringArrayCfg1(Bits, 14, 17);
			}
			else if (Bits.Length == 16)
			{
				Bits = AddtoStringArrayCfg2(Bits, 16, 17);
			}
			if (CheckBits(16, "Single Currency"))
			{
				ParseBase(xRegion, "Field", "Single Currency");
				ParseMaxWidth();
				AddAttr(xAttList, "NoCurrency", Bits[15]);
				AddAttr(xAttList, "HideWhenEmpty", Bits[16]);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase, ParseText and ParseDateFormat Sub.
		/// </summary>
		public void ParseVarDate()
		{
			if (Bits.Length == 14 && !IsNumeric(Bits[9]))
			{
				Bits = AddtoStringArrayCfg1(Bits, 14, 15);
			}
			// After the insert, the date code that was in Bits[13] moves to Bits[14]. For example,
			// a code of "116" there gives YYYY-MM-DD.
			if (CheckBits(14, "Single Date"))
			{
				ParseBase(xRegion, "Field", "Single Date");
				ParseText();
				ParseDateFormat();
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseMaxWidth Sub.
		/// </summary>
		public void ParseMultiText()
		{
			if (Bits.Length == 14 && !IsNumeric(Bits[9]))
			{
				Bits = AddtoStringArrayCfg1(Bits, 14, 15);
			}
			if (CheckBits(14, "Multi Text"))
			{
				ParseBase(xRegion, "Field", "Multi Text");
				ParseMaxWidth();
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseMaxWidth Sub.
		/// </summary>
		public void ParseMultiTextReverse()
		{
			// Applies the same WhiteOnBlack insertion as ParseMultiText, then builds a Multi Text
			// Reverse field.
			if (Bits.Length == 14 && !IsNumeric(Bits[9]))
			{
				Bits = AddtoStringArrayCfg1(Bits, 14, 15);
			}
			if (CheckBits(14, "Multi Text Reverse"))
			{
				ParseBase(xRegion, "Field", "Multi Text Reverse");
				ParseMaxWidth();
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseMaxWidth Sub.
		/// </summary>
		public void ParseMultiNumeric()
		{
			// A 16-field record gets HideWhenEmpty "0". Total comes from Bits[15].
			if (Bits.Length == 16)
			{
				Bits = AddtoStringArrayCfg2(Bits, 16, 17);
			}
			if (CheckBits(16, "Multi Numeric"))
			{
				ParseBase(xRegion, "Field", "Multi Numeric");
				ParseMaxWidth();
				AddAttr(xAttList, "Total", Bits[15]);
				AddAttr(xAttList, "HideWhenEmpty", Bits[16]);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase and ParseMaxWidth Sub.
		/// </summary>
		public void ParseMultiCurrency()
		{
			// With 15 fields and a non-digit Bits[9], "0" is inserted at index 9 and Total,
			// NoCurrency and HideWhenEmpty are padded with "0". With 17 fields, only HideWhenEmpty
			// is padded. Both end with 18 fields.
			if (Bits.Length == 15 && !IsNumeric(Bits[9]))
			{
				Bits = AddtoStringArrayCfg1(Bits, 15, 18);
			}
			else if (Bits.Length == 17)
			{
				Bits = AddtoStringArrayCfg2(Bits, 17, 18);
			}
			if (CheckBits(17, "Multi Currency"))
			{
				ParseBase(xRegion, "Field", "Multi Currency");
				ParseMaxWidth();
				AddAttr(xAttList, "Total", Bits[15]);
				AddAttr(xAttList, "NoCurrency", Bits[16]);
				AddAttr(xAttList, "HideWhenEmpty", Bits[17]);
			}
		}

		/// <summary>
		/// Creates a "Field" node, appends to its appropriate Region node, and calls the ParseBase, ParseText and ParseDateFormat Sub.
		/// </summary>
		public void ParseMultiDate()
		{
			// No padding is applied here, so the record must have exactly 15 fields.
			if (CheckBits(14, "Multi Date"))
			{
				ParseBase(xRegion, "Field", "Multi Date");
				ParseText();
				ParseDateFormat();
			}
		}
		#endregion
        
		/// <summary>
		/// Copies indexes 0 to 8, puts "0" at index 9, shifts the rest up one, then fills any
		/// remaining slots with "0". For example, 14 to 17 moves indexes 9–13 to 10–14 and sets 15
		/// and 16 to "0". The loop starts at currentArraySize + 1 because the shifted fields end at
		/// index currentArraySize.
		/// </summary>
		private static string[] AddtoStringArrayCfg1(string[] copyArray, int currentArraySize, int newArraySize)
        {
            string[] returnArray = new string[newArraySize];
            Array.Copy(copyArray, returnArray, 9);
            returnArray[9] = "0";
            Array.Copy(copyArray, 9, returnArray, 10, currentArraySize - 9);
            for (int index = currentArraySize + 1; index <= newArraySize - 1; ++index)
                returnArray[index] = "0";
            return returnArray;
        }

		/// <summary>
		/// Copies the fields unchanged and fills the new tail with "0". For example, 16 to 17 adds
		/// a single "0" at index 16.
		/// </summary>
		private static string[] AddtoStringArrayCfg2(string[] copyArray, int currentArraySize, int newArraySize)
		{
			string[] returnArray = new string[newArraySize];
			Array.Copy(copyArray, returnArray, currentArraySize);
			for (int index = currentArraySize; index <= newArraySize - 1; ++index)
			{
				returnArray[index] = "0";
			}
			return returnArray;
		}
	}
}
