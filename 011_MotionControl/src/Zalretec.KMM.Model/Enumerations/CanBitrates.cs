using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    public enum CanBitrates
    {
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
    }
}
