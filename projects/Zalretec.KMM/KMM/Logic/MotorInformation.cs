namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// Datasheet data of a motor.
    /// </summary>
    public class MotorInformation
    {
        #region Properties
        /// <summary>
        /// Product name shown as section title.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Article designation.
        /// </summary>
        public string ProductDesignation { get; set; }

        /// <summary>
        /// Article description.
        /// </summary>
        public string ProductDescription { get; set; }

        /// <summary>
        /// Article number and index, e.g. 100401.001.
        /// </summary>
        public string ArticleNumberAndIndex { get; set; }

        /// <summary>
        /// Motor type (rotary or linear).
        /// </summary>
        public string MotorType { get; set; }

        /// <summary>
        /// Rated current [mA].
        /// </summary>
        public int RatedCurrent { get; set; }

        /// <summary>
        /// Inductance [mH].
        /// </summary>
        public float Inductance { get; set; }

        /// <summary>
        /// Resistance [Ohm].
        /// </summary>
        public float Resistance { get; set; }

        /// <summary>
        /// Gear factor.
        /// </summary>
        public float GearFactor { get; set; }

        /// <summary>
        /// Maximum speed in voltage mode.
        /// </summary>
        public int MaxSpeedVoltageMode { get; set; }

        /// <summary>
        /// Maximum speed in current mode.
        /// </summary>
        public int MaxSpeedCurrentMode { get; set; }

        /// <summary>
        /// Holding torque [Nm].
        /// </summary>
        public float HoldingTorque { get; set; }

        /// <summary>
        /// Step size [°].
        /// </summary>
        public float StepSize { get; set; }

        /// <summary>
        /// Motor constant.
        /// </summary>
        public float MotorConstant { get; set; }
        #endregion
    }
}
