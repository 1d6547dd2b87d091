/*
 * Does the host's part: creates the engine control and calls it as the accounting system does.
 *   convert <layout.stb>             validates the layout (prints its errors), converts it to .stbx
 *   attach <file>                    stores a file as an attachment, prints its id
 *   fields <attachmentId>            lists a stored layout's fields
 *   print <printer> <tray> <checkLayoutId> [<overflowLayoutId> [<overflowPrinter>]]
 *   pdf <folder> <name> <checkLayoutId> [<overflowLayoutId>]
 *   preview <checkLayoutId> [<overflowLayoutId>]
 *   printpdf <tool> <file.pdf> <printer> [<tray>]
 *   zip <folder> <zipfile> [<password>]
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using IxriZa;

namespace Example
{
    /// <summary>
    /// Every command exits with 0 on success, 1 when the engine, login or a tool fails, and 2 for a
    /// usage error or an unknown command.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Every engine call here uses queue 1, so jobs wait in it until PrintQueue runs; the
        /// engine prints at once only for queue 0, which printpdf uses.
        /// </summary>
        private const int Queue = 1;

        /// <summary>
        /// The engine is a Windows Forms control and the preview opens a form, so Main runs on a
        /// single-threaded apartment thread.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // Each command needs at least one argument after its name, so fewer than two arguments
            // is rejected before anything runs.
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: example convert|attach|fields|print|pdf|preview|printpdf|zip ... (see Program.cs)");
                return 2;
            }
            // Attach only writes to the database through ODBC, so it runs before the engine
            // control is created.
            if (args[0] == "attach")
            {
                Console.WriteLine(Host.Attach(args[1]));
                return 0;
            }
            // Zip checks its own argument count, since it needs a folder and a zip file name.
            if (args[0] == "zip") return ZipCommand.Run(args);
            using (var engine = new ElravioMain())
            {
                // Convert works on a local layout file and skips the login; every other command
                // logs in first.
                if (args[0] != "convert" && !Host.Login(engine))
                {
                    Console.Error.WriteLine("Login to the host's database failed.");
                    return 1;
                }
                switch (args[0])
                {
                    case "convert":
                        return Convert(engine, args[1]);
                    case "fields":
                        return Fields(engine, args[1]);
                    case "print":
                        // Both checks are sent before printing, so check ids 1 and 2 in the loop
                        // match the ids SendTwoChecks gave them.
                        Host.SendTwoChecks(engine, Queue);
                        for (int check = 1; check <= 2; check++)
                        {
                            // Missing optional arguments become empty strings through Arg, so
                            // print with only a layout id passes an empty overflow layout and an
                            // empty overflow printer.
                            if (!engine.PrintCheck(Queue, check, "Payables", args[1], args[2], args[3],
                                Arg(args, 5), string.Empty, Arg(args, 4), string.Empty))
                                return Failed(engine);
                        }
                        // The checks only wait in queue 1 until PrintQueue prints them.
                        return engine.PrintQueue(Queue) ? 0 : Failed(engine);
                    case "pdf":
                        Host.SendTwoChecks(engine, Queue);
                        for (int check = 1; check <= 2; check++)
                        {
                            if (!engine.PrintCheckToPDF(Queue, check, "Payables", args[1], args[2], args[3], Arg(args, 4), string.Empty))
                                return Failed(engine);
                        }
                        if (!engine.PrintQueue(Queue)) return Failed(engine);
                        // The printed path is the folder and file name the engine was given, for
                        // example "out" and "run" give the full path of out\run.pdf.
                        Console.WriteLine(Path.Combine(Path.GetFullPath(args[1]), args[2] + ".pdf"));
                        return 0;
                    case "preview":
                        Host.SendTwoChecks(engine, Queue);
                        for (int check = 1; check <= 2; check++)
                        {
                            if (!engine.PrintCheck(Queue, check, "Payables", string.Empty, string.Empty, args[1],
                                string.Empty, string.Empty, Arg(args, 2), string.Empty))
                                return Failed(engine);
                        }
                        // PreviewCheck opens its window without blocking, so Main would return and
                        // end the process unless it pumps messages below.
                        if (!engine.PreviewCheck(Queue, "Payables", args[1], Arg(args, 2), true, string.Empty)) return Failed(engine);
                        // The host's message loop, until the preview window is closed.
                        while (Application.OpenForms.Count > 0)
                        {
                            Application.DoEvents();
                            // The short sleep keeps the wait loop from using a whole processor
                            // core while the window is open.
                            Thread.Sleep(20);
                        }
                        return 0;
                    case "printpdf":
                        if (!engine.InitializePDFPrinter(args[1]))
                        {
                            Console.Error.WriteLine("PDF print utility not found: " + args[1]);
                            return 1;
                        }
                        // Queue 0 makes PrintPDF print at once and then clear the queue, so no
                        // PrintQueue call follows.
                        return engine.PrintPDF(0, args[2], args[3], Arg(args, 4)) ? 0 : Failed(engine);
                    default:
                        Console.Error.WriteLine("unknown command: " + args[0]);
                        return 2;
                }
            }
        }

        /// <summary>
        /// Gives an empty string for an optional argument that was not passed, for example index 4
        /// when only four arguments exist.
        /// </summary>
        private static string Arg(string[] args, int index)
        {
            return args.Length > index ? args[index] : string.Empty;
        }

        private static int Failed(ElravioMain engine)
        {
            string category, message;
            int code;
            engine.GetException(out category, out code, out message);
            // A zero code means the engine recorded no categorised error, so a generic message is
            // printed instead.
            Console.Error.WriteLine(code != 0 ? string.Format("{0} ({1}): {2}", category, code, message) : "Printing failed.");
            return 1;
        }

        private static int Convert(ElravioMain engine, string layout)
        {
            string errors;
            // Layout errors are only reported; the conversion is still tried afterwards.
            if (!engine.ValidateStb(layout, out errors))
            {
                Console.WriteLine("Layout errors:");
                Console.WriteLine(errors);
            }
            if (!engine.ConvertStbToStbx(layout))
            {
                Console.Error.WriteLine("Conversion failed (an existing .stbx is never overwritten).");
                return 1;
            }
            // The converted file sits beside the layout with the .stbx extension, for example a
            // layout named layout.stb gives layout.stbx.
            Console.WriteLine(Path.ChangeExtension(Path.GetFullPath(layout), ".stbx"));
            return 0;
        }

        private static int Fields(ElravioMain engine, string attachmentId)
        {
            // A count of zero means the stored layout could not be fetched, was not a .stbx or
            // .stbz file, or has no fields.
            int count = engine.LoadStbxForParse(Queue, attachmentId);
            if (count == 0) return Failed(engine);
            // GetStbxFieldName takes an index starting at 1, so the loop runs from 1 to count.
            for (int i = 1; i <= count; i++) Console.WriteLine(engine.GetStbxFieldName(i));
            return 0;
        }
    }
}
