/*
 * Stands in for a device connection by answering each sent command from a dictionary that maps
 * byte sequences to response factories. String commands are converted with ConvertProtocol and
 * then looked up the same way. The expected response length is ignored. Opening, closing and
 * logging do nothing, and event subscription is not supported.
 */
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL
{
    /// <summary>
    /// Simulate a connection by a dataloggerboard des standard firmware
    /// </summary>
    internal class SimConnection : IConnection
    {
        /// <summary>
        /// Shared by all instances and incremented on each construction, giving port names SIM0,
        /// SIM1 and so on, which SerialCommunicator parses into its identifier.
        /// </summary>
        private static Int32 _ObjectCounter = 0;
        public String PortName { get; }

        public Int32 SerialTimeout { get; set; }

        public event EventHandler<KeyValuePair<String, List<Byte>>> EventReceived;


        /// <summary>
        /// The keys are lists, which the dictionary compares by reference, so lookups scan the keys
        /// for an equal sequence instead of indexing directly.
        /// </summary>
        private Dictionary<List<Byte>, Func<List<Byte>>> _ResponseDictionary;

        public SimConnection(Dictionary<List<Byte>, Func<List<Byte>>> responseDictionary)
        {
            _ResponseDictionary = responseDictionary;
            PortName = $"SIM{_ObjectCounter++}";
        }

        public void Dispose()
        {
            Close();
            _ResponseDictionary = null;
        }

        public void ActivateLogMode(String path = null)
        {
        }

        public void Open()
        {
        }

        public void Close()
        {
        }

        public void SendWithoutResponse(List<Byte> command)
        {
        }

        public void SendWithoutResponse(String command)
        {
        }

        /// <summary>
        /// Throws InvalidOperationException when no key matches the command, and fails after
        /// Dispose because the dictionary is then null.
        /// </summary>
        public List<Byte> Send(List<Byte> command)
        {
            return _ResponseDictionary[_ResponseDictionary.Keys.First(k => k.SequenceEqual(command))]();
        }

        public List<Byte> Send(String command)
        {
            return Send(command.ConvertProtocol());
        }

        public List<Byte> Send(List<Byte> command, Int32 respBytes)
        {
            return _ResponseDictionary[_ResponseDictionary.Keys.First(k => k.SequenceEqual(command))].Invoke();
        }

        public List<Byte> Send(String command, Int32 respBytes)
        {
            return Send(command.ConvertProtocol(), respBytes);
        }

        /// <summary>
        /// Both subscription calls throw, so SerialCommunicator.SubscribeEvent cannot be used on a
        /// simulated connection.
        /// </summary>
        public bool SubscribeEvent(string trigger, byte numOfBytes)
        {
            throw new NotSupportedException();
        }

        public bool UnsubscribeEvent(string trigger)
        {
            throw new NotSupportedException();
        }
    }
}
