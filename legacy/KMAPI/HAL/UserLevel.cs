using System;

namespace Zalretec.KMAPI.HAL
{
    /// <summary>
    /// Indicator for accessibility of a control depending on user level
    /// </summary>
    [Flags]
    public enum UserLevel : int
    {
        None = 0,
        Standard = 1 << 0,
        Maintainer = 1 << 1,
        Expert = 1 << 2,

        Admin = 1 << 7,
        FastLog1 = 1 << 8,
        FastLog2 = 1 << 9,
        Identifier = 1 << 10,

        Reserved0 = 1 << 12,
        Reserved1 = 1 << 13,
        Reserved2 = 1 << 14,
        Reserved3 = 1 << 15,

        /// <summary>
        /// Sets every bit, including unnamed ones. The defaults on tables and points leave out
        /// FastLog, Identifier and Reserved.
        /// </summary>
        All = ~0
    }
}
