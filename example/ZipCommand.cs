/*
 *   zip <folder> <zipfile> [<password>]   packs the folder into a zip archive through FileHandler
 */
using System;

namespace Example
{
    internal static class ZipCommand
    {
        internal static int Run(string[] args)
        {
            // A folder and a zip file name are both required; the password is optional.
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: example zip <folder> <zipfile> [<password>]");
                return 2;
            }
            string errorMessage;
            // With no fourth argument the password is null rather than empty.
            string password = args.Length > 3 ? args[3] : null;
            if (!new IxriZa.FileHandler().GenerateZipFile(args[1], args[2], password, out errorMessage))
            {
                Console.Error.WriteLine(errorMessage);
                return 1;
            }
            // On success the zip file's full path is printed, resolved from the current folder
            // when a relative name was given.
            Console.WriteLine(System.IO.Path.GetFullPath(args[2]));
            return 0;
        }
    }
}
