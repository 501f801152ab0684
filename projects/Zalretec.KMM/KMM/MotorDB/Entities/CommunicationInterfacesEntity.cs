/*
 * Row holding a communication interface's designation and protocol link, mapped to a database
 * column and an XML attribute of the same name.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class CommunicationInterfacesEntity : Entity
    {
        #region Properties
        [Column("Designation", true)]
        [XmlAttribute("Designation")]
        public string Designation { get; set; }

        [Column("ProtocolLink", true)]
        [XmlAttribute("ProtocolLink")]
        public string ProtocolLink { get; set; }
        #endregion
    }
}
