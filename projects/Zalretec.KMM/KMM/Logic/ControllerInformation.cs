using System.Collections.Generic;
using Zalretec.KMM.Model.Enumerations;

namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// Datasheet data of a controller board.
    /// </summary>
    public class ControllerInformation
    {
        #region Properties
        /// <summary>
        /// Product name shown as section title.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Article designation.
        /// </summary>
        public string ProductDesignation { get; set; }

        /// <summary>
        /// Article description.
        /// </summary>
        public string ProductDescription { get; set; }

        /// <summary>
        /// Article number and index, e.g. 100401.001.
        /// </summary>
        public string ArticleNumberAndIndex { get; set; }

        /// <summary>
        /// Communication interface.
        /// </summary>
        public string ComInterface { get; set; }

        /// <summary>
        /// Rated voltage [V].
        /// </summary>
        public int RatedVoltage { get; set; }

        /// <summary>
        /// Minimum voltage [V].
        /// </summary>
        public int MinVoltage { get; set; }

        /// <summary>
        /// Maximum voltage [V].
        /// </summary>
        public int MaxVoltage { get; set; }

        /// <summary>
        /// Rated current.
        /// </summary>
        public int RatedCurrent { get; set; }

        /// <summary>
        /// Finest micro step in voltage mode.
        /// </summary>
        public MicroSteps MicrostepsVM { get; set; }

        /// <summary>
        /// Finest micro step in current mode.
        /// </summary>
        public MicroSteps MicrostepsCM { get; set; }

        /// <summary>
        /// Configurable IOs by pin number.
        /// </summary>
        public Dictionary<int, IoTypes> IOs { get; set; }

        /// <summary>
        /// Firmware of the controller board.
        /// </summary>
        public FirmwareInformation Firmware { get; set; }
        #endregion
    }
}
