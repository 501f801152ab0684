/*
 * Delegate signature for handlers that receive LogEventArgs from a sender.
 */
namespace Zalretec.KM.Framework.Events
{
	public delegate void LogEventHandler(object sender, LogEventArgs args);
}
