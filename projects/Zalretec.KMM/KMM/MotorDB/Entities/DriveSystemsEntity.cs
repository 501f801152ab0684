/*
 * Article row linking a controller board and a stepper motor through integer fields, with a data
 * state and a RoutedIOs value. The RID properties map to column and attribute names without the
 * suffix.
 */
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class DriveSystemsEntity : ArticleEntity
    {
        #region Properties
        [Column("DataState", true)]
        [XmlAttribute("DataState")]
        public int DataState { get; set; }

        [Column("ControllerBoard", true)]
        [XmlAttribute("ControllerBoard")]
        public int ControllerBoardRID { get; set; }

        [Column("StepperMotor", true)]
        [XmlAttribute("StepperMotor")]
        public int StepperMotorRID { get; set; }

        [Column("RoutedIOs", false)]
        [XmlAttribute("RoutedIOs")]
        public int RoutedIOs { get; set; }
        #endregion
    }
}
