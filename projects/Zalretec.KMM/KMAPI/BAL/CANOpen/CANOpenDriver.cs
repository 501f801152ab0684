/*
 * Represents one CANOpen node addressed by a byte identifier, holding its settings and its SDO and
 * PDO tables keyed by int. ReadSDO and WriteSDO look up the converter's SDOREAD or SDOWRITE
 * command, send the node id, index and sub-index as strings, and for reads take the result from
 * the command's element 3.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Bus.CANOpen;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.HAL.Model.Tables;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.BAL.CANOpen
{
    public class CANOpenDriver : BusCommunicator<byte>, ICANOpenDriver
    {
        public override BusDefinition Bus => BusDefinition.KMBUS_CANOPEN;
        public override byte Identifier { get; internal set; }

        public override ISettingsTable Settings => _Settings;
        internal CANOpenSettingsTable _Settings = new CANOpenSettingsTable();

        public IDictionary<int, ISDOTable> SDODictionary { get; } = new Dictionary<int, ISDOTable>();

        public IDictionary<int, IPDORXTable> PDORXDictionary { get; } = new Dictionary<int, IPDORXTable>();

        public IDictionary<int, IPDOTXTable> PDOTXDictionary { get; } = new Dictionary<int, IPDOTXTable>();

        protected internal CANOpenDriver(CANOpenDriver other) : base(other)
        {
            // The copy shares these dictionaries and the settings object with the source, so a
            // change made through either instance shows in both.
            SDODictionary = other.SDODictionary;
            PDORXDictionary = other.PDORXDictionary;
            PDOTXDictionary= other.PDOTXDictionary;
            _Settings= other._Settings;
        }


        internal CANOpenDriver(ICANOpenConverter converter, byte identifier) : base(converter, identifier) {}

        public uint ReadSDO(UInt16 index, Byte subIndex)
        {
            // First throws if the converter lists no SDOREAD command.
            var CRead = Converter.CommandsList.First(c => c.KMMTag == KMMTag.SDOREAD);

            // Arguments are decimal strings in the order node, index, sub-index, so index 0x6041
            // is sent as "24641".
            CRead.Send(new string[] { Identifier.ToString(), index.ToString(), subIndex.ToString() });

            // The reply is read from element 3 of the same command object after Send returns.
            return (uint)CRead[3].Value;
        }

        public void WriteSDO(UInt16 index, Byte subIndex, UInt32 value, byte size)
        {
            var CWrite = Converter.CommandsList.First(c => c.KMMTag == KMMTag.SDOWRITE);


            // Value and size are appended after the address, also as decimal text.
            CWrite.Send(new string[] { Identifier.ToString(), index.ToString(), subIndex.ToString(), value.ToString(), size.ToString() });

        }

        public override void Dispose()
        {
        }

    }
}
