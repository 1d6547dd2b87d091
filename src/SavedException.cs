/*
 * Holds SavedException, an internal holder for an exception's numeric code, category and message;
 * the exception class itself stands in Dynamics.cs.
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
