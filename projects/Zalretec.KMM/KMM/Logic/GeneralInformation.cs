namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// Data of the datasheet's main title.
    /// </summary>
    public class GeneralInformation
    {
        #region Properties
        /// <summary>
        /// Title line of the datasheet.
        /// </summary>
        public string MainTitle { get; set; }

        /// <summary>
        /// Product name; also names the PDF file.
        /// </summary>
        public string MainProductName { get; set; }

        /// <summary>
        /// Description of the product.
        /// </summary>
        public string MainProductDescription { get; set; }

        /// <summary>
        /// Communication interface of the product.
        /// </summary>
        public string MainInterface { get; set; }
        #endregion
    }
}
