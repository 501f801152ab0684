// Stand-in drive (stubs/Drive), not program code: the converter mode of the stand-in. Built from the comXML of a
// serial-to-CANopen converter (BusConfig CANopen, e.g. stubs/DownloadServer/KMConverterCAN.xml), the stand-in answers
// the converter's own commands and, on behalf of the nodes it holds (StandInNode), their SDO requests and NMT
// commands: it reaches the nodes on its own bitrate, lists them in the CANOpenGetNodes table (bit n = node n) and
// answers an SDO request to a missing or stopped node with the abort "SDO protocol timed out".
using System.Collections.Generic;
using System.Linq;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.LLL;

namespace Zalretec.Stubs.Drive
{
    public partial class StandInDrive
    {
        #region Constants

        /// <summary>SDO command specifier of a request: read (initiate upload).</summary>
        public const byte SDO_UPLOAD = 0x40;
        /// <summary>SDO command specifier of a request: write (initiate download).</summary>
        public const byte SDO_DOWNLOAD = 0x20;
        /// <summary>SDO response specifier: written.</summary>
        public const byte SDO_DOWNLOADED = 0x60;
        /// <summary>SDO response specifier: aborted, the value is the abort code.</summary>
        public const byte SDO_ABORT = 0x80;

        /// <summary>Highest key of the bitrate list (0 = 125 kbit/s .. 8 = 1000 kbit/s).</summary>
        public const byte MAX_BITRATE = 8;

        #endregion

        #region Properties: converter

        /// <summary>The CANopen nodes on the converter's bus.</summary>
        public List<StandInNode> Nodes { get; } = new List<StandInNode>();

        /// <summary>The bitrate the converter runs on (key of the bitrate list; 2 = 500 kbit/s).</summary>
        public byte Bitrate { get; set; } = 2;

        /// <summary>The bitrate a restart of the converter loads (set by its Store command).</summary>
        public byte StoredBitrate { get; set; } = 2;

        #endregion

        #region Program side: converter

        /// <summary>
        /// Puts a node built from the CANopen description <paramref name="canComXmlPath"/> on the bus.
        /// </summary>
        public StandInNode AddNode(string canComXmlPath, byte nodeId)
        {
            var node = new StandInNode(canComXmlPath, nodeId) { Bitrate = Bitrate };
            Nodes.Add(node);
            return node;
        }

        /// <summary>
        /// Identifies this converter as BALManager.SearchDevices does once the comXML of the firmware names
        /// BusConfig CANopen: firmware identification on a serial driver, which is disposed, then a
        /// <see cref="CANOpenConverter"/> on a new connection to the port, identified through the HAL.
        /// </summary>
        public CANOpenConverter ConnectConverter()
        {
            var probe = new SerialDriver(new Connection(this));
            HALManager.FirmwareIdentification(probe);
            probe.Dispose();
            var converter = new CANOpenConverter(new Connection(this));
            BALManager.Identify(converter, probe);
            return converter;
        }

        #endregion

        #region Protocol: converter

        /// <summary>
        /// The nodes the converter reaches: on its bitrate.
        /// </summary>
        private IEnumerable<StandInNode> Reachable => Nodes.Where(n => n.Bitrate == Bitrate);

        private StandInNode Node(long nodeId) => Reachable.FirstOrDefault(n => n.NodeId == nodeId);

        /// <summary>
        /// The converter's commands (called for the tags that the drive itself does not know).
        /// </summary>
        private void ExecuteBus(string tag, List<long> p, Dictionary<string, long> values, ref byte status)
        {
            switch (tag)
            {
                case "SDOREAD":
                case "SDOReadCommand":
                case "SDOWRITE":
                case "SDOWriteCommand":
                    TransferSdo(p, values);
                    break;

                case "CANOpenGetNodes":
                    foreach (var node in Reachable.Where(n => n.NodeId < 128))
                        values[node.NodeId < 64 ? "Nodes 0-63" : "Nodes 64-127"] =
                            (values.TryGetValue(node.NodeId < 64 ? "Nodes 0-63" : "Nodes 64-127", out long bits) ? bits : 0) | 1L << (node.NodeId % 64);
                    break;

                case "CmdChangeNMTState":
                case "NMTCommandUpdate":
                    foreach (var node in p[1] == 0 ? Reachable.ToList() : new[] { Node(p[1]) }.Where(n => n != null).ToList())
                        if (!node.Nmt((byte)p[0])) status = STATUS_INVALID;
                    break;

                case "CmdCheckNMTState":
                case "NMTCommandGet":
                    values["Node"] = p[0];
                    values["NMT state"] = (byte?)Node(p[0])?.State ?? 0xFF;
                    break;

                case "ChangeBitrate":
                    if (p[0] > MAX_BITRATE) status = STATUS_OUT_OF_RANGE;
                    else Bitrate = (byte)p[0];
                    break;

                case "Store":
                    StoredBitrate = Bitrate;
                    break;

                case "Reset":
                    Bitrate = StoredBitrate;
                    Restarts++;
                    break;

                case null:
                    values["CAN bitrate"] = Bitrate;
                    values["Converter temperature"] = TemperatureCelsius + 40; // comXML formula x-40
                    break;
            }
        }

        /// <summary>
        /// An SDO request: node, index, sub-index, value, command specifier, size.
        /// </summary>
        private void TransferSdo(List<long> p, Dictionary<string, long> values)
        {
            values["Node"] = p[0];
            values["Index"] = p[1];
            values["Sub-index"] = p[2];
            var node = Node(p[0]);
            uint abort, value = 0;
            byte response;

            if (node == null || node.State == NmtState.Stopped)
            {
                abort = StandInNode.ABORT_TIMEOUT;
                response = SDO_ABORT;
            }
            else if (p[4] == SDO_UPLOAD)
            {
                abort = node.Upload((ushort)p[1], (byte)p[2], out value, out int size);
                response = (byte)(0x43 | (4 - size) << 2);
            }
            else if ((p[4] & 0xE0) == SDO_DOWNLOAD)
            {
                value = (uint)p[3];
                abort = node.Download((ushort)p[1], (byte)p[2], value, (int)p[5]);
                response = SDO_DOWNLOADED;
            }
            else
            {
                abort = StandInNode.ABORT_COMMAND;
                response = SDO_ABORT;
            }

            values["Value"] = abort != 0 ? abort : value;
            values["Response"] = abort != 0 ? SDO_ABORT : response;
        }

        #endregion
    }
}
