/*
 * An exception carrying a message caption; its default text reports missing database information.
 */
using System;

namespace Zalretec.KMM.Model.Exceptions
{
    public class DatabaseErrorException : ApplicationException, IMessageException
    {
        #region Constructors
        /// <summary>
        /// Chains to the two-argument constructor, which sets the read-only Caption.
        /// </summary>
        public DatabaseErrorException() :
            this("Error in database info handling -> data not found", "Database Error") { }
        public DatabaseErrorException(string message, string caption) :
            base(message)
        {
            Caption = caption;
        }
        #endregion

        #region Properties
        public string Caption { get; }
        #endregion
    }
}
