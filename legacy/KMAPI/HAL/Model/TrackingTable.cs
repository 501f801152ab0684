/*
 * A TrackingTable polls a fixed command. AssignConnection binds a request for Command with the
 * expected ByteSize. Update slices the reply into the points in list order, giving each point Size
 * bytes, and then stamps Timestamp.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model
{
    public class TrackingTable : DataTable
    {
        #region DELEGATES
        private Func<List<byte>> _SendFunction;
        #endregion


        #region PUBLIC PROPERTIES
        /// <summary>
        /// Time of the last time the data-table has been updated by a call of 'Update()'
        /// </summary>
        public DateTime Timestamp { get; private set; }
        #endregion


        #region CTOR
        protected TrackingTable(TrackingTable other) : base(other) { }
        public TrackingTable() { }
        public TrackingTable(DataTable dataTable) : base(dataTable) { }
        #endregion


        #region PUBLIC MEMBER
        public override string ToString()
        {
            return $"{Information} ({Command}) | {Timestamp}";
        }
        #endregion


        #region INTERNAL 
        public override void AssignConnection(Drive drive)
        {
            _SendFunction = () => drive.Send(Command, ByteSize);
        }

        public void Update()
        {
            // The invoke is null-conditional, so an unbound table gets null data. The update then
            // succeeds, with a new Timestamp, only when the table has no points.
            var data = _SendFunction?.Invoke();
            int counter = 0;
            foreach (var item in this)
            {
                byte[] bytes = new byte[item.Size];
                for (int i = 0; i < item.Size; i++)
                {
                    // Point bytes start at counter; sizes 1 and 2 take byte 0 and bytes 1–2 of the
                    // reply.
                    bytes[i] = data[counter + i];
                }
                item.AssignRawValue(bytes);
                counter += item.Size;
            }
            // Reached only when every point was filled; a short reply throws first and leaves the
            // old time.
            Timestamp = DateTime.Now;
        }
        #endregion
    }
}
