/*
 * User sizes whose fixed codes match the number in their names, for example 0x0C for 12k and 0x10
 * for 16k; each Description holds option text starting with a dash.
 */
using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    public enum UserSize
    {
        [Description("N/A")]
        NotAssigned = 0x00,
        [Description("-ClearUserSeq")]
        UserSizeAuto = 0x01,
        [Description("-ClearUser04k")]
        UserSize04k = 0x04,
        [Description("-ClearUser08k")]
        UserSize08k = 0x08,
        [Description("-ClearUser12k")]
        UserSize12k = 0x0C,
        [Description("-ClearUser16k")]
        UserSize16k = 0x10
    }
}
