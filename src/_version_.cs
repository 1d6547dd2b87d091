/*
 * Exposes the assembly version and build configuration as one string, joined by a single space.
 */
using System;

namespace IxriZa
{
    class _version_
    {
        public static String VersionString = AssemblyVersionInformation.Version + " " + AssemblyVersionInformation.BuildConfig;
    }
}
