namespace Zalretec.KM.Framework.Interfaces.Devices.Serial
{
	/// <summary>
	/// A drive unit (controller board with motor) directly connected to a serial port.
	/// </summary>
	public interface ISerialDriveUnit : IDriveUnit
	{
	}
}
