namespace Zalretec.KM.Framework.Interfaces.Devices.Serial
{
	/// <summary>
	/// A drive directly connected to a serial port.
	/// </summary>
	public interface ISerialDriver : ISerialCommunicator
	{
	}
}
