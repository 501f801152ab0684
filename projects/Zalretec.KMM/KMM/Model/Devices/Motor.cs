using Zalretec.KM.Framework.Interfaces.Motors;
using Zalretec.KMAPI.HAL;
using System;

namespace Zalretec.KMM.Model.Devices
{
    /// <summary>
    /// Abstract base for motor articles. It holds electrical, speed and mechanical data.
    /// </summary>
    public abstract class Motor : Article, IMotor
    {
        #region Constructors
        public Motor() : base()
        {

        }

        /// <summary>
        /// Sets only DatasheetLink. The rating, size and speed properties declared in this class
        /// are not assigned here.
        /// </summary>
        protected Motor(Motor other) : base(other)
        {
            DatasheetLink = other.DatasheetLink;
        }

        #endregion

        #region Properties

        /// <summary>
        /// NenndreiphasenstromA
        /// </summary>
        public int RatedCurrent { get; set; }

        /// <summary>
        /// Induktivität in mH
        /// </summary>
        public float Inductance { get; set; }

        /// <summary>
        /// Widerstand in Ohm
        /// </summary>
        public float Resistance { get; set; }
        /// <summary>
        /// GearFactor and the properties from ShaftDiameter on carry no unit in this class.
        /// </summary>
        public float GearFactor { get; set; }

        /// <summary>
        /// Max. Drehzahl bzw. Geschwindigkeit im Spannungsmodus in rpm bzw. U/min
        /// </summary>
        public int MaxSpeedVoltageMode { get; set; }

        /// <summary>
        /// Max. Drehzahl bzw. Geschwindigkeit im Stromsmodus in rpm bzw. U/min
        /// </summary>
        public int MaxSpeedCurrentMode { get; set; }

        /// <summary>
        /// Anzahl der Motor-Kabel
        /// </summary>
        public int NofLeads { get; set; }

        /// <summary>
        /// Bauhöhe in mm
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Baubreite in mm
        /// </summary>
        public int Width { get; set; }


        /// <summary>
        /// Baulänge in mm
        /// </summary>
        public int Length { get; set; }
        public int ShaftDiameter { get; set; }

        public int ShaftLength { get; set; }

        public int Weight { get; set; }

        public string Information { get; set; }

        public Uri DatasheetLink { get; set; }


        #endregion

    }
}
