using System.Collections.Generic;

namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// Rows of the datasheet's ordering table (one entry per part).
    /// </summary>
    public class OrderingInformation
    {
        #region Properties
        /// <summary>
        /// Part numbers (article number and index).
        /// </summary>
        public List<string> PartNumber { get; set; }

        /// <summary>
        /// Designations of the parts.
        /// </summary>
        public List<string> Designation { get; set; }

        /// <summary>
        /// Types of the parts (Drive System, Controller, Firmware, Motor, Converter).
        /// </summary>
        public List<string> Type { get; set; }
        #endregion
    }
}
