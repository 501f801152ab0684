namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// Datasheet data of a firmware.
    /// </summary>
    public class FirmwareInformation
    {
        #region Properties
        /// <summary>
        /// Article designation of the firmware.
        /// </summary>
        public string ArticleDesignation { get; set; }

        /// <summary>
        /// Article number and index of the firmware.
        /// </summary>
        public string ArticleNumberAndIndex { get; set; }
        #endregion
    }
}
