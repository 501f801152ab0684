using Zalretec.KMAPI.HAL.Interfaces;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model
{
    /// <summary>
    /// Software identity of a device. AvailableVersions has only a getter, so its dictionary is
    /// filled but never replaced.
    /// </summary>
    public class Firmware : IArticle
    {
        /// <summary>
        /// Article (Device) number. Identifies the software on a general level [e.g. '58012']
        /// </summary>
        public int ArticleNumber { get; internal set; }

        /// <summary>
        /// Article (Device) index. Identifies on a hw- or sw-revison level (but not informational) [e.g. '.003']
        /// </summary>
        public byte ArticleIndex { get; internal set; }

        /// <summary>
        /// Short software designation (e.g. 'Cheetah_fcr')
        /// </summary>
        public string ArticleDesignation { get; internal set; }

        /// <summary>
        /// Informational description of software [e.g. 'Fast-Control Ring']
        /// </summary>
        public string ArticleDescription { get; internal set; }

        /// <summary>
        /// Information about current version
        /// </summary>
        public System.Version Version { get; internal set; }


        public Firmware() { }
        public override string ToString()
        {
            // Pads the index to three digits: 58012 and 3 give "Cheetah_fcr (58012.003)".
            return $"{ArticleDesignation} ({ArticleNumber}.{ArticleIndex:000})";
        }

        /// <summary>
        /// Holds all available versions, but only in case of communication via device catalog
        /// </summary>
        public Dictionary<System.Version, string> AvailableVersions { get; } = new Dictionary<System.Version, string>();

    }
}
