namespace Zalretec.KM.Framework.Enumerations
{
	public enum BusDefinition : byte
	{
		None = 0x00,
		CANOpen = 0x01,
	}
}
