/*
 * An exception carrying a caption; its default text says the selected device has no SPS support.
 */
using System;

namespace Zalretec.KMM.Model.Exceptions
{
    /// <summary>
    /// It derives from NotSupportedException, so handlers for that type also catch it.
    /// </summary>
    public class SPSNotSupportedException : NotSupportedException, IMessageException
    {
        #region Constructors
        public SPSNotSupportedException()
            :this("The selected device doesn't support SPS functionality.",
                 "No SPS support") { }

        public SPSNotSupportedException(string message, string caption)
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
