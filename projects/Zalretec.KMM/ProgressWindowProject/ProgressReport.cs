namespace ProgressWindowProject
{
    /// <summary>
    /// Progress of a long running operation, as shown by the progress window.
    /// </summary>
    public class ProgressReport
    {
        #region Properties

        /// <summary>
        /// Current progress.
        /// </summary>
        public int CurrentProgress { get; set; }

        /// <summary>
        /// Progress at completion.
        /// </summary>
        public int TotalProgress { get; set; }

        /// <summary>
        /// Text describing the current step.
        /// </summary>
        public string ProgressMessage { get; set; }

        #endregion
    }
}
