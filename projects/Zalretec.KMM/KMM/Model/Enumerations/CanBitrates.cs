/*
 * Lists the CAN bitrates, each with a display description.
 */
using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    public enum CanBitrates
    {
        /// <summary>
        /// Members without initializers are numbered by their order, not by speed: CAN125k is 0 and
        /// CAN1000k is 8.
        /// </summary>
        [Description("125 kbit/s")] CAN125k,
        [Description("250 kbit/s")] CAN250k,
        [Description("500 kbit/s")] CAN500k,
        [Description("10 kbit/s")] CAN10k,
        [Description("20 kbit/s")] CAN20k,
        [Description("50 kbit/s")] CAN50k,
        [Description("100 kbit/s")] CAN100k,
        [Description("800 kbit/s")] CAN800k,
        [Description("1000 kbit/s")] CAN1000k,
        [Description("N/A")] brNotAvailable = 255,
        [Description("PEAK-CAN or embedded PC")] PeakCANorEmbeddedPC = 254,

        // Names used by the WPF program
        [Description("10 kbit/s")] CAN_10_KBIT = CAN10k,
        [Description("20 kbit/s")] CAN_20_KBIT = CAN20k,
        [Description("50 kbit/s")] CAN_50_KBIT = CAN50k,
        [Description("125 kbit/s")] CAN_125_KBIT = CAN125k,
        [Description("250 kbit/s")] CAN_250_KBIT = CAN250k,
        [Description("500 kbit/s")] CAN_500_KBIT = CAN500k,
        [Description("800 kbit/s")] CAN_800_KBIT = CAN800k,
        [Description("1000 kbit/s")] CAN_1_MBIT = CAN1000k,
        [Description("N/A")] Unknown = brNotAvailable,
    }
}
