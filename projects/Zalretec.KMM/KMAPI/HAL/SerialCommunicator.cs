/*
 * Wraps an IConnection as a communicator on the serial bus, identified by the number in its port
 * name. Commands pass straight through to the connection. Events raised by the connection are
 * routed to the matching entry of EventsList. The settings table and the four table lists start
 * empty and are shared with any copy made through the copy constructor.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.KMAPI.LLL;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zalretec.KMAPI.HAL
{
    public class SerialCommunicator : Communicator<int>, ISerialCommunicator
    {
        #region Properties
        /// <summary>
        /// Null after Dispose. The Open and Close wrappers tolerate that, while Send, SerialTimeout
        /// and the event calls dereference it directly.
        /// </summary>
        internal IConnection _Connection;

        /// <summary>
        /// True when the connection is the simulated one, which answers from a lookup table and
        /// rejects event subscriptions.
        /// </summary>
        internal Boolean IsSimulated => _Connection is SimConnection;
        
        public override BusDefinition Bus => BusDefinition.Serial;

        public override int Identifier { get; internal set; }

        public Int32 SerialTimeout 
        { 
            get => _Connection.SerialTimeout; 
            set => _Connection.SerialTimeout = value; 
        }

        public override ISettingsTable Settings => _Settings;
        internal SettingsTable _Settings = new SettingsTable();

        public List<IDataTable> TrackingList { get; } = new List<IDataTable>();
        public List<IDataTable> OnlineList { get; } = new List<IDataTable>();
        public List<IEventTable> EventsList { get; } = new List<IEventTable>();
        public List<ICommandTable> CommandsList { get; } = new List<ICommandTable>();

        #endregion

        #region Constructors

        /// <summary>
        /// Shares the connection, settings and lists with the source by reference, so changes made
        /// through either object are seen by both. Only the source registered the event handler, so
        /// incoming events are dispatched through its copy of the shared EventsList.
        /// </summary>
        protected internal SerialCommunicator(SerialCommunicator other) : base(other)
        {
            _Connection = other._Connection;
            _Settings = other._Settings;
            Identifier = other.Identifier;
            TrackingList = other.TrackingList;
            OnlineList = other.OnlineList;
            EventsList = other.EventsList;
            CommandsList = other.CommandsList;
        }

        /// <summary>
        /// The identifier is the first run of digits in the port name; for example, COM12 gives 12
        /// and SIM3 gives 3. A name without digits makes Int32.Parse throw. The handler is attached
        /// once here, so events reach EventsList.
        /// </summary>
        internal SerialCommunicator(IConnection connection) : base(Int32.Parse(Regex.Match(connection.PortName, @"\d+").Value))
        {
            _Connection = connection;
            _Connection.EventReceived += Connection_EventReceived;
        }

        internal SerialCommunicator(String port) : this(new Connection(port)) 
        {
        }
        #endregion

        #region Methods

        internal Boolean SubscribeEvent(EventTable eventTable)
        {
            return _Connection.SubscribeEvent(eventTable.Command, eventTable.Length);
        }

        internal Boolean UnsubscribeEvent(EventTable eventTable)
        {
            return _Connection.UnsubscribeEvent(eventTable.Command);
        }

        internal void SendWithoutResponse(String command)
        {
            _Connection.SendWithoutResponse(command);
        }

        public void OpenConnection()
        {
            _Connection?.Open();
        }

        public void CloseConnection()
        {
            _Connection?.Close();
        }

        public List<Byte> Send(String command)
        {
            return _Connection.Send(command);
        }

        public List<Byte> Send(String command, Int32 respBytes)
        {
            return _Connection.Send(command, respBytes);
        }

        /// <summary>
        /// Setting the field to null after disposing means a second Dispose, Open or Close does
        /// nothing.
        /// </summary>
        public override void Dispose()
        {
            _Connection?.Dispose();
            _Connection = null;
        }

        #endregion


        public void ActivateLogMode(String path = null)
        {
            _Connection.ActivateLogMode(path);
        }

        /// <summary>
        /// Matches by prefix: the first entry whose Command starts with the received key wins, so
        /// key A1 matches an entry A15. Only EventTable entries are invoked, but the search stops
        /// at the first match either way, and later entries are never tried.
        /// </summary>
        private void Connection_EventReceived(Object sender, KeyValuePair<String, List<Byte>> args)
        {
            foreach (IEventTable entry in EventsList)
            {
                // recognize the sent events infront the events list
                if (entry.Command.StartsWith(args.Key))
                {
                    if (entry is EventTable eventTable)
                        eventTable.Invoke(args.Value);
                    return;
                }
            }
        }
    }
}
