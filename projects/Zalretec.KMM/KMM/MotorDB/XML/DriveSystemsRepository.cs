/*
 * Stores DriveSystemsEntity in its own XML file and gains article-number lookups from
 * XmlArticleRepository.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.IO.Ports;

using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.XML
{
    public class XmlDriveSystemsRepository : XmlArticleRepository<DriveSystemsEntity>
    {
        public XmlDriveSystemsRepository(string directoryPath) : base(directoryPath) { }

        
    }
}
