/*
 * Entity holding a single text column, AnalogInputValueConverted, besides the inherited ID.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class SequenceSnippetsEntity : Entity
    {
        [Column("AnalogInputValueConverted", true)]
        [XmlAttribute("AnalogInputValueConverted")]
        public string AnalogInputValueConverted { get; set; }
    }
}
