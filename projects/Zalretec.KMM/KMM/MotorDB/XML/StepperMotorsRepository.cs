/*
 * Stores StepperMotorsEntity in its own XML file, with article-number lookups from
 * XmlArticleRepository.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.XML
{
    public class XmlStepperMotorsRepository : XmlArticleRepository<StepperMotorsEntity>
    {
        public XmlStepperMotorsRepository(string directoryPath) : base(directoryPath) { }
    }



}
