/*
 * Entity carrying only a nullable value that is excluded from XML and from column mapping.
 */
using System;
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class DriveFactorySettingsEntity : Entity
    {
        [XmlIgnore]
        public Nullable<UInt32> Value { get; set; } = null;
    }
}
