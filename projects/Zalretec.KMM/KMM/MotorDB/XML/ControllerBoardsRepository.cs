/*
 * Declares XML repositories that add little or nothing to XmlRepository. The base names its file
 * after the runtime class, so each class here stores its entities in its own file, for example
 * XmlControllerBoardsRepository.xml. XmlControllerBoardsRepository gains article lookups, and
 * XmlHwFwCompatibilitiesRepository adds a search by two values.
 */
using Zalretec.KMM.MotorDB.Entities;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.XML
{
    public class XmlMotorDriversRepository : XmlRepository<MotorDriversEntity>
    {
        public XmlMotorDriversRepository(string directoryPath) : base(directoryPath) { }
    }

    public class XmlCommunicationInterfacesRepository : XmlRepository<CommunicationInterfacesEntity>
    {
        public XmlCommunicationInterfacesRepository(string directoryPath) : base(directoryPath) { }
    }

    public class XmlBootloadersRepository : XmlRepository<BootloadersEntity>
    {
        public XmlBootloadersRepository(string directoryPath) : base(directoryPath) { }
    }

    public class XmlSequenceSnippetsRepository : XmlRepository<SequenceSnippetsEntity>
    {
        public XmlSequenceSnippetsRepository(string directoryPath) : base(directoryPath) { }
    }
    public class XmlDatasetStatesRepository : XmlRepository<DatasetStatesEntity>
    {
        public XmlDatasetStatesRepository(string directoryPath) : base(directoryPath) { }
    }

    public class XmlControllerBoardsRepository : XmlArticleRepository<ControllerBoardsEntity>
    {
        public XmlControllerBoardsRepository(string directoryPath) : base(directoryPath) { }
    }

    public class XmlHwFwCompatibilitiesRepository : XmlRepository<HwFwCompatibilitiesEntity>
    {
        public XmlHwFwCompatibilitiesRepository(string directoryPath) : base(directoryPath) { }

        /// <summary>
        /// Scans all entries for the first one whose controller board ID and firmware article
        /// number both match, and returns null when none does. Among duplicates, the one returned
        /// depends on dictionary enumeration order.
        /// </summary>
        public HwFwCompatibilitiesEntity GetByLineBy2Values(int controllerBoardID, int firmwareArtNr)
        {
            foreach (KeyValuePair<int, HwFwCompatibilitiesEntity> element in GetAll())
            {
                if (element.Value.ControllerBoardID == controllerBoardID && element.Value.FirmwareArticleNumber == firmwareArtNr)
                {
                    return element.Value;
                }
            }
            return null;
        }
    }
}
