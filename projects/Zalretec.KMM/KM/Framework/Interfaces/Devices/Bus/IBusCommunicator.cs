namespace Zalretec.KM.Framework.Interfaces.Devices.Bus
{
	using System;
	using Zalretec.KM.Framework.Interfaces.Devices.Serial;

	/// <summary>
	/// A communicator on a bus system, reached through a serial converter.
	/// </summary>
	public interface IBusCommunicator<T> : ICommunicator<T> where T : struct, IComparable
	{
		/// <summary>
		/// Gets the converter the communicator is connected to.
		/// </summary>
		IConverter Converter { get; }
	}
}
