/*
 * Position units with display text in Description attributes. The enum uses
 * EnumDescriptionTypeConverter, and members number 0 to 2.
 */
using Zalretec.KMM.UI.WPF.Converters;
using System.ComponentModel;

namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum PositionUnit
    {
        [Description("µm")]
        Micrometer,

        [Description("°")]
        Degree,

        [Description("Æ")]
        Unknown
    }
}
