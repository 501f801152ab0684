/*
 * Four homing modes, each a single or double move on a falling or rising edge. Their values run 0
 * to 3 by declaration order. Description attributes hold display text, and
 * EnumDescriptionTypeConverter is attached.
 */
using Zalretec.KMM.UI.WPF.Converters;
using System;
using System.ComponentModel;

namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum HomingMode
    {
        [Description("Single Move (Falling Edge)")]
        SingleMoveOnFallingEdge,

        [Description("Single Move (Rising Edge)")]
        SingleMoveOnRisingEdge,

        [Description("Double Move (Falling Edge)")]
        DoubleMoveOnFallingEdge,

        [Description("Double Move (Rising Edge)")]
        DoubleMoveOnRisingEdge
    }
}
