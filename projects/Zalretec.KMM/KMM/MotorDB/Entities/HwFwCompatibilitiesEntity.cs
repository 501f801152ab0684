/*
 * Row tying a controller board to a firmware article, with the lowest and highest firmware version
 * held as plain integers.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class HwFwCompatibilitiesEntity : Entity
    {
        #region Properties
        /// <summary>
        /// The column is named ControllerBoard, while the XML attribute is ControllerBoardID.
        /// </summary>
        [Column("ControllerBoard", true)]
        [XmlAttribute("ControllerBoardID")]
        public int ControllerBoardID { get; set; }

        /// <summary>
        /// ArticleNumber der Firmware
        /// </summary>
        [Column("FirmwareArticleNumber", true)]
        [XmlAttribute("FirmwareArticleNumber")]
        public int FirmwareArticleNumber { get; set; }

        // z.B. 0x0600
        [Column("FirmwareVersionMin", true)]
        [XmlAttribute("FirmwareVersionMin")]
        public int FirmwareVersionMin { get; set; }

        // z.B. 0xFFFF
        [Column("FirmwareVersionMax", true)]
        [XmlAttribute("FirmwareVersionMax")]
        public int FirmwareVersionMax { get; set; }
        #endregion
    }
}
