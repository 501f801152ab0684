/*
 * Byte-coded bus kinds. KMBUS_CANOPEN is an alias with the same value as CANOpen.
 */
namespace Zalretec.KM.Framework.Enumerations
{
	public enum BusDefinition : byte
	{
		None = 0x00,
		CANOpen = 0x01,

		KMBUS_CANOPEN = CANOpen,
		Serial = 0x02,
	}
}
