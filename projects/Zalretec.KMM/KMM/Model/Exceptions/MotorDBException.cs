/*
 * A plain application exception for motor database errors, with the four usual constructors. It
 * has no Caption and does not implement IMessageException.
 */
using System;
using System.Runtime.Serialization;

namespace Zalretec.KMM.Model.Exceptions
{
    public class MotorDBException : ApplicationException
    {
        #region Constructors
        public MotorDBException()
        {
        }

        public MotorDBException(string message) : base(message)
        {
        }

        public MotorDBException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// This constructor restores the exception from serialized data.
        /// </summary>
        protected MotorDBException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
        #endregion
    }
}
