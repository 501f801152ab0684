/*
 * Reads a fixed command with no parameters and splits the reply across the table's data points.
 * AssignConnection binds a delegate that sends Command and asks for Length bytes. Update calls it,
 * keeps the whole reply in RawValue and gives each point its slice in list order.
 */
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL.Model.Tables
{
    public class DataTable : Table, IDataTable
    {
        private Func<List<byte>> _SendFunction = null;

        public IDataPoint this[int indexer]
        {
            get { return _DataPointsList[indexer]; }
        }

        public DateTime Timestamp { get; private set; }

        public int Count
        {
            get { return _DataPointsList.Count; }
        }

        public int Length
        {
            get { return _DataPointsList.Sum(p => p.Size); }
        }

        public List<byte> RawValue { get; private set; }

        public List<IDataPoint> _DataPointsList = new List<IDataPoint>();

        /// <summary>
        /// Copies only the base fields; the copy has no connection, so its Update returns false
        /// until AssignConnection is called on it.
        /// </summary>
        protected DataTable(DataTable other)
            : base(other)
        {
        }

        public DataTable() : base()
        {
        }

        public DataTable(Table dataTable) : base(dataTable)
        {
        }

        internal void AssignConnection(SerialCommunicator serialCommunicator)
        {
            _SendFunction = () =>
            {
                return serialCommunicator.Send(Command, Length);
            };
        }

        public override string ToString()
        {
            return String.Format("{0} ({1}) | {2}", Information, Command, Timestamp);
        }

        #region IEnumerator

        public IEnumerator GetEnumerator()
        {
            return _DataPointsList.GetEnumerator();
        }

        IEnumerator<IDataPoint> IEnumerable<IDataPoint>.GetEnumerator()
        {
            return _DataPointsList.GetEnumerator();
        }

        #endregion IEnumerator

        #region IDataTable

        public bool Update()
        {
            // Any failure while sending returns false and leaves RawValue, the data points and
            // Timestamp untouched; a missing connection counts, because calling the null delegate
            // throws. A short reply is not caught here: the slicing below throws.
            try
            {
                RawValue = _SendFunction();
            }
            catch
            {
                return false;
            }
            
            int index = 0;

            // Slices as CommandTable.Send does: each point takes the next Size bytes, so offsets
            // follow list order.
            foreach (DataPoint dataPoint in this)
            {
                byte[] tmpArray = new byte[dataPoint.Size];

                for (int i = 0; i < dataPoint.Size; i++)
                {
                    tmpArray[i] = RawValue[index + i];
                }

                dataPoint.AssignRawValue(tmpArray);

                index += dataPoint.Size;
            }

            Timestamp = DateTime.Now;
            return true;
        }

        #endregion IDataTable
    }
}
