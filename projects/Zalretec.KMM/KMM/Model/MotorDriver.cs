/*
 * Describes a motor driver by its designation and the micro-step options it offers in voltage and
 * current mode.
 */
using Zalretec.KMM.Model.Enumerations;
using System.Collections.Generic;

namespace Zalretec.KMM.Model
{
    public class MotorDriver
    {
        #region Constructors
        /// <summary>
        /// Both lists start empty rather than null, but their public setters can still replace
        /// them.
        /// </summary>
        public MotorDriver()
        {
            MicroStepsVoltageMode = new List<MicroSteps>();
            MicroStepsCurrentMode = new List<MicroSteps>();
        }
        #endregion

        #region Properties
        public string Designation { get; set; }
        public List<MicroSteps> MicroStepsVoltageMode { get; set; }
        public List<MicroSteps> MicroStepsCurrentMode { get; set; }
        #endregion
    }
}
