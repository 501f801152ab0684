/*
 * Contract for a port connection. It has open and close, a settable timeout, and sends given as
 * strings or byte lists. Sends can skip the reply, wait for one, or wait for a given reply byte
 * count. Event subscriptions take a trigger string and byte count, and received events arrive as
 * string and byte-list pairs. Logging can be switched on with an optional path.
 */
namespace Zalretec.KM.Framework.Interfaces.Devices
{
	using System;
	using System.Collections.Generic;

	public interface IConnection : IDisposable
	{
		string PortName { get; }
		int SerialTimeout { get; set; }

		event EventHandler<KeyValuePair<string, List<byte>>> EventReceived;

		void Open();
		void Close();
		bool SubscribeEvent(string trigger, byte numOfBytes);
		bool UnsubscribeEvent(string trigger);
		void SendWithoutResponse(List<byte> command);
		void SendWithoutResponse(string command);
		List<byte> Send(List<byte> command);
		List<byte> Send(string command);
		List<byte> Send(List<byte> command, int respBytes);
		List<byte> Send(string command, int respBytes);
		void ActivateLogMode(string path = null);
	}
}
