/*
 * Manages a CANOpen bus connection and the drives found on it, enumerating them from BusDrives.
 * UpdateDrives finds the first SDO data table in TrackingList, then OnlineList, whose Update
 * succeeds. It treats every set bit of the table's bitfield data points as a node id, given by
 * that bit's decimal or hex label. For each id without a driver yet, it creates a CANOpenDriver,
 * identifies it through CANOpenManager and stores it in BusDrives under that id.
 */
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Bus.CANOpen;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.KMAPI.LLL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Zalretec.KMAPI.BAL.CANOpen
{
    public class CANOpenConverter : Converter<byte, ICANOpenDriver>, ICANOpenConverter, IConverter
    {

        protected internal CANOpenConverter(CANOpenConverter other) : base(other) { }

        internal CANOpenConverter(IConnection connection) : base(connection) { }

        internal CANOpenConverter(string port) : this(new Connection(port)) {}


        public override IEnumerator GetEnumerator()
        {
            return BusDrives.GetEnumerator();
        }

        public override bool UpdateDrives()
        {
            // Update is called again below, so the chosen table must report success twice before
            // any node is scanned.
            var data = TrackingList.Concat(OnlineList).FirstOrDefault(i => i is SDODataTable && (i as SDODataTable).Update());

            if (data != null && data.Update())
            {
                var nodesAdd = new List<byte>() ;

                foreach (var bitfield in data.OfType<BitfieldDataPoint>())
                {
                    // Size counts bytes, so a 2-byte bitfield yields bits 0 to 15.
                    for (byte i = 0; i < bitfield.Size*8; i++)
                    {
                        // A label counts as hex only if it contains 'x' and the text after the
                        // last 'x' parses as hex: "0x1A" gives 26, while "12" counts as decimal
                        // 12.
                        var hexval = byte.TryParse(bitfield[i].Item1.Split('x').Last(), NumberStyles.HexNumber, null, out byte bhex) && bitfield[i].Item1.Contains("x"); //is hex?
                        var val = byte.TryParse(bitfield[i].Item1, out byte bval);
                        if (!hexval && !val)
                        {
                            // Every label must parse, even for bits that are not set.
                            throw new FormatException($"COM XML Error - {bitfield.Name} - Bitfield \"{i}:{bitfield[i].Item1}\" could not be parsed into byte.");
                        }
                        if (bitfield[i].Item2 && (hexval | val))
                        {
                            // Hex takes precedence when a label passes both tests.
                            if (hexval) { nodesAdd.Add(bhex); }
                            else if (val) { nodesAdd.Add(bval); }
                        }
                    }
                }

                // Ids matching the Identifier of an existing entry are skipped, so known nodes are
                // not recreated.
                foreach (var node in nodesAdd.Where(b => !this.Any(d => d.Identifier == b)))
                {
                    try
                    {
                        var newDriver = new CANOpenDriver(this, node);
                        // Identification runs before the add, so a node that fails it never enters
                        // BusDrives and the exception ends the scan of the remaining ids.
                        CANOpenManager.Identify(newDriver);

                        BusDrives.Add(node, newDriver);     //New valid node found!
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

                // True means the table updated, even when no new node was added.
                return true;
            }
            return false;
        }
    }
}
