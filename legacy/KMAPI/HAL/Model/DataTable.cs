/*
 * DataTable is the shared base of the command, event, online and tracking tables: an ordered list
 * of data points tied to one Command. The list order decides how subclasses split a reply, since
 * each point takes the next Size bytes. ByteSize is the total number of bytes they request.
 * Subclasses bind to a Drive through AssignConnection.
 */
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Model;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL.Model
{
    /// <summary>
    /// Abstract Base-Class describing a group of data-points (either online, trackiung, command or event)
    /// </summary>
    public abstract class DataTable : IEnumerable<DataPoint>
    {

        #region PUBLIC PROPERTIES
        public string Command { get; internal set; }

        public string Information { get; internal set; }

        public virtual DataPoint this[int indexer] => _DataPointsList[indexer];

        public int Count => _DataPointsList.Count;

        /// <summary>
        /// Recomputed on every read; point sizes 2, 4 and 1 give 7.
        /// </summary>
        public int ByteSize => _DataPointsList.Select(p => p.Size).Sum();

        public UserLevel UserLevel { get; internal set; } = UserLevel.Standard | UserLevel.Maintainer | UserLevel.Expert | UserLevel.Admin;
        #endregion


        #region PROTECTED 
        /// <summary>
        /// Copy constructors pass this list by reference, so copies share the same point objects.
        /// </summary>
        internal List<DataPoint> _DataPointsList = new List<DataPoint>();
        #endregion



        #region CTOR 
        protected DataTable(DataTable other)
        {
            _DataPointsList = other._DataPointsList;
            Command = other.Command;
            Information = other.Information;
            this.UserLevel = other.UserLevel;
        }
        public DataTable() { }
        #endregion


        #region PUBLIC MEMBER
        public override string ToString()
        {
            return Information + " (" + Command + ")";
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _DataPointsList.GetEnumerator();
        }

        System.Collections.Generic.IEnumerator<DataPoint> System.Collections.Generic.IEnumerable<DataPoint>.GetEnumerator()
        {
            return _DataPointsList.GetEnumerator();
        }

        public string Print(int tabs)
        {
            // tab prefixes the header, and kab starts each point on a new line one tab deeper.
            // With tabs 1, this gives '\tInfo (Cmd)' followed by '\n\t\tName:Value' for each
            // point.
            var tab = string.Empty;
            var kab = "\n\t";
            for (int i = 0; i < tabs; i++)
            {
                tab += '\t';
                kab += '\t';
            }

            var output = "$TABS$" + Information + " (" + Command + ")";
            for (int i = 0; i < Count; i++)
            {
                // Reads each point's Value, so every point needs a raw value assigned before Print
                // runs.
                output += $"$$TABS$${this[i].Name}:{this[i].Value}";
            }
            // '$$TABS$$' is replaced first because it contains '$TABS$'; the other order would
            // leave stray dollar signs around each tab.
            return output.Replace("$$TABS$$", kab).Replace("$TABS$", tab);
        }
        #endregion


        #region INTERNAL MEMBER
        public abstract void AssignConnection(Drive drive);
        #endregion
    }
}
