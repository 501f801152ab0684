/*
 * Exception type for checksum errors, derived from ApplicationException, with the three usual
 * constructors passing straight to the base.
 */
namespace Zalretec.KM.Framework.Exceptions
{
	using System;

	public class ChecksumException : ApplicationException
	{
		public ChecksumException() : base()
		{
		}

		public ChecksumException(string message) : base(message)
		{
		}

		public ChecksumException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
