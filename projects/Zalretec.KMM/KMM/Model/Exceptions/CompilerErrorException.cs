/*
 * An exception carrying a caption; its default message reports a failed sequence compilation.
 */
using System;

namespace Zalretec.KMM.Model.Exceptions
{
    /// <summary>
    /// It derives from NotSupportedException, so handlers for that type also catch it.
    /// </summary>
    public class CompilerErrorException : NotSupportedException, IMessageException
    {
        #region Constructors
        public CompilerErrorException()
            :this("Error in sequence -> compilation failed", "Compiler Error") { }
        public CompilerErrorException(string message, string caption) 
            :base(message)
        {
            Caption = caption;
        }
        #endregion

        #region Properties
        public string Caption { get; }
        #endregion
    }
}
