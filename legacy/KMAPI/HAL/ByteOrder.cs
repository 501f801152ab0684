/*
 * Chooses whether multi-byte values are read little-endian or big-endian.
 */
namespace Zalretec.KMAPI.HAL
{
    public enum ByteOrder
    {
        LittleEndian,
        BigEndian
    }
}
