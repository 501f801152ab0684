/*
 * CANopen driver contract on a bus communicator keyed by byte. It exposes SDO, receive-PDO and
 * transmit-PDO tables, each keyed by int.
 */
namespace Zalretec.KM.Framework.Interfaces.Devices.Bus.CANOpen
{
	using System.Collections.Generic;
	using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;

	public interface ICANOpenDriver : IBusCommunicator<byte>
	{
		IDictionary<int, ISDOTable> SDODictionary { get; }

		IDictionary<int, IPDORXTable> PDORXDictionary { get; }

		IDictionary<int, IPDOTXTable> PDOTXDictionary { get; }
	}
}
