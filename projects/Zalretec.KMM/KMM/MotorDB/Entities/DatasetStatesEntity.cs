/*
 * Row pairing a dataset state's designation with a Released flag, which the MySQL reader fills
 * through its bool branch.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class DatasetStatesEntity : Entity
    {
        #region Properties
        [Column("Designation", true)]
        [XmlAttribute("Designation")]
        public string Designation { get; set; }

        [Column("Released", true)]
        [XmlAttribute("Released")]
        public bool Released { get; set; }
        #endregion
    }
}
