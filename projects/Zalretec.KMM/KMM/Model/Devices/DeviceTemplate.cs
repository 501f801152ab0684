using System;
using System.Collections.Generic;

namespace Zalretec.KMM.Model.Devices
{
    /// <summary>
    /// Template for a device: name, article number and index, canned responses and tagged versions.
    /// </summary>
    public class DeviceTemplate
    {
        #region Constructors
        /// <summary>
        /// The generic device template constructor
        /// </summary>
        public DeviceTemplate()
        {
            // List<byte> keys compare by reference, so only the same list instance finds an entry.
            ResponseDictionary = new Dictionary<List<byte>, Func<List<byte>>>();
            TaggedVersions = new List<Version>();
        }
        #endregion
        #region Properties
        public string Name { get; set; }
        public int ArticleNumber { get; set; }
        public byte ArticleIndex { get; set; }
        /// <summary>
        /// ArticleNumber 1234 with ArticleIndex 5 gives "1234.005".
        /// </summary>
        public string ArticleNumberString => $"{ArticleNumber}.{ArticleIndex:000}";

        /// <summary>
        /// Dictionary containing all default device response messages and their response bytes as values
        /// </summary>
        public Dictionary<List<byte>, Func<List<byte>>> ResponseDictionary;

        /// <summary>
        /// List of all tagged versions
        /// </summary>
        public List<Version> TaggedVersions { get; }
        #endregion
    }
}
