/*
 * Serial device contract identified by an int. It has a settable timeout, open and close calls,
 * raw sends with an optional reply length, and logging. It also holds lists of tracking, online,
 * event and command tables.
 */
namespace Zalretec.KM.Framework.Interfaces.Devices.Serial
{
	using System.Collections.Generic;
	using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

	public interface ISerialCommunicator : ICommunicator<int>
	{
		int SerialTimeout { get; set; }

		List<IDataTable> TrackingList { get; }

		List<IDataTable> OnlineList { get; }

		List<IEventTable> EventsList { get; }

		List<ICommandTable> CommandsList { get; }

		/// <summary>
		/// The new modifier hides the inherited Settings member of the same type.
		/// </summary>
		new ISettingsTable Settings { get; }

		void OpenConnection();

		void CloseConnection();

		List<byte> Send(string command);

		List<byte> Send(string command, int respBytes);

		void ActivateLogMode(string path = null);
	}
}
