/*
 * The engine assembly's identity, and the version and build configuration that _version_ reports.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("IxriZa")]
[assembly: AssemblyVersion(IxriZa.AssemblyVersionInformation.Version)]
[assembly: AssemblyFileVersion(IxriZa.AssemblyVersionInformation.Version)]
[assembly: ComVisible(true)]
[assembly: InternalsVisibleTo("IxriZa.Tests")]

namespace IxriZa
{
    internal static class AssemblyVersionInformation
    {
        internal const string Version = "1.0.0.0";
#if DEBUG
        internal const string BuildConfig = "Debug";
#else
        internal const string BuildConfig = "Release";
#endif
    }
}
