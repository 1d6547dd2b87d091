/*
 * Holds an exception that folds a numeric code and a category into its message, plus an internal
 * holder for the same three values. The two code-taking constructors format the text through
 * FormatMessage before it reaches the base Exception, then store Code and Category; the other
 * constructors leave them at 0 and null.
 */
using System;

namespace IxriZa
{
    internal class SavedException
    {
        internal int    Code     { get; set; }
        internal string Category { get; set; }
        internal string Message  { get; set; }

        /// <summary>
        /// A fresh instance holds 0 and empty strings rather than nulls.
        /// </summary>
        internal SavedException()
        {
            Code     = 0;
            Category = string.Empty;
            Message  = string.Empty;
        }
    }
}
