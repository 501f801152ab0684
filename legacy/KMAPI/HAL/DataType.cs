/*
 * Raw encodings that DataPoint.Value uses to decode a point's bytes.
 */
namespace Zalretec.KMAPI.HAL
{
    public enum DataType : byte
    {
        UI_32, SI_32,
        UI_16, SI_16,
        UI_8, SI_8,
        STR_X,
        BF_8,
        ENU
    }
}
