/*
 * An EventTable follows a device event stream keyed by Command. AssignConnection binds subscribe
 * and unsubscribe calls to the drive and hooks the drive's event. After that, Subscribe asks the
 * drive to start sending, and matching messages are passed on as raw bytes through ReceivedEvent.
 */
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.HAL.Model
{
    public class EventTable : DataTable
    {
        #region EVENTS
        /// <summary>
        /// Carries only the raw payload; the table's data points are not updated from it.
        /// </summary>
        public event EventHandler<byte[]> ReceivedEvent;
        #endregion


        #region PUBLIC PROPERTIES
        public bool Subscribed { get; private set; }
        #endregion


        #region DELEGATES
        private Func<bool> _SubscribeFunction;
        private Func<bool> _UnsubscribeFunction;
        #endregion


        #region CTOR
        protected EventTable(EventTable other) : base(other) { }
        public EventTable() { }

        public EventTable(DataTable dataTable) : base(dataTable) { }
        #endregion


        #region PUBLIC MEMBER
        public override string ToString()
        {
            return $"{Command} {Information} | ABO {Subscribed}";
        }
        public bool Subscribe()
        {
            // Subscribed becomes true only when the drive reports success; a failure or an unbound
            // table leaves it as it was.
            if (_SubscribeFunction?.Invoke() == true) Subscribed = true;

            return Subscribed;
        }

        public bool Unsubscribe()
        {
            // The drive's result is ignored: the flag is cleared and true is returned either way.
            _UnsubscribeFunction?.Invoke();
            Subscribed = false;
            return true;
        }
        #endregion

        #region INTERNAL
        public override void AssignConnection(Drive drive)
        {
            _SubscribeFunction = () => drive.SubscribeEvent(Command, ByteSize);
            _UnsubscribeFunction = () => drive.UnsubscribeEvent(Command);
            // Each call adds another handler, so binding the same drive twice raises ReceivedEvent
            // twice per message.
            drive.EventReceivedEvent += Connection_EventReceivedEvent;
        }


        private void Connection_EventReceivedEvent(object sender, KeyValuePair<string, byte[]> args)
        {
            // Only messages whose key equals Command are forwarded.
            if (args.Key == Command) ReceivedEvent?.Invoke(this, args.Value);
        }
        #endregion
    }
}
