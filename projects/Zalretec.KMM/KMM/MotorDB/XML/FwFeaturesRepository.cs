/*
 * Picks, among the stored features of one firmware article, the entry with the highest Version not
 * above the requested version, or null. It matches the MySQL repository's selection but filters in
 * memory.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Data;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.XML
{
    public class XmlFwFeaturesRepository : XmlRepository<FwFeaturesEntity>
    {
        public XmlFwFeaturesRepository(string directoryPath) : base(directoryPath)
        {
        }

        public FwFeaturesEntity Get(int firmwareArticleNumber, Version version)
        {
            // Uses the same packing as the MySQL repository: 2.5.7 becomes 0x25, then 0x2507, so
            // stored Version values must use this layout for the comparison to hold.
            ushort versions = (byte)version.Major;
            versions = (ushort)((byte)(versions << 4) + (byte)version.Minor);
            versions = (ushort)((ushort)(versions << 8) + (byte)version.Build);

            FwFeaturesEntity returnElement = null;
            foreach (FwFeaturesEntity element in GetAll().Values.Where(e => e.ArticleNumber == firmwareArticleNumber))
            {
                if (element.Version <= versions)
                {
                    if (returnElement == null || returnElement.Version < element.Version)
                    {
                        returnElement = element;
                    }
                }
            }

            return returnElement;
        }


    }
}
