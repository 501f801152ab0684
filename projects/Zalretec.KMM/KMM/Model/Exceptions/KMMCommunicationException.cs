using System;

namespace Zalretec.KMM.Model.Exceptions
{
    /// <summary>
    /// Communication with a device failed during an operation (e.g. while a sequence is downloaded and verified).
    /// </summary>
    public class KMMCommunicationException : Exception, IMessageException
    {
        #region Constructors
        /// <summary>
        /// Uses fixed default text for both Message and Caption.
        /// </summary>
        public KMMCommunicationException()
            : this("Communication with the device failed.",
                 "Communication error") { }

        public KMMCommunicationException(string message, string caption)
            : base(message)
        {
            Caption = caption;
        }

        public KMMCommunicationException(string message, string caption, Exception innerException)
            : base(message, innerException)
        {
            Caption = caption;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Caption is set once in the constructor, kept apart from Message, and read-only
        /// afterwards.
        /// </summary>
        public string Caption { get; }
        #endregion
    }
}
