/*
 * Lists the kinds of I/O channel, each with display text in its Description attribute. Input kinds
 * use 0x01 to 0x04 and output kinds 0x100 to 0x104, so only outputs have the 0x100 bit set.
 */
using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    public enum IoTypes
    {
        [Description("N/A")]
        NotAssigned = 0x00,
        [Description("Analog/Digital In (1..10V)")]
        AnalogDigitalInput10V = 0x01,
        [Description("Analog/Digital In (0..24V)")]
        AnalogDigitalInput24V = 0x02,
        [Description("Analog In, 4..20mA")]
        AnalogCurrentInput = 0x03,
        [Description("Digital In (0..24V)")]
        DigitalVoltageInput = 0x04,
        [Description("Digital Out (24V Push-Pull)")]
        DigitalOutputVoltage = 0x100,
        [Description("Analog Out (4..20mA)")]
        AnalogOutputCurrent = 0x101,
        [Description("Digital Out (Optorelais)")]
        DigitalOutputOptorelais = 0x102,
        [Description("Analog Out (1..10V)")]
        AnalogOutputVoltage = 0x103,
        [Description("Digital Out (Push 100mA)")]
        DigitalOutputPush100mA = 0x104,
        /// <summary>
        /// None is an alias with the value 0, so it equals NotAssigned and the name Enum returns
        /// for 0 may be either one.
        /// </summary>
        None = NotAssigned
    }
}
