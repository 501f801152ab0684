/*
 * Collects the DescriptionAttribute texts of the public members of T.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Zalretec.KMM.Model.Enumerations
{
    public class DescriptionAttributes<T>
    {
        #region Constructors
        public DescriptionAttributes()
        {
            RetrieveAttributes();

            // This runs after RetrieveAttributes has filled Attributes. For CanBitrates, each
            // alias adds its text again, so "10 kbit/s" appears twice.
            Descriptions = Attributes.Select(x => x.Description).ToList();
        }
        #endregion

        #region Attributes
        protected List<DescriptionAttribute> Attributes = new List<DescriptionAttribute>();
        #endregion
        
        #region Functions
        private void RetrieveAttributes()
        {
            foreach (var attribute in typeof(T).GetMembers().SelectMany(member => member.GetCustomAttributes(typeof(DescriptionAttribute), true).Cast<DescriptionAttribute>()))
            {
                Attributes.Add(attribute);
            }
        }
        #endregion

        #region Properties
        public List<string> Descriptions { get; set; }
        #endregion
    }
}
