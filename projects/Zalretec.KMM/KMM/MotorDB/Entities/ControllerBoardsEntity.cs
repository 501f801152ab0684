/*
 * Article row for a controller board. It adds a data state, three ...RID integers, voltage and
 * current ratings, eight IO values and a datasheet link to the article fields. Equality and
 * hashing come from ArticleEntity, and ToString gives a one-line label.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class ControllerBoardsEntity : ArticleEntity
    {
        #region Properties
        [Column("DataState", true)]
        [XmlAttribute("DataState")]
        public int DataState { get; set; }

        /// <summary>
        /// The ...RID properties are stored under column and XML attribute names without the RID
        /// suffix. Renaming a property therefore leaves the mapping intact, but changing the name
        /// inside an attribute does not.
        /// </summary>
        [Column("UserInterface", false)]
        [XmlAttribute("UserInterface")]
        public int UserInterfaceRID { get; set; }

        [Column("Bootloader", false)]
        [XmlAttribute("Bootloader")]
        public int BootloaderRID { get; set; }

        [Column("MotorDriver", false)]
        [XmlAttribute("MotorDriver")]
        public int MotorDriverRID { get; set; }

        /// <summary>
        /// MicroController starts as an empty string, whereas DatasheetLink has no initializer and
        /// stays null until it is set or read.
        /// </summary>
        [Column("MicroController", false)]
        [XmlAttribute("MicroController")]
        public string MicroController { get; set; } = string.Empty;

        [Column("RatedVoltage", false)]
        [XmlAttribute("RatedVoltage")]
        public int RatedVoltage { get; set; }

        [Column("MinVoltage", false)]
        [XmlAttribute("MinVoltage")]
        public int MinVoltage { get; set; }

        [Column("MaxVoltage", false)]
        [XmlAttribute("MaxVoltage")]
        public int MaxVoltage { get; set; }

        [Column("RatedCurrent", false)]
        [XmlAttribute("RatedCurrent")]
        public int RatedCurrent { get; set; }

        [Column("IO1", false)]
        [XmlAttribute("IO1")]
        public int IO1 { get; set; }

        [Column("IO2", false)]
        [XmlAttribute("IO2")]
        public int IO2 { get; set; }

        [Column("IO3", false)]
        [XmlAttribute("IO3")]
        public int IO3 { get; set; }

        [Column("IO4", false)]
        [XmlAttribute("IO4")]
        public int IO4 { get; set; }

        [Column("IO5", false)]
        [XmlAttribute("IO5")]
        public int IO5 { get; set; }

        [Column("IO6", false)]
        [XmlAttribute("IO6")]
        public int IO6 { get; set; }

        [Column("IO7", false)]
        [XmlAttribute("IO7")]
        public int IO7 { get; set; }

        [Column("IO8", false)]
        [XmlAttribute("IO8")]
        public int IO8 { get; set; }

        [Column("DatasheetLink", true)]
        [XmlAttribute("DatasheetLink")]
        public string DatasheetLink { get; set; }
        #endregion

        public override string ToString()
        {
            // Produces "ID - designation (product)". For ID 7, ArticleDesignation "A" and
            // ProductName "B", the result is "7 - A (B)".
            return $"{ID} - {ArticleDesignation} ({ProductName})";
        }
    }
}
