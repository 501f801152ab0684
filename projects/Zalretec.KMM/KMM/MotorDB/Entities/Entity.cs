/*
 * Root of every MotorDB row type, supplying the integer ID column and ID-based equality.
 */
using System;
using System.Xml.Serialization;

namespace Zalretec.KMM.MotorDB.Entities
{
    public abstract class Entity
    {
        #region Properties
        /// <summary>
        /// Eindeutige ID des Datensatzes.
        /// </summary>
        [Column("ID", true)]
        [XmlAttribute("ID")]
        public int ID { get; set; }
        #endregion

        public static bool operator ==(Entity a, Entity b)
        {
            // Two null references compare equal. A null and an instance never do, because a lifted
            // comparison of null with a value is false.
            return a?.ID == b?.ID;
        }

        public static bool operator !=(Entity a, Entity b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly here, unlike the == operator, which compares
            // only IDs.
            if ((obj == null) || (!GetType().Equals(obj.GetType())))
            {
                return false;
            }

            Entity item = (Entity)obj;
            return item.ID == ID;
        }

        public override int GetHashCode()
        {
            return this.ID.GetHashCode();
        }
    }
}
