using System.Collections.Generic;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

namespace Zalretec.KMAPI.HAL.Model.SettingPoints
{
    public class BitfieldSettingPoint : SettingPoint
    {
        /// <summary> Liest ein einzelnes Bit das Bitfeld </summary>
        public bool this[byte bit] { get { return ((DeviceValue & (1 << bit)) > 0); } }

        /// <summary> Zuordnung der Bitwerte zu Flag-Namen </summary>
        public IDictionary<byte, string> FlagsDictionary { get; } 

        #region Konstruktoren
        protected internal BitfieldSettingPoint(BitfieldSettingPoint other)
            : base(other)
        {
            // Shares the same dictionary instance, so flag edits on a copy show in the original.
            FlagsDictionary = other.FlagsDictionary;
        }

        /// <summary> Initialisiert einen leeren SettingPoint </summary>
        public BitfieldSettingPoint()
        {
            FlagsDictionary = new Dictionary<byte, string>();
        }
        #endregion
    }
}
