/*
 * Extension returning an enum member's first DescriptionAttribute text, even if empty, or else its
 * name; the field is found by the value's ToString, so the value must name a declared member.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    public static class EnumHandler
    {
        public static string GetEnumDescription(this Enum value)
        {
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Any())
            {
                return attributes.First().Description;
            }

            return value.ToString();
        }
    }
}
