/*
 * Converts a stub layout into an XmlDocument in one of two ways: it loads an XML stub file as it
 * is, or it builds StubFile, Region and Field elements from a line-based .stb file. For the line
 * format, OpenFile or OpenStbFile creates the StubFile root, and ReadOldFile then walks the bytes
 * with ReadLine. Each line is split on the 0xFF character by ParseLine and dispatched on its type
 * code to a Parse method. Those methods share state: Bits holds the current record, xRegion the
 * latest region element, and xAttList the attributes of the element ParseBase created last, which
 * later AddAttr calls fill. Short records are padded first, and records of the wrong size or
 * unknown type are skipped, noted in errors, and make the read report false.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using Ionic.Zip;
using Zalvario;

namespace IxriZa
{
	/// <summary>
	/// Summary description for StubFile.
	/// </summary>
	internal class ReadStubFile
	{
		/// <summary>
		/// Each open method replaces this document, so AddAttr and ParseBase can only run after one
		/// of them has created it.
		/// </summary>
		public XmlDocument xStubFile;
		private XmlNode xRoot, xRegion;
		private string FileLine;
		/// <summary>
		/// FileArray, FileIndex and FileLine form the read cursor that ReadLine advances;
		/// lineNumber counts the lines read and appears in error messages.
		/// </summary>
		private byte[] FileArray;
		private int FileIndex;
        internal int lineNumber;
        private string[] Bits;
		private XmlAttributeCollection xAttList;

        internal Dictionary<string, Image> tempImages = new Dictionary<string, Image>();
		
		/// <summary>
		/// Gathers one line per problem found, while ElravioMain.LastErrorMessage keeps only the
		/// latest message.
		/// </summary>
		internal StringBuilder errors = new StringBuilder();

		/// <summary>
		/// Starts true and is cleared by the first skipped record; nothing in this class sets it
		/// back, so it stays false for later reads on the same instance.
		/// </summary>
		private bool bNoBadRecs = true;
        #region file read open
        /// <summary>
		/// Open StubFile.
		/// </summary>
		public bool OpenFile(string FileName)
		{
			if(File.Exists(FileName))
			{
				if (ElravioMain.TraceLevelSwitch.TraceVerbose) ElravioMain.MarkTrace();
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Reading StubFile: " + FileName);
		
				xStubFile = new XmlDocument();
				//Create root node
				int index = FileName.LastIndexOf(".", ElravioMain.appStringComparison);
				string sExt = FileName.Substring(index+1);
				sExt = sExt.ToLower(ElravioMain.appCulture);
				if(sExt == "stb")
				{
					// Only the line format builds its root here; ReadOldFile then adds Version,
					// Width, Height and the other attributes to xRoot.
					xRoot = xStubFile.CreateNode(XmlNodeType.Element, "StubFile", "");
					xStubFile.AppendChild(xRoot);
					XmlAttributeCollection xRootAttList = xRoot.Attributes;
					AddAttr(xRootAttList, "Name", FileName);
					if(!ReadOldFile(FileName))
						return false;
				}
				else if(sExt == "stbx" || sExt == "stbz")
				{
					// XML stubs are loaded as they are; this path does not decode embedded images.
					if(!ReadXML(FileName))
						return false;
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
			else
			{
				ElravioMain.LastErrorMessage = "File does not exist: " + FileName;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< OpenFile: " + ElravioMain.LastErrorMessage);
				return false;
			}
		}
		
		// Open StbFile
		public bool OpenStbFile(byte[] readBytes, string FileName)
		{
			// Same as the .stb branch of OpenFile, but for bytes already in memory, and with no
			// existence or extension check.
			xStubFile = new XmlDocument();
			//Create root node
			xRoot = xStubFile.CreateNode(XmlNodeType.Element, "StubFile", "");
			xStubFile.AppendChild(xRoot);
			XmlAttributeCollection xRootAttList = xRoot.Attributes;
			AddAttr(xRootAttList, "Name", FileName);
			return ReadOldFile(readBytes, FileName);
		}
		#endregion

		#region stbx read open
		/// <summary>
		/// The out parameter has the same name as the field and hides it here, so the decoded
		/// images go to the caller's variable.
		/// </summary>
		internal bool OpenStbzFile(string fileName, out Dictionary<string, Image> tempImages)
		{
			xStubFile = new XmlDocument();
			xStubFile.Load(fileName);
			
			return ReadXML(xStubFile, out tempImages);
		}

		internal void ClearImages()
		{
			// Null entries are skipped; a disposed image must not be drawn after this call.
			foreach(Image image in tempImages.Values)
			{
				if(image != null)
				{
					image.Dispose();
				}
			}
			tempImages.Clear();
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		internal static bool ReadXML(XmlDocument xStubFile, out Dictionary<string, Image> dImages)
		{
			// Assigned before the try, so on failure the caller still gets the images decoded
			// before the error.
			dImages = new Dictionary<string, Image>();
			
			try
			{
				XmlNode xNode;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Reading XML");
				xNode = xStubFile.DocumentElement;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, xNode.OuterXml);
				string binaryData = string.Empty;
				
				// The image payload is the node after the root element. A well-formed document
				// allows no second element there, so it is a non-element node such as a comment,
				// and its text is parsed as a separate XML document.
				if(xNode.NextSibling != null)
					binaryData = xNode.NextSibling.InnerText;
				
				if(!string.IsNullOrEmpty(binaryData))
				{
					XmlDocument xDoc1 = new XmlDocument();
					xDoc1.LoadXml(xNode.NextSibling.InnerText);
					XmlNode xNode1 = xDoc1.DocumentElement;
					XmlNode xNode2 = xNode1.FirstChild;
					// Each child of that document's root is one image: its text is base64 of a zip
					// whose first entry holds the image bytes, and its Name attribute becomes the
					// dictionary key.
					while(xNode2 != null)
					{
						// Children with empty text are skipped and add no key.
						if(!string.IsNullOrEmpty(xNode2.InnerText))
						{
							Byte[] dataByte = Convert.FromBase64String(xNode2.InnerText);
							
							using(MemoryStream src = new MemoryStream(dataByte))
							{
								using(ZipFile zip = ZipFile.Read(src))
								{
									using(MemoryStream dest = new MemoryStream())
									{
										zip[0].Extract(dest);
										Byte[] img = dest.ToArray();
										Image dImage = Zalvario.GPConnNet.ImageFromByteData(img);
										// A repeated Name makes Add throw, and the catch below
										// turns that into a false return.
										dImages.Add(xNode2.Attributes["Name"].Value, dImage);
									}
								}
							}
						}						
						xNode2 = xNode2.NextSibling;
					}
				}
		
				return true;
			}
			catch(Exception e)
			{
				// Bad base64, a bad zip, a missing Name attribute or malformed XML all end here
				// with a false return.
				ElravioMain.LastErrorMessage = "This file is not a valid XML stub file " + e.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, 
					string.Format(ElravioMain.appCulture, ">>>ERROR<<< ReadXML ({0}): {1}", e.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, e.StackTrace);
				return false;
			}
		}

		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private bool ReadXML(string FileName)
		{
			try
			{
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceInfo, "Reading XML");
				// Only loads the file into xStubFile; the root's outer XML is traced at verbose
				// level.
				xStubFile.Load(FileName);
				if (ElravioMain.TraceLevelSwitch.TraceVerbose)
				{
					XmlNode xNode1 = xStubFile.DocumentElement;
					Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, xNode1.OuterXml);
				}

				return true;
			}
			catch(Exception e)
			{
				ElravioMain.LastErrorMessage = "This file is not a valid XML stub file " + e.Message;
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, 
					string.Format(ElravioMain.appCulture, ">>>ERROR<<< ReadXML ({0}): {1}", e.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, e.StackTrace);
				return false;
			}
		}
        #endregion

        #region Read file
        private bool ReadLine()
		{
			if(FileIndex >= FileArray.Length)
				return false;

			FileLine = "";
			while(FileIndex < FileArray.Length)
			{
				if(FileArray[FileIndex] == 0x0A)
				{
					FileIndex++;
			 		break;
				}
				else
					if(FileArray[FileIndex] == 0x0D)
				{
					FileIndex++;
				}
				else
				{
					FileLine += ((char)FileArray[FileIndex]).ToString();
					FileIndex++;
				}
			}
            lineNumber++;
            return true;
		}
		
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
		private bool ReadOldFile(string FileName)
		{
			try
			{
                using (FileStream fileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read))
                {
                    // The whole file is read into one buffer sized from its length.
                    int FileLen = (int)fileStream.Length;
                    // An empty file is reported in errors and stops the read before any parsing.
                    if (FileLen < 1)
                    {
                        ElravioMain.LastErrorMessage = "This file is empty: " + FileName;
                        Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
                        errors.AppendLine(ElravioMain.LastErrorMessage);
                        return false;
                    }
                    byte[] readBytes = new byte[FileLen];
                    fileStream.Read(readBytes, 0, FileLen);
                    return ReadOldFile(readBytes, FileName);
                }
			}
			catch(Exception e)
			{
				ElravioMain.LastErrorMessage = string.Format(ElravioMain.appCulture, 
					"Error while reading file {0}\n{1}", FileName, e.Message);
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, 
					string.Format(ElravioMain.appCulture, ">>>ERROR<<< ReadOldFile({0}): {1}", e.GetType(), ElravioMain.LastErrorMessage));
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, e.StackTrace);
				errors.AppendLine("ValidateStub: Unexpected error: " + e.Message);
			}
			return false;
		}

		
		private bool ReadOldFile(byte[] readBytes, string FileName)
		{
            // Resets the cursor and line counter so each call parses from the first byte.
            lineNumber = 0; 
			FileIndex = 0;
			XmlAttributeCollection xRootAttList = xRoot.Attributes;

			FileArray = readBytes;

			ReadLine();
			if(ElravioMain.TraceLevelSwitch.TraceVerbose) 
				Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
			
			// The first line is the version string and is stored as-is in the Version attribute.
			string Version = FileLine;
			AddAttr(xRootAttList, "Version", Version);

			// Only versions starting with "Configurables" are parsed; any other first line returns
			// false without adding to errors.
			if((Version.Length >= 13) && (Version.Substring(0, 13) == "Configurables"))
			{
				if(!ReadLine())
				{
					ElravioMain.LastErrorMessage = "This file is incomplete: " + FileName;
					Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
					errors.AppendLine(ElravioMain.LastErrorMessage);
					return false;
				}

				if(ElravioMain.TraceLevelSwitch.TraceVerbose) Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
				// The second line holds width and height, then an optional category and
				// description.
				ParseLine(FileLine);
				AddAttr(xRootAttList, "Width", Bits[0]);
				AddAttr(xRootAttList, "Height", Bits[1]);
				if(Bits.Length == 2)
				{
					// A two-item line becomes, for example, ["850", "1100", "0", "0"], so Category
					// and Description are "0".
					Bits = AddtoStringArrayCfg2(Bits, 2, 4);
				}
				AddAttr(xRootAttList, "Category", Bits[2]);
				AddAttr(xRootAttList, "Description", Bits[3]);
				
				// Only Configurables5 carries a Product line; other versions get an empty Product.
				if(Version == "Configurables5")
				{
					if(!ReadLine())
					{
						ElravioMain.LastErrorMessage = "This file is incomplete: " + FileName;
						Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
						errors.AppendLine(ElravioMain.LastErrorMessage);
						return false;
					}
					if(ElravioMain.TraceLevelSwitch.TraceVerbose) Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
					AddAttr(xRootAttList, "Product", FileLine);
				}
				else
				{
					AddAttr(xRootAttList, "Product", "");
				}
				
				// Each remaining line is one record whose first item is a type code. An unknown
				// code is logged and skipped, and reading continues with the next line.
				while(ReadLine())
				{
					if(ElravioMain.TraceLevelSwitch.TraceVerbose) Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceVerbose, FileLine);
					ParseLine(FileLine);

					switch(Bits[0].Trim())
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
						case "16384":	// ADDS stub only
							ParseSignatureLine();
							break;
						case "32768":
							ParseSingleCurrency();
							break;
						default:
							Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: Unknown field type: " + FileLine);
                            errors.AppendLine("Unknown field type: " + Bits[0].Trim());
							if(bNoBadRecs)
							{
								ElravioMain.LastErrorMessage = "This file contains some invalid records: " + FileName;
								Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ReadOldFile: " + ElravioMain.LastErrorMessage);
								bNoBadRecs = false;
							}
							break;
					}
				}
				// False if any record was skipped, even though every valid record was converted.
				return bNoBadRecs;
			}
			else
				return false;
		}
        #endregion
		
		private bool ParseLine(string Line)
		{
			Bits = Line.Split(new char[] {'\u00FF'});
			return true;
		}

		
		private void AddAttr(XmlAttributeCollection mAttList, string name, string value)
		{
			XmlAttribute xAtt = xStubFile.CreateAttribute(name);
			xAtt.Value = value;
			mAttList.Append(xAtt);
		}

		/// <summary>
		/// Creates the element, appends it to Parent and points xAttList at its attributes, so
		/// every later AddAttr in the calling Parse method writes to this element.
		/// </summary>
		private XmlNode ParseBase(XmlNode Parent, string NodeType, string Type)
		{
			XmlNode xNode = xStubFile.CreateNode(XmlNodeType.Element, NodeType, "");
			Parent.AppendChild(xNode);													 
			xAttList = xNode.Attributes;

			AddAttr(xAttList, "Type", Type);
			AddAttr(xAttList, "Name", Bits[1]);

			// Bits[3] to Bits[6] are left, top, right and bottom, with top and bottom negated.
			// Height is bottom minus top and width is right minus left, each floored at 0; then 19
			// is added to Top and 25 to Left. Example: 10, -20, 110, -70 give Top 39, Left 35,
			// Height 50 and Width 100, and a Box gets 51 and 101.
			int Left = ElravioMain.IntParse(Bits[3]);
			int Top = -ElravioMain.IntParse(Bits[4]);
			int Right = ElravioMain.IntParse(Bits[5]);
			int Bottom = -ElravioMain.IntParse(Bits[6]);

			Bottom = Bottom - Top;

			if(Bottom < 0)
				Bottom = 0;
				

			Right = Right - Left;

			if(Right < 0)
				Right = 0;

			Top = Top + 19;
			Left = Left + 25;

			if(Type == "Box")
			{
				Bottom++;
				Right++;
			}
			AddAttr(xAttList, "Top", Top.ToString(ElravioMain.appCulture));
			AddAttr(xAttList, "Left", Left.ToString(ElravioMain.appCulture));
			AddAttr(xAttList, "Height", Bottom.ToString(ElravioMain.appCulture));
			AddAttr(xAttList, "Width", Right.ToString(ElravioMain.appCulture));

			// Both flags are copied as the raw strings of Bits[7] and Bits[8].
			AddAttr(xAttList, "LockFlag", Bits[7]);
			AddAttr(xAttList, "OutlineFlag", Bits[8]);

			return xNode;
		}
		
		/// <summary>
		/// Reads Bits[9] to Bits[13], so the record needs at least 14 items, and ParseBase must
		/// already have made the element it writes to.
		/// </summary>
		private void ParseText()
		{
			AddAttr(xAttList, "WhiteOnBlack", Bits[9]);
			// Tahoma is used when Bits[10] is blank or all digits, or when Bits[0] is blank;
			// otherwise Bits[10] is the font name.
			if((Bits[0].Trim().Length == 0) || IsNumeric(Bits[10]))
			{
				AddAttr(xAttList, "FontName", "Tahoma");
			}
			else
			{
				AddAttr(xAttList, "FontName", Bits[10]);
			}
            // FontSize falls back to 8 when Bits[11] is blank or all digits with a value of 0. Any
            // other text, even "-5", which IsNumeric rejects, is copied unchanged. Example: "" or
            // "0" gives 8, and "10" gives 10.
            if ((Bits[11].Trim().Length == 0) || (IsNumeric(Bits[11]) && (Convert.ToInt32(Bits[11].Trim(), ElravioMain.appCulture) <= 0)))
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
		/// True only if every char left after trimming is a digit, so a sign or decimal point fails
		/// and a blank string passes.
		/// </summary>
		private static bool IsNumeric(string value)
		{
            char[] cArray = value.Trim().ToCharArray();
            foreach(char c in cArray)
                if((char.IsDigit(c)) == false)
                    return false;
			return true;
		}
		
		/// <summary>
		/// Bits[14] is the maximum width, so callers need at least 15 items.
		/// </summary>
		private void ParseMaxWidth()
		{
			ParseText();
			AddAttr(xAttList, "MaxWidth", Bits[14]);
		}
		
		private void ParseDateFormat()
		{
			string t;
			
			// Codes not listed fall back to the same format as code 0.
			switch (Bits[14])
			{
				case "0":
					t = "MM/DD/YYYY";
					break;
				case "1":
					t = "DD/MM/YYYY";
					break;
				case "2":
					t = "January 1, 2000";
					break;
				case "4":
					t = "Jan 1, 2000";
					break;
				case "8":
					t = "MMDDYYYY";
					break;
				case "16":
					t = "DDMMYYYY";
					break;
				case "32":
					t = "YYYYMMDD";
					break;
				case "101":
					t = "MM/DD/YY";
					break;
				case "102":
					t = "MMDDYY";
					break;
				case "103":
					t = "1 January, 2000";
					break;
				case "104":
					t = "1 Jan, 2000";
					break;
				case "105":
					t = "DD/MM/YY";
					break;
				case "106":
					t = "DDMMYY";
					break;
				case "107":
					t = "YYYY/MM/DD";
					break;
				case "108":
					t = "YY/MM/DD";
					break;
				case "109":
					t = "YYMMDD";
					break;
				case "110":
					t = "Jan-1-2000";
					break;
				case "111":
					t = "MM-DD-YYYY";
					break;
				case "112":
					t = "MM-DD-YY";
					break;
				case "113":
					t = "1-Jan-2000";
					break;
				case "114":
					t = "DD-MM-YYYY";
					break;
				case "115":
					t = "DD-MM-YY";
					break;
				case "116":
					t = "YYYY-MM-DD";
					break;
				case "117":
					t = "YY-MM-DD";
					break;
				case "118":
					t = "Jan.1.2000";
					break;
				case "119":
					t = "MM.DD.YYYY";
					break;
				case "120":
					t = "MM.DD.YY";
					break;
				case "121":
					t = "1.Jan.2000";
					break;
				case "122":
					t = "DD.MM.YYYY";
					break;
				case "123":
					t = "DD.MM.YY";
					break;
				case "124":
					t = "YYYY.MM.DD";
					break;
				case "125":
					t = "YY.MM.DD";
					break;
				default:
					t = "MM/DD/YYYY";
					break;
			}
			AddAttr(xAttList, "DateFormat", t);
		}
		
		private void ParseAlign()
		{
			string t;

			// Only 1, 2 and 4 have their own names; anything else gives Left.
			switch(Bits[12])
			{
				case "1":
					t = "Left";
					break;
				case "2":
					t = "Center";
					break;
				case "4":
					t = "Right";
					break;
				default:
					t = "Left";
					break;
			}
			AddAttr(xAttList, "Align", t);
		}
		
		private void ParseFontStyle()
		{
			// Bits[13] is a flag set. 0 gives "Regular ", and the bits 1, 2, 4 and 8 add Bold,
			// Italic, Underline and Strikeout, each with a trailing space. Example: 3 gives "Bold
			// Italic ", while 16, which sets none of these bits, gives an empty string.
			int FontStyle = ElravioMain.IntParse(Bits[13]);
			string FontStyleString;

			if(FontStyle == 0)
				FontStyleString = "Regular ";
			else
				FontStyleString = "";
			
			if((FontStyle & 1) == 1)
				FontStyleString += "Bold ";

			if((FontStyle & 2) == 2)
				FontStyleString += "Italic ";

			if((FontStyle & 4) == 4)
				FontStyleString += "Underline ";
			if((FontStyle & 8) == 8)
				FontStyleString += "Strikeout ";

			AddAttr(xAttList, "FontStyle", FontStyleString);
		}

        /// <summary>
        /// Compares against the upper bound, which is the length minus one, so CheckBits(8, ...)
        /// needs 9 items. On a mismatch it logs the line, adds it to errors, clears bNoBadRecs and
        /// returns false, and the caller then skips the record.
        /// </summary>
        public bool CheckBits(int iSize, string recordType)
        {
            if (Bits.GetUpperBound(0) == iSize)
                return true;
            else
            {
                Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< CheckBits: Record is not complete: " + FileLine);
                errors.AppendLine(string.Format(ElravioMain.appCulture, "Error on line {0}: {1} parameter index {2} doesn't match expected.{3}Fileline: {4}",
                    lineNumber, recordType, Bits.Length, Environment.NewLine, FileLine));
                if (bNoBadRecs)
                {
                    ElravioMain.LastErrorMessage = "This file contains some invalid records. Some fields were skipped";
                    Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< CheckBits: " + ElravioMain.LastErrorMessage);
                    bNoBadRecs = false;
                }
                return false;
            }
        }

        #region Parse
        /// <summary>
        /// Region records replace xRegion, so the field records that follow are appended under the
        /// latest region.
        /// </summary>
        public void ParseUnassignedRegion()
        {
            if (CheckBits(8, "Unassigned"))
                xRegion = ParseBase(xRoot, "Region", "Unassigned");
        }

        public void ParseCheckFaceRegion()
        {
            if (CheckBits(8, "Check Region"))
                xRegion = ParseBase(xRoot, "Region", "Check Region");
        }

        public void ParseReportFaceRegion()
        {
            if (CheckBits(8, "Stub Region"))
                xRegion = ParseBase(xRoot, "Region", "Stub Region");
        }

        public void ParseStaticText()
        {
            // A 13-item label whose Bits[9] is not all digits gets "0" inserted at index 9, which
            // gives the 14 items that CheckBits(13) needs.
            if ((Bits.Length == 13) && (IsNumeric(Bits[9]) == false))
            {
                Bits = AddtoStringArrayCfg1(Bits, 13, 14);
            }
            if (CheckBits(13, "Label"))
            {
                ParseBase(xRegion, "Field", "Label");
                ParseText();
            }
        }

        public void ParseStaticSquare()
        {
            if (CheckBits(9, "Box"))
            {
                ParseBase(xRegion, "Field", "Box");
                AddAttr(xAttList, "LineStyle", Bits[9]);
            }
        }

        public void ParseStaticLine()
        {
            if (CheckBits(9, "Line"))
            {
                ParseBase(xRegion, "Field", "Line");
                AddAttr(xAttList, "LineStyle", Bits[9]);
            }
        }

        public void ParseOverflow()
        {
            if (CheckBits(14, "Overflow"))
            {
                ParseBase(xRegion, "Field", "Overflow");
                ParseText();

                string t;

                switch (Bits[14])
                {
                    case "1":
                        t = "First and Middle Pages";
                        break;
                    case "2":
                        t = "First Page";
                        break;
                    case "3":
                        t = "Middle Page";
                        break;
                    case "4":
                        t = "Last Page";
                        break;
                    case "5":
                        t = "Middle and Last Pages";
                        break;
                    case "6":
                        t = "First and Last Pages";
                        break;
                    case "7":
                        t = "Only One Page";
                        break;
                    case "8":
                        t = "Every Page";
                        break;
                    default:
                        t = "First and Middle Pages";
                        break;
                }

                AddAttr(xAttList, "Overflow", t);
            }
        }

        public void ParseSignatureLine()
        {
            if (CheckBits(9, "Signature Line"))
            {
                ParseBase(xRegion, "Field", "Signature Line");
                AddAttr(xAttList, "LineStyle", Bits[9]);
            }
        }

        public void ParsePicture()
        {
            if (CheckBits(8, "Picture"))
            {
                ParseBase(xRegion, "Field", "Picture");
                // The path is taken from the record's name in Bits[1].
                AddAttr(xAttList, "FilePath", Bits[1]);
            }
        }

        public void ParseDynBmp()
        {
            if (CheckBits(9, "Dynamic Picture"))
            {
                ParseBase(xRegion, "Field", "Picture Field");
                // Dynamic pictures take their path from Bits[9], not from the name.
                AddAttr(xAttList, "FilePath", Bits[9]);
            }
        }

        public void ParseMICR()
        {
            // A 9-item MICR record is padded with "0" for both XOffset and YOffset.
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

        public void ParseSingleLine()
        {
            // Same insertion as for labels, so a 14-item record becomes 15 items with "0" at index
            // 9.
            if ((Bits.Length == 14) && (IsNumeric(Bits[9]) == false))
                Bits = AddtoStringArrayCfg1(Bits, 14, 15);

            if (CheckBits(14, "Single Text"))
            {
                ParseBase(xRegion, "Field", "Single Text");
                ParseMaxWidth();
            }
        }

        public void ParseSingleCurrency()
        {
            // A 14-item record whose Bits[9] is not all digits gets "0" inserted at index 9 and
            // "0" for NoCurrency and HideWhenEmpty. A 16-item record only lacks HideWhenEmpty,
            // which becomes "0".
            if ((Bits.Length == 14) && (IsNumeric(Bits[9]) == false))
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

        public void ParseVarDate()
        {
            if ((Bits.Length == 14) && (IsNumeric(Bits[9]) == false))
            {
                Bits = AddtoStringArrayCfg1(Bits, 14, 15);
            }

            if (CheckBits(14, "Single Date"))
            {
                ParseBase(xRegion, "Field", "Single Date");
                ParseText();
                ParseDateFormat();
            }
        }

        public void ParseMultiText()
        {
            if ((Bits.Length == 14) && (IsNumeric(Bits[9]) == false))
            {
                Bits = AddtoStringArrayCfg1(Bits, 14, 15);
            }

            if (CheckBits(14, "Multi Text"))
            {
                ParseBase(xRegion, "Field", "Multi Text");
                ParseMaxWidth();
            }
        }

        public void ParseMultiTextReverse()
        {
            if ((Bits.Length == 14) && (IsNumeric(Bits[9]) == false))
            {
                Bits = AddtoStringArrayCfg1(Bits, 14, 15);
            }
            if (CheckBits(14, "Multi Text Reverse"))
            {
                ParseBase(xRegion, "Field", "Multi Text Reverse");
                ParseMaxWidth();
            }
        }

        public void ParseMultiNumeric()
        {
            // A 16-item record only lacks HideWhenEmpty, which is padded as "0".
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

        public void ParseMultiCurrency()
        {
            // A 15-item record whose Bits[9] is not all digits gets "0" at index 9 plus "0" for
            // NoCurrency and HideWhenEmpty. A 17-item record only gains HideWhenEmpty.
            if ((Bits.Length == 15) && (IsNumeric(Bits[9]) == false))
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

        public void ParseMultiDate()
        {
            // Multi dates are never padded, so they must arrive with exactly 15 items.
            if (CheckBits(14, "Multi Date"))
            {
                ParseBase(xRegion, "Field", "Multi Date");
                ParseText();
                ParseDateFormat();
            }
        }
        #endregion

        #region support functions
        /// <summary>
        /// Copies items 0 to 8, puts "0" at index 9, and shifts the old items from index 9 up by
        /// one. Example: 14 to 17 moves old 9..13 to 10..14, and then indexes 15 and 16 are set to
        /// "0".
        /// </summary>
        private static string[] AddtoStringArrayCfg1(string[] copyArray, int currentArraySize, int newArraySize)
        {
            string[] newStringArray = new string[newArraySize];
            Array.Copy(copyArray, newStringArray, 9);
            newStringArray[9] = "0"; //overflow 
            Array.Copy(copyArray, 9, newStringArray, 10, currentArraySize - 9);
            // Starts at currentArraySize + 1 because the shift already filled index
            // currentArraySize.
            for (int i = currentArraySize + 1; i <= newArraySize - 1;i++)
            {
                newStringArray[i] = "0";
            }
            return newStringArray;
        }

        /// <summary>
        /// Keeps every item in place and fills the new tail with "0". Example: 9 to 11 adds "0" at
        /// indexes 9 and 10.
        /// </summary>
        private static string[] AddtoStringArrayCfg2(string[] copyArray, int currentArraySize, int newArraySize)
        {
            string[] newStringArray = new string[newArraySize];
            Array.Copy(copyArray, newStringArray, currentArraySize);
            for (int i = currentArraySize; i <= newArraySize - 1;i++)
            {
                newStringArray[i] = "0";
            }
            return newStringArray;
        }
        #endregion
    }
}
