namespace Zalretec.KM.Framework.Interfaces.Devices.Bus.CANOpen
{
	using Zalretec.KM.Framework.Interfaces.Devices.Serial;

	/// <summary>
	/// A serial to CANopen converter holding CANopen nodes.
	/// </summary>
	public interface ICANOpenConverter : IConverter<byte, ICANOpenDriver>
	{
	}
}
