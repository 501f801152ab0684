/*
 * Tracks a subscription to event data. Subscribing and unsubscribing go through delegates that
 * AssignConnection binds to this table. When Invoke receives a payload, the bytes are spread
 * across DataPoints in list order, and then EventReceived is raised with the full payload.
 */
using Zalretec.KMAPI.HAL.Model.DataPoints;
using System;
using System.Collections.Generic;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

namespace Zalretec.KMAPI.HAL.Model.Tables
{
    public class EventTable : Table, IEventTable
    {
        private Func<bool> _SubscribeFunction = null;

        private Func<bool> _UnsubscribeFunction = null;

        public bool Subscribed { get; private set; }

        /// <summary>
        /// Set directly rather than summed from the data point sizes as the command and data tables
        /// do.
        /// </summary>
        public byte Length { get; internal set; }

        public List<IDataPoint> DataPoints { get; internal set; }

        public event EventHandler<List<byte>> EventReceived;

        /// <summary>
        /// The copied delegates were bound with the original table as their argument, so
        /// subscribing through a copy passes the original, not the copy; DataPoints is not copied.
        /// </summary>
        protected EventTable(EventTable other)
            : base(other)
        {
            _SubscribeFunction = other._SubscribeFunction;

            _UnsubscribeFunction = other._UnsubscribeFunction;

            Subscribed = other.Subscribed;

            Length = other.Length;
        }

        public EventTable() : base() { }

        public EventTable(Table dataTable) : base(dataTable) { }

        /// <summary>
        /// Wrapping binds this table as the argument, so callers of Subscribe and Unsubscribe need
        /// not pass it.
        /// </summary>
        internal void AssignConnection(Func<EventTable, bool> subscribeFunction, Func<EventTable, bool> unsubscribeFunction)
        {
            _SubscribeFunction = () => { return subscribeFunction(this); };

            _UnsubscribeFunction = () => { return unsubscribeFunction(this); };
        }
        
        /// <summary>
        /// DataPoints must be set and data must cover the sum of their sizes; otherwise slicing
        /// throws before EventReceived fires.
        /// </summary>
        internal void Invoke(List<byte> data)
        {
            int index = 0;

            foreach (DataPoint dataPoint in DataPoints)
            {
                byte[] tmpArray = new byte[dataPoint.Size];

                for (int i = 0; i < dataPoint.Size; i++)
                {
                    tmpArray[i] = data[index + i];
                }

                dataPoint.AssignRawValue(tmpArray);

                index += dataPoint.Size;
            }

            EventReceived?.Invoke(this, data);
        }

        public override string ToString()
        {
            return String.Format("{0} {1} | ABO {2}", Command, Information, Subscribed);
        }

        #region IEventTable

        public bool Subscribe()
        {
            // True only when a bound function exists and returns true; an unbound table reports
            // false.
            if (_SubscribeFunction?.Invoke() == true)
            {
                Subscribed = true;
            }
            else
            {
                Subscribed = false;
            }

            return Subscribed;
        }

        public bool Unsubscribe()
        {
            // The unsubscribe result is ignored; the table always ends up unsubscribed and reports
            // success.
            _UnsubscribeFunction?.Invoke();
            Subscribed = false;
            return true;
        }

        #endregion IEventTable
    }
}
