/*
 * Byte-sized bus identifier: CANOpenDrive reports CANOpen and SerialDrive reports None.
 */
namespace Zalretec.KMAPI.BAL
{
    public enum BusDefinition : byte
    {
        None,
        CANOpen
    }
}
