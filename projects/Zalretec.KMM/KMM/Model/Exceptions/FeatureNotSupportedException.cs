/*
 * An exception carrying a caption; its default text says the selected device lacks needed
 * features.
 */
using System;

namespace Zalretec.KMM.Model.Exceptions
{
    /// <summary>
    /// It derives from NotSupportedException, so handlers for that type also catch it.
    /// </summary>
    public class FeatureNotSupportedException : NotSupportedException, IMessageException
    {
        #region Constructors
        public FeatureNotSupportedException()
            :this("The selected device doesn't support the needed feature(s).",
                 "Supported Features") { }

        public FeatureNotSupportedException(string message, string caption)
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
