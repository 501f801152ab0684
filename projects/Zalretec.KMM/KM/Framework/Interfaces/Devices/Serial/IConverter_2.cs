/*
 * Typed converter view in which devices are looked up and checked by key. The key type must match
 * the identifier type of the device's bus communicator.
 */
namespace Zalretec.KM.Framework.Interfaces.Devices.Serial
{
	using System;
	using System.Collections.Generic;
	using Zalretec.KM.Framework.Interfaces.Devices.Bus;

	public interface IConverter<TKey, TDevice> : IConverter, IEnumerable<TDevice> where TKey : struct, IComparable where TDevice : IBusCommunicator<TKey>
	{
		TDevice this[TKey identifier] { get; }
		bool Contains(TKey identifier);
		bool Contains(TDevice busDrive);
	}
}
