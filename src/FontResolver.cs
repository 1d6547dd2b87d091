/*
 * Finds TrueType files for PDFsharp, which on Linux finds no font by itself: fontconfig's
 * fc-match maps a family with bold/italic to the best installed file (Arial to Liberation Sans).
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using PdfSharp.Fonts;

namespace IxriZa
{
    internal class FontResolver : IFontResolver
    {
        private readonly Dictionary<string, byte[]> faces = new Dictionary<string, byte[]>();

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string pattern = familyName + (isBold ? ":bold" : string.Empty) + (isItalic ? ":italic" : string.Empty);
            lock (faces)
            {
                if (!faces.ContainsKey(pattern)) faces.Add(pattern, File.ReadAllBytes(FindFile(pattern)));
            }
            return new FontResolverInfo(pattern);
        }

        public byte[] GetFont(string faceName)
        {
            lock (faces) return faces[faceName];
        }

        private static string FindFile(string pattern)
        {
            var start = new ProcessStartInfo("fc-match", "-f %{file} \"" + pattern.Replace("\"", string.Empty) + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (Process process = Process.Start(start))
            {
                string file = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return file;
            }
        }
    }
}
