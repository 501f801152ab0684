using System;

namespace Zalretec.KMM.Model.Enumerations
{
    /// <summary>
    /// Bits of the IOs routed to the outside of a drive system.
    /// </summary>
    [Flags]
    public enum IoMasks
    {
        /// <summary>
        /// Bit n-1 stands for IO n; a RoutedIOs value of 0x05 selects IO1 and IO3.
        /// </summary>
        IO1 = 0x01,
        IO2 = 0x02,
        IO3 = 0x04,
        IO4 = 0x08,
        IO5 = 0x10,
        IO6 = 0x20,
        IO7 = 0x40,
        IO8 = 0x80
    }
}
