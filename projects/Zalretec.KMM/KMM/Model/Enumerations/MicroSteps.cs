using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    /// <summary>
    /// A value n means a step of 1/2^n, e.g. Step16th = 4 gives 1/16. The same n is the bit index
    /// in the motor driver micro step masks.
    /// </summary>
    public enum MicroSteps
    {
        [Description("Full Step")]
        FullStep = 0x00,
        [Description("Half Step")]
        HalfStep = 0x01,
        [Description("Quarter Step")]
        QuarterStep = 0x02,
        [Description("1/8 Step")]
        Step8th = 0x03,
        [Description("1/16 Step")]
        Step16th = 0x04,
        [Description("1/32 Step")]
        Step32th = 0x05,
        [Description("1/64 Step")]
        Step64th = 0x06,
        [Description("1/128 Step")]
        Step128th = 0x07,
        [Description("1/256 Step")]
        Step256th = 0x08,
        /// <summary>
        /// No micro steps (full steps only); the default of an empty micro step list.
        /// </summary>
        None = FullStep
    }
}
