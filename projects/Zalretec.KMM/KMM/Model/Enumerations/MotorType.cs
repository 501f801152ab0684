/*
 * Motor kinds; Rotary is an alias holding Rotative's value 0.
 */
namespace Zalretec.KMM.Model.Enumerations
{
    public enum MotorType
    {
        Rotative = 0x00,
        Linear = 0x01,
        Rotary = Rotative
    }
}
