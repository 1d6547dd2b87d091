/*
 * Does the host's part: creates the engine control and calls it as the accounting system does.
 *   convert <layout.stb>   validates the layout (prints its errors) and converts it to .stbx
 */
using System;
using IxriZa;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: example convert <layout.stb>");
                return 2;
            }
            using (var engine = new ElravioMain())
            {
                switch (args[0])
                {
                    case "convert":
                        return Convert(engine, args[1]);
                    default:
                        Console.Error.WriteLine("unknown command: " + args[0]);
                        return 2;
                }
            }
        }

        private static int Convert(ElravioMain engine, string layout)
        {
            string errors;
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
            Console.WriteLine(System.IO.Path.ChangeExtension(System.IO.Path.GetFullPath(layout), ".stbx"));
            return 0;
        }
    }
}
