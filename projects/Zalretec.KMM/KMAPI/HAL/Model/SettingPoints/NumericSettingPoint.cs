using System;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

namespace Zalretec.KMAPI.HAL.Model.SettingPoints
{
    public class NumericSettingPoint : SettingPoint
    {
        public byte Digits { get; set; }

        public float Factor { get; set; } = 1f;

        public string Formula { get; set; }

        public double FormattedValue 
        { 
            get
            {
                return Math.Round(String.IsNullOrEmpty(this.Formula) ? this.DeviceValue * (double)this.Factor : Zalretec.Formulator.Formulator.ApplyFormula(this.DeviceValue, this.Formula), this.Digits);

            }
        }
        #region Konstruktoren
        protected internal NumericSettingPoint(NumericSettingPoint other) : base(other) 
        {
            Factor = other.Factor;
            Digits = other.Digits;
            Formula = other.Formula;
        }

        /// <summary> Initialisiert einen leeren SettingPoint </summary>
        public NumericSettingPoint() { }
        #endregion

        public void Write(double formattedValue)
        {
            // Wert vor dem Schreiben rückrechnen, damit  das Gerät den errechneten Wert schreibt
            // und nicht reinen Faktor * Value

            // Problem: Runden (Math.Round) kappt die Nachkommastellen (ClampLimit @ 10,01 bleibt @ 10)

            // Eine Formel wird als Gerade durch f(0) und f(1) umgekehrt
            double offset = String.IsNullOrEmpty(this.Formula) ? 0 : Zalretec.Formulator.Formulator.ApplyFormula(0, this.Formula);
            double slope = String.IsNullOrEmpty(this.Formula) ? this.Factor : Zalretec.Formulator.Formulator.ApplyFormula(1, this.Formula) - offset;
            base.Write((uint)Math.Round((formattedValue - offset) / slope));
        }
    }
}
