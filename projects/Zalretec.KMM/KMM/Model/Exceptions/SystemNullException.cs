/*
 * An exception carrying a caption; its default text asks the user to select a device before
 * programming a sequence.
 */
using System;

namespace Zalretec.KMM.Model.Exceptions
{
    public class SystemNullException : ApplicationException, IMessageException
    {
        #region Constructors
        /// <summary>
        /// Chains to the two-argument constructor, which sets the read-only Caption.
        /// </summary>
        public SystemNullException() 
            :this("Please select a device to program sequence.",
                 "No device selected") { }

        public SystemNullException(string message, string caption) 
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
