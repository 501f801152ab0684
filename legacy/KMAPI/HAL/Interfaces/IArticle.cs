namespace Zalretec.KMAPI.HAL.Interfaces
{
    /// <summary>
    /// Common identity of hardware and software articles. Firmware implements it directly and
    /// IDrive extends it. ArticleIndex is a byte, so it ranges 0 to 255.
    /// </summary>
    public interface IArticle
    {
        /// <summary>
        /// Article (Device/Software) number. Identifies the device/software on a general level [e.g. '1001' / '58012']
        /// </summary>
        int ArticleNumber { get; }

        /// <summary>
        /// Article index. Identifies on a hw- or sw-revison level (but not informational) [e.g. '.002' / '.003']
        /// </summary>
        byte ArticleIndex { get; }

        /// <summary>
        /// Short device/software designation (e.g. 'DAQ-08' / 'Cheetah_fcr')
        /// </summary>
        string ArticleDesignation { get; }

        /// <summary>
        /// Informational description of device/software [e.g. '8-channel analog input' / 'Fast-Control Ring']
        /// </summary>
        string ArticleDescription { get; }
    }
}
