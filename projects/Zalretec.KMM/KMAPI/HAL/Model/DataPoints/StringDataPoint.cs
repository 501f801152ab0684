/*
 * Turns raw bytes into text, one char per byte with the same code. Size is fixed when the point is
 * built.
 */
namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public class StringDataPoint : DataPoint<string>
    {
        public override byte Size { get; }

        internal StringDataPoint(int size) : base()
        {
            Size = (byte)size;
        }

        public override string GetParsedValue()
        {
            string result = string.Empty;
            // Every byte is kept, so zero padding shows up as '\0' characters in the result.
            for (int i = 0; i < RawValue.Length; i++)
            {
                result += ((char)RawValue[i]).ToString();
            }

            return result;
        }

    }
}
