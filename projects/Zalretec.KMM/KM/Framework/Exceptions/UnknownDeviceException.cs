/*
 * Exception for an unrecognized device that records the port it was found on. Every constructor
 * chains to the four-argument one, which alone sets Port. When no message is given, one is built
 * from the port name.
 */
namespace Zalretec.KM.Framework.Exceptions
{
	using System;

	public class UnknownDeviceException : ApplicationException
	{
		public string Port { get; }

		public UnknownDeviceException(string port) : this(port, $"Unknwon device found on port {port}")
		{
		}

		public UnknownDeviceException(string port, string message) : this(port, message, null)
		{
		}

		public UnknownDeviceException(string port, Exception innerException) : this(port, $"Unknwon device found on port {port}", innerException)
		{
		}

		public UnknownDeviceException(string port, string message, Exception innerException) : base(message, innerException)
		{
			this.Port = port;
		}
	}
}
