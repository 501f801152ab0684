using System;
using System.Collections.Generic;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

namespace Zalretec.KMAPI.HAL.Model.SettingPoints
{
    public class EnumSettingPoint : SettingPoint
    {
        public const string _UNKNWON_STRING = "UNKNOWN";
 
        /// <summary> Enum-Name des Device-Wertes (Fallback: "UNKNOWN") </summary>
        public string DeviceString { get { return !this.ListValues.ContainsKey(this.DeviceValue) ? _UNKNWON_STRING : this.ListValues[this.DeviceValue]; } }

        /// <summary> Enum-Name und -Wert gruppiert als Tuple </summary>
        public Tuple<uint, string> DeviceTuple { get { return new Tuple<uint,string>(this.DeviceValue, this.DeviceString); } }

        /// <summary> User values = User string </summary>
        public IDictionary<uint, string> ListValues { get; }

        #region Konstruktoren
        protected internal EnumSettingPoint(EnumSettingPoint other) : base(other) 
        {
            // The dictionary reference is shared, not copied, so entries added through a copy
            // appear in the original too.
            ListValues = other.ListValues;
        }

        /// <summary> Initialisiert einen leeren SettingPoint </summary>
        public EnumSettingPoint()
        {
            ListValues = new Dictionary<uint, string>();
        }
        #endregion
    }
}
