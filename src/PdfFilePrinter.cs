/*
 * Stores the print utility's path at construction, then each Print call checks that the file
 * exists, builds the command line, and starts the utility hidden. It waits for the utility to exit
 * and kills it on timeout. Messages gather in printInfo and come back as one string, so an empty
 * result means nothing was reported.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Drawing.Printing;

/////////////////////////////////////////////////////////////////////////////////////////////////
//
// We execute (silent mode) the configured PDF print utility
// to send the pdf output to the correct printer.
// NOTE: doesn't check if the printer has paper for the selected tray.
//
/////////////////////////////////////////////////////////////////////////////////////////////////

namespace IxriZa
{
   internal class PdfFilePrinter
   {
      /// <summary>
      /// Recreated at the start of every Print call, so messages never carry over between calls.
      /// </summary>
      private StringBuilder printInfo;
      private string PdfPrintFullPath = string.Empty;
      /// <summary>
      /// Timeout in milliseconds, used by WaitForExit and quoted in the timeout message.
      /// </summary>
      private int processWaitTime = 10000;

      internal PdfFilePrinter(String PDFPrintPath)
      {
         PdfPrintFullPath = PDFPrintPath;
      }

      [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
      internal string Print(String fileName, String printerName, int trayNo)
      {
         printInfo = new StringBuilder("");
         Process printProcess;

         if (File.Exists(fileName))
         {
            printProcess = new Process();
            printProcess = new Process();
            printProcess.StartInfo.FileName = PdfPrintFullPath;
            // For printer Office, tray 2 and file C:\a.pdf this yields -printer "Office"  -chgbin
            // 2 "C:\a.pdf".
            printProcess.StartInfo.Arguments = "-printer \"" + printerName + "\" " + " -chgbin " + trayNo.ToString(ElravioMain.appCulture) + " \"" + fileName + "\"";
            printProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(PdfPrintFullPath);
            // With shell execute on, the Hidden window style is what hides the window.
            printProcess.StartInfo.UseShellExecute = true;
            printProcess.StartInfo.CreateNoWindow = true;
            printProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
               printProcess.Start();
               if (!printProcess.WaitForExit(processWaitTime))
               {
                  // If the utility exits just before this, Kill can throw, and the catch below
                  // records the message.
                  printProcess.Kill();
                  printInfo.Append(string.Format(ElravioMain.appCulture, "Printing file: {0} took longer than {1}ms, process killed.", fileName, processWaitTime));
               }
            }
            catch (Exception pfxException)
            {
               printInfo.Append(pfxException.Message);
            }
            finally
            {
               // This releases the handle even after an exception and leaves the utility running
               // if it was never killed.
               printProcess.Dispose();
            }
         }
         else
         {
            printInfo.Append(fileName + " couldn't be found.");
         }

         return printInfo.ToString();
      }
   }
}
