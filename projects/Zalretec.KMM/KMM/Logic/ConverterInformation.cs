namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// Datasheet data of a converter.
    /// </summary>
    public class ConverterInformation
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
        #endregion
    }
}
