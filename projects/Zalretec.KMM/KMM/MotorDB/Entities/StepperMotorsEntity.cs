/*
 * Describes one stepper motor both as a database row and as an XML element, extending
 * ArticleEntity with electrical, mechanical and dimensional data. Each property pairs a Column
 * attribute with an XmlAttribute of the same name, so a value read from either source lands in the
 * same property. The one exception is the datasheet link, which is kept out of XML.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class StepperMotorsEntity : ArticleEntity
    {
        [Column("HoldingTorque", false)]
        [XmlAttribute("HoldingTorque")]
        public float HoldingTorque { get; set; }

        [Column("StepSize", false)]
        [XmlAttribute("StepSize")]
        public float StepSize { get; set; }

        [Column("RatedCurrent", false)]
        [XmlAttribute("RatedCurrent")]
        public int RatedCurrent { get; set; }

        [Column("Inductance", false)]
        [XmlAttribute("Inductance")]
        public float Inductance { get; set; }

        [Column("Resistance", false)]
        [XmlAttribute("Resistance")]
        public float Resistance { get; set; }

        [Column("MotorConstant", false)]
        [XmlAttribute("MotorConstant")]
        public float MotorConstant { get; set; }

        [Column("GearFactor", false)]
        [XmlAttribute("GearFactor")]
        public float GearFactor { get; set; }

        [Column("MaxSpeedVoltageMode", false)]
        [XmlAttribute("MaxSpeedVoltageMode")]
        public int MaxSpeedVoltageMode { get; set; }

        [Column("MaxSpeedCurrentMode", false)]
        [XmlAttribute("MaxSpeedCurrentMode")]
        public int MaxSpeedCurrentMode { get; set; }

        [Column("Information", false)]
        [XmlAttribute("Information")]
        public string Information { get; set; }

        [Column("LinearMotor", false)]
        [XmlAttribute("LinearMotor")]
        public bool LinearMotor { get; set; }

        /// <summary>
        /// DataState is the only member here whose Column attribute passes true as its second
        /// argument, the same form FwFeaturesEntity uses for its identifying and script fields.
        /// </summary>
        [Column("DataState", true)]
        [XmlAttribute("DataState")]
        public int DataState { get; set; }

        [Column("NofLeads", false)]
        [XmlAttribute("NofLeads")]
        public int NofLeads { get; set; }

        [Column("Height", false)]
        [XmlAttribute("Height")]
        public int Height { get; set; }

        [Column("Width", false)]
        [XmlAttribute("Width")]
        public int Width { get; set; }

        [Column("Length", false)]
        [XmlAttribute("Length")]
        public int Length { get; set; }

        [Column("ShaftDiameter", false)]
        [XmlAttribute("ShaftDiameter")]
        public int ShaftDiameter { get; set; }

        [Column("ShaftLength", false)]
        [XmlAttribute("ShaftLength")]
        public int ShaftLength { get; set; }

        [Column("Weight", false)]
        [XmlAttribute("Weight")]
        public int Weight { get; set; }

        /// <summary>
        /// The column name spells DataSheetLink with a capital S, while the property uses
        /// Datasheet. XmlIgnore keeps this value out of XML. The empty-string default means a new
        /// instance never holds null here, unlike Information, whose null value XmlSerializer omits
        /// when writing.
        /// </summary>
        [Column("DataSheetLink", false)]
        [XmlIgnore]
        public string DatasheetLink { get; set; } = string.Empty;
    }
}
