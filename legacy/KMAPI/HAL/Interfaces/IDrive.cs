using Zalretec.KMAPI.HAL.Model;

namespace Zalretec.KMAPI.HAL.Interfaces
{
    /// <summary>
    /// A device article. Its Firmware carries the software identity as a separate IArticle.
    /// </summary>
    public interface IDrive : IArticle
    {
        /// <summary>
        /// Unambiguous device identification number
        /// </summary>
        uint SerialNumber { get; }

        /// <summary>
        /// Version information for the bootloader
        /// </summary>
        string Bootloader { get; }

        /// <summary>
        /// Version information for the firmware, contains the current version plus possible upgrades
        /// </summary>
        Firmware Firmware { get; }
    }
}
