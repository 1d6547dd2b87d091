/*
 * Holds an exception that folds a numeric code and a category into its message, plus an internal
 * holder for the same three values. The two code-taking constructors format the text through
 * FormatMessage before it reaches the base Exception, then store Code and Category; the other
 * constructors leave them at 0 and null.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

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

    /// <summary>
    /// The fixed Guid and AutoDual class interface expose this class's members to COM under a
    /// stable identity.
    /// </summary>
    [Guid("83F8C35F-896D-34AC-B8DE-8769BE729F0E")]
    [ClassInterface(ClassInterfaceType.AutoDual)] 
    public class DynamicsException : Exception
    {
        public DynamicsException()
        {
        }

        public DynamicsException(string message)
            : base(message)
        {
        }

        public DynamicsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public DynamicsException(string message, Exception innerException, int code, string category)
            : base(FormatMessage(message, code, category), innerException)
        {
            Category = category;
            Code     = code;
        }

        public int    Code     { get; protected set; }
        
        public string Category { get; protected set; }      

        /// <summary>
        /// Formats once, then passes the finished text through the message-only constructor.
        /// </summary>
        internal DynamicsException(string message, int code, string category)
            : this(FormatMessage(message, code, category))
        {
            Category = category;
            Code     = code;
        }

        /// <summary>
        /// Example: "Not found", 5, "Post" gives "A DynamicsException was raised by Method = Post
        /// (5)." then a line break and "Not found"; invariant culture keeps the code's digits the
        /// same in every locale.
        /// </summary>
        private static string FormatMessage(string message, int code, string category)
        {
            return string.Format(CultureInfo.InvariantCulture, "A DynamicsException was raised by Method = {0} ({1}).{2}{3}", category, code, Environment.NewLine, message);
        }
    }
}
