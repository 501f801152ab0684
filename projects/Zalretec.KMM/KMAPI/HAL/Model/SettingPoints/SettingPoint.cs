using System;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

namespace Zalretec.KMAPI.HAL.Model.SettingPoints
{
    /// <summary>
    /// One device parameter addressed by Index and SubIndex. Reads and writes go through the
    /// delegates, and DeviceValue holds the last value read.
    /// </summary>
    public abstract class SettingPoint : ISettingPoint
    {
        #region Felder
        /// <summary> Lesefunktion (SGM+, ID) für den letzten Wert des Datenpunkts
        /// Pflichtfeld </summary>
        internal Func<int, int, uint> _ReadFunction;

        /// <summary> Schreibfunktion für den letztem Wert des Datenpunkts 
        /// Datentyp: read-write</summary>
        internal Action<int, int, uint> _WriteAction;
        #endregion

        #region Eigenschaften
        /// <summary> Objektname in der HAL-Datei 
        /// Pflichtfeld </summary>
        public string Name { get; set; }

        /// <summary> Real-Datentyp für den korrekten Cast der Werte 
        /// Pflichtfeld </summary>
        public DataType DataType { get; set; }

        /// <summary> Objekt-Index (SGM bzw. ID) 
        /// Pflichtfeld </summary>
        public int Index { get; set; }

        /// <summary> Sub-Index (nur für ID-Objekte)
        /// kann null sein </summary>
        public int? SubIndex { get; internal set; }

        /// <summary> Datenpunkt-Einheit 
        /// kann leer sein </summary>
        public string Unit { get; set; }

        /// <summary> Zeitstempel des letzten Lesezugriffs </summary>
        public DateTime Timestamp { get; private set; }

        /// <summary> Rohwert, wie er vom Gerät bezogen wurde 
        /// Pflichtfeld </summary>
        public uint DeviceValue { get; private set; }

        /// <summary> Zugriffsart für den Datenpunkt 
        /// Nur read-write-Datenpunkte werden geschrieben</summary>
        public AccessType Access { get; set; }

        /// <summary> Zeigt an, ob nach dem Schreiben ein Regler-Neustart erforderlich ist </summary>
        public bool NeedsReset { get; set; }

        /// <summary> Entspricht der entsprechenden Spalte in der FWS-DB und der Attribut-Spalte in den .hal-Locks für die Factory-Einstellungen </summary>
        public string FactorySettingColumn { get; internal set; }

        public KMMTag? KMMTag { get; internal set; }
        #endregion

        #region Konstruktoren
        /// <summary>
        /// Copies all fields, including the delegates and the last DeviceValue and Timestamp. Reads
        /// and writes on the copy therefore reach the same device.
        /// </summary>
        protected internal SettingPoint(SettingPoint other)
        {
            this._ReadFunction = other._ReadFunction;
            this._WriteAction = other._WriteAction;
            this.Name = other.Name;
            this.DataType = other.DataType;
            this.Index = other.Index;
            this.SubIndex = other.SubIndex;
            this.Unit = other.Unit;
            this.Timestamp = other.Timestamp;
            this.DeviceValue = other.DeviceValue;
            this.Access = other.Access;
            this.NeedsReset = other.NeedsReset;
            this.FactorySettingColumn = other.FactorySettingColumn;
            this.KMMTag = other.KMMTag;
        }

        /// <summary> Initialisiert einen leeren SettingPoint </summary>
        public SettingPoint()
        {
        }
        #endregion

        #region Methods
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Reads the device value and returns it. Throws ApplicationException when no read function
        /// is set.
        /// </summary>
        public virtual uint Update()
        {
            if (this._ReadFunction != null)
            {
                // The timestamp is set before the read, so a read that throws still changes
                // Timestamp.
                this.Timestamp = DateTime.Now;
                switch (this.DataType)
                {
                    // 8 Bit
                    case DataType.Boolean:
                    case DataType.Float8:
                    case DataType.Int8:
                    case DataType.Enum8:
                        // A null SubIndex is passed to the read function as 0.
                        this.DeviceValue = 0xFF & this._ReadFunction.Invoke(this.Index, this.SubIndex.GetValueOrDefault());
                        break;
                    // 16 Bit
                    case DataType.Float16:
                    case DataType.Int16:
                    case DataType.Enum16:
                        this.DeviceValue = 0xFFFF & this._ReadFunction.Invoke(this.Index, this.SubIndex.GetValueOrDefault());
                        break;
                    // 32 Bit
                    case DataType.Float32:
                    case DataType.Int32:
                    case DataType.Enum32:
                        this.DeviceValue = 0xFFFF_FFFF & this._ReadFunction.Invoke(this.Index, this.SubIndex.GetValueOrDefault());
                        break;
                    // Types not listed keep the full value as returned.
                    default:
                        this.DeviceValue = this._ReadFunction.Invoke(this.Index, this.SubIndex.GetValueOrDefault());
                        break;
                }
                return this.DeviceValue;

            }
            throw new ApplicationException(String.Format("No read function defined for setting point {0}", this));
        }

        /// <summary>
        /// Passes the value on unchanged. DeviceValue and Timestamp are not updated, so they keep
        /// the last read until Update runs.
        /// </summary>
        public virtual void Write(uint value)
        {
            if (this._WriteAction != null)
            {
                this._WriteAction.Invoke(this.Index, this.SubIndex.GetValueOrDefault(), value);
            }
            else
            {
                // Thrown when no write action is set.
                throw new ApplicationException(String.Format("No write function defined for setting point {0}", this));
            }
        }
        #endregion
    }
}
