/*
 * Carries one log entry's level, message and optional exception to event handlers. All three are
 * fixed in the constructor.
 */
namespace Zalretec.KM.Framework.Events
{
	using System;
	using Zalretec.KM.Framework.Enumerations;

	public class LogEventArgs : EventArgs
	{
		public LogLevel Level { get; }
		public string Message { get; }
		public Exception Exception { get; }

		public LogEventArgs(LogLevel level, string message, Exception exception = null)
		{
			this.Level = level;
			this.Message = message;
			this.Exception = exception;
		}
	}
}
