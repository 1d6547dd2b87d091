/*
 * Packs a dictionary of named images into a Pictures XML document, with one Picture element per
 * entry. Each element holds that image's bytes, zipped into a single-entry archive and
 * base64-encoded in a CDATA section. The finished document is wrapped in XML comment markers so
 * the string can travel inside another XML file. Any exception is traced and the method returns an
 * empty string, never partial output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Xml;

namespace IxriZa
{
    /// <summary>
    /// Save an image collection to .stbz files
    /// </summary>
    class SaveStbzFile : SaveStbxFile
    {
        private const string fileExtension = ".stbz";

        /// <summary>
        /// Generate a string of xml data for the form designer to pass to the stub file designer
        /// </summary>
        /// <param name="dImages">Dictionary of pictures</param>
        /// <returns>Return the xml string</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string ExportImagesToXMLComment(Dictionary<string, Image> dImages)
        {
            string xmlString = String.Empty;
            try
            {
                XmlNode curNode;

                // set header information
                XmlDocument xmlDoc = new XmlDocument();
                XmlNode nodeCollection = xmlDoc.CreateNode(XmlNodeType.Element, "Pictures", "");
                xmlDoc.AppendChild(nodeCollection);

                // now go through each image
                foreach (KeyValuePair<string, Image> kvp in dImages)
                {
                    curNode = xmlDoc.CreateNode(XmlNodeType.Element, "Picture", "");
                    XmlAttributeCollection xmlAttList = curNode.Attributes;

                    AddAttr(xmlDoc, xmlAttList, "Name", kvp.Key);
                    nodeCollection.AppendChild(curNode);

                    // Get the picture byte data
                    byte[] pictureData = Zalvario.GPConnNet.ByteDataFromImage(kvp.Value, kvp.Key);
                    byte[] zippedData;

                    // Zip the image
                    using (MemoryStream ms = new MemoryStream())
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                    {
                        // The entry name is the file-name part of the key, so "images\logo.png" is
                        // stored as "logo.png". Each image gets its own archive, so equal file
                        // names never collide.
                        zip.AddEntry(Path.GetFileName(kvp.Key), pictureData);
                        zip.Save(ms);
                        // Rewind and read the data
                        ms.Position = 0;
                        zippedData = ms.ToArray();
                    }
                    // convert the zipped byte[] data to base64 string
                    XmlNode nodePicData = xmlDoc.CreateNode(XmlNodeType.CDATA, "PictureData", "");
                    nodePicData.Value = Convert.ToBase64String(zippedData);
                    curNode.AppendChild(nodePicData);
                }
                // Base64 text contains no hyphens, so only a name can hold the "--" that a comment
                // may not; it is written as "-&#45;", which reads back as "--".
                xmlString = "<!--" + xmlDoc.OuterXml.Replace("--", "-&#45;") + "-->";
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLineIf(ElravioMain.TraceLevelSwitch.TraceError, ">>>ERROR<<< ExportImagesToXMLComment:" + e.Message);
            }
            return xmlString;
        }
    }
}
