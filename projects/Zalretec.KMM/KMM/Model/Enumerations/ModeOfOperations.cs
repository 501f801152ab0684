/*
 * Operating modes with display texts; the homing mode uses -1, apart from the positive profile
 * codes.
 */
using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    public enum ModeOfOperations
    {
        [Description("KannMOTION Homing Mode")]
        KannMOTIONHomingMode = -1,
        [Description("Profile Position Mode")]
        ProfilePositionMode = 0x01,
        [Description("Profile Velocity Mode")]
        ProfileVelocityMode = 0x03
    }
}
