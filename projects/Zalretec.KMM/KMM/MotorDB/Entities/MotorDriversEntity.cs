/*
 * Row for a motor driver with its designation and two microstep values, one for voltage mode and
 * one for current mode. The two column names differ in capitalisation.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class MotorDriversEntity : Entity
    {
        #region Properties
        [Column("Designation", true)]
        [XmlAttribute("Designation")]
        public string Designation { get; set; }

        [Column("MicrostepsVoltageMode", true)]
        [XmlAttribute("MicrostepsVoltageMode")]
        public int MicrostepsVoltageMode { get; set; }


        [Column("MicroStepsCurrentMode", true)]
        [XmlAttribute("MicroStepsCurrentMode")]
        public int MicroStepsCurrentMode { get; set; }
        #endregion
    }
}
