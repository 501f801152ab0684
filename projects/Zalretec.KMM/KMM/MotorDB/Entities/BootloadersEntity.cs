/*
 * Row of a bootloader table with a designation and a file name, stored in the column FileName but
 * in the XML attribute Filename.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class BootloadersEntity : Entity
    {
        #region Properties
        [Column("Designation", true)]
        [XmlAttribute("Designation")]
        public string Designation { get; set; }

        [Column("FileName", true)]
        [XmlAttribute("Filename")]
        public string Filename { get; set; }
        #endregion
    }
}
