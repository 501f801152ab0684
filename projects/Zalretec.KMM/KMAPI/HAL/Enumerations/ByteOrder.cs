/*
 * Names the two byte orders: least significant byte first, or most significant byte first.
 */
namespace Zalretec.KMAPI.HAL.Enumerations
{
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian,
    }
}
