/*
 * An extension method that returns an enum value's description text.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Zalretec.KMM.Models.Enumerations
{
    public static class EnumHandler
    {
        #region Functions
        public static string GetEnumDescription(this Enum value)
        {
            // The field is looked up by its name from ToString. A combined flags value, such as
            // "SPSSupport, ComCommand", or an unnamed number, such as (CanBitrates)42 giving "42",
            // finds no field, so fi is null.
            FieldInfo fi = value.GetType().GetField(value.ToString());

            if (fi?.GetCustomAttributes(typeof(DescriptionAttribute), false) is DescriptionAttribute[] attributes && attributes.Any())
            {
                return attributes.First().Description;
            }

            // This is the fallback when there is no field or no DescriptionAttribute; it returns
            // the ToString name, for example "Undefined".
            return value.ToString();
        }
        #endregion
    }
}
