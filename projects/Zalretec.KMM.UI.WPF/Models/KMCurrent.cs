namespace Zalretec.KMM.UI.WPF.Models
{
    /// <summary>
    /// State of the operation currently running on a KannMOTION device.
    /// </summary>
    public static class KMCurrent
    {
        #region Properties

        /// <summary>
        /// True while the device's memory is written persistently (set while a sequence is programmed into the flash).
        /// </summary>
        public static bool PersistToFlash { get; set; }

        #endregion Properties
    }
}
