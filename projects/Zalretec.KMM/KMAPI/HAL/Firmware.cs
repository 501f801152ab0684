/*
 * Describes a firmware article with its version, the versions listed as available, and
 * build-related strings. Firmware sorts by article number first and by version within the same
 * article number.
 */
using Zalretec.KM.Framework.Interfaces;
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL
{
    public class Firmware : Article, IFirmware, IComparable<IFirmware>
    {
        public Version Version { get; internal set; }
        /// <summary>
        /// Starts as an empty dictionary rather than null.
        /// </summary>
        public Dictionary<Version, String> AvailableFWVersions { get; internal set; } = new Dictionary<Version, String>();

        public String Processor { get; internal set; }

        public String LinkerScript { get; internal set; }

        public String StartupScript { get; internal set; }

        public String UserDefines { get; internal set; }

        /// <summary>
        /// A null other sorts before this one. For the same article number, 1.10 compares greater
        /// than 1.2, because Version compares its parts numerically.
        /// </summary>
        public int CompareTo(IFirmware other)
        {
            if (other is null)
                return 1;

            // check the article number
            if (this.ArticleNumber != other.ArticleNumber)
                return ArticleNumber.CompareTo(other.ArticleNumber);

            return this.Version.CompareTo(other.Version);
        }
	}
}
