// Stand-in drive (stubs/Drive), not program code: a simulated CANopen node behind the stand-in converter
// (StandInDrive.Converter.cs). Its object dictionary comes from the same CANopen communication description that
// CANOpenManager reads (ServiceDataObjects, start values from the Default attributes). It follows CiA 301 where the
// program relies on it: expedited SDO upload/download with abort codes, store (0x1010, "save") and restore (0x1011,
// "load") of the parameters, NMT states and commands; a new node address or bitrate (object with the entries
// "Node Address" / KMMTag ChangeBitrate) takes effect after storing and an NMT reset. Writing a setting marked
// Reset="yes" sets bit 13 of "Regulator Bits" (a restart is needed), which the NMT resets clear.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Zalretec.Stubs.Drive
{
    /// <summary>
    /// NMT state of a CANopen node (values as the converter reports them).
    /// </summary>
    public enum NmtState : byte { BootUp = 0x00, Stopped = 0x04, Operational = 0x05, PreOperational = 0x7F }

    /// <summary>
    /// One entry (index, sub-index) of a node's object dictionary.
    /// </summary>
    internal sealed class ObjectEntry
    {
        public ushort Index;
        public byte SubIndex;
        public string Name;
        public string Tag;
        public int Size;
        public bool ReadOnly;
        public HashSet<uint> ListKeys;
        public uint Default;
        public uint Value;
        public uint Stored;
    }

    /// <summary>
    /// A simulated CANopen node: object dictionary, NMT state, node address and bitrate.
    /// </summary>
    public class StandInNode
    {
        #region Constants

        /// <summary>Signature that stores the parameters when written to 0x1010 ("save").</summary>
        public const uint SAVE_SIGNATURE = 0x65766173;
        /// <summary>Signature that restores the default parameters when written to 0x1011 ("load").</summary>
        public const uint LOAD_SIGNATURE = 0x64616F6C;

        /// <summary>SDO abort: SDO protocol timed out (the node did not answer).</summary>
        public const uint ABORT_TIMEOUT = 0x05040000;
        /// <summary>SDO abort: client/server command specifier not valid.</summary>
        public const uint ABORT_COMMAND = 0x05040001;
        /// <summary>SDO abort: attempt to write a read-only object.</summary>
        public const uint ABORT_READ_ONLY = 0x06010002;
        /// <summary>SDO abort: object does not exist in the object dictionary.</summary>
        public const uint ABORT_NO_OBJECT = 0x06020000;
        /// <summary>SDO abort: data type does not match, length of service parameter does not match.</summary>
        public const uint ABORT_LENGTH = 0x06070010;
        /// <summary>SDO abort: sub-index does not exist.</summary>
        public const uint ABORT_NO_SUBINDEX = 0x06090011;
        /// <summary>SDO abort: value range of parameter exceeded.</summary>
        public const uint ABORT_VALUE_RANGE = 0x06090030;
        /// <summary>SDO abort: data cannot be transferred or stored (wrong signature).</summary>
        public const uint ABORT_STORE = 0x08000020;

        private const ushort _STORE_INDEX = 0x1010;
        private const ushort _RESTORE_INDEX = 0x1011;
        private const ushort _IDENTITY_INDEX = 0x1018;
        private const uint _NEW_START_NEEDED = 1u << 13;

        #endregion

        #region Fields

        private readonly Dictionary<(ushort, byte), ObjectEntry> _Dictionary = new Dictionary<(ushort, byte), ObjectEntry>();
        private readonly ObjectEntry _NodeAddress;
        private readonly ObjectEntry _Bitrate;
        private readonly ObjectEntry _NewBitrate;
        private readonly ObjectEntry _RegulatorBits;
        private readonly HashSet<(ushort, byte)> _ResetSettings;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds a node from the CANopen communication description at <paramref name="canComXmlPath"/> (the part for
        /// <paramref name="firmwareVersion"/>, default 1.2.3) with node address <paramref name="nodeId"/>.
        /// </summary>
        public StandInNode(string canComXmlPath, byte nodeId, Version firmwareVersion = null)
        {
            var xml = XElement.Load(canComXmlPath);
            var version = firmwareVersion ?? new Version(1, 2, 3);
            XElement verTable = null;
            foreach (var x in xml.Element("VersionCNTRL").Elements("VerTable"))
            {
                int hex = Convert.ToInt32(x.Attribute("VersionHex").Value, 16);
                if (new Version(hex >> 12 & 0xF, hex >> 8 & 0xF, hex & 0xFF) <= version) verTable = x;
            }
            if (verTable == null) throw new ArgumentException($"{canComXmlPath} has no version table for firmware {version}.");

            var sdoTable = xml.Element("ServiceDataObjects").Elements("SDOTable").First(t => (string)t.Attribute("SdoNr") == (string)verTable.Attribute("SdoNr"));
            foreach (var x in sdoTable.Elements())
            {
                var index = (ushort)Number((string)x.Attribute("Index"));
                var subs = x.Elements("SubSDO").ToList();
                foreach (var sub in subs.Count > 0 ? subs : new List<XElement> { x })
                {
                    var entry = new ObjectEntry
                    {
                        Index = index,
                        SubIndex = sub == x ? (byte)0 : (byte)Number((string)sub.Attribute("SubIndex")),
                        Name = (string)sub.Attribute("Name"),
                        Tag = (string)sub.Attribute("KMMTag"),
                        Size = SizeOf((string)sub.Attribute("Type")),
                        ReadOnly = ((string)sub.Attribute("Access") ?? "rw").ToLowerInvariant() == "ro",
                        Default = Number((string)sub.Attribute("Default") ?? "0"),
                        ListKeys = sub.Attribute("List") == null || ((string)sub.Attribute("Type")).StartsWith("BITMASK") ? null
                            : new HashSet<uint>(sub.Attribute("List").Value.Split(';').Where(e => e.Contains(':')).Select(e => Number(e.Split(':')[0])))
                    };
                    entry.Value = entry.Stored = entry.Default;
                    _Dictionary[(entry.Index, entry.SubIndex)] = entry;
                }
            }

            _NodeAddress = _Dictionary.Values.FirstOrDefault(e => e.Name.ToLowerInvariant().Replace(" ", "") == "nodeaddress");
            _Bitrate = _Dictionary.Values.FirstOrDefault(e => e.Tag == "CAN_BITRATE");
            _NewBitrate = _Dictionary.Values.FirstOrDefault(e => e.Tag == "ChangeBitrate");
            _RegulatorBits = _Dictionary.Values.FirstOrDefault(e => e.Name == "Regulator Bits");
            var settings = xml.Elements("SettingsData").FirstOrDefault(s => (string)s.Attribute("StgNr") == (string)verTable.Attribute("StgNr"));
            _ResetSettings = new HashSet<(ushort, byte)>((settings?.Elements("Setting") ?? Enumerable.Empty<XElement>())
                .Where(s => (string)s.Attribute("Reset") == "yes")
                .Select(s => ((ushort)Number((string)s.Attribute("Index")), (byte)Number((string)s.Attribute("SubIndex")))));
            if (_Dictionary.TryGetValue((_IDENTITY_INDEX, 5), out var firmware))
                firmware.Value = firmware.Stored = (uint)(version.Major << 12 | version.Minor << 8 | version.Build);
            if (_NodeAddress != null) _NodeAddress.Value = _NodeAddress.Stored = nodeId;
            NodeId = nodeId;
            State = NmtState.PreOperational;
        }

        #endregion

        #region Properties

        /// <summary>The node address the node answers to (changes by an NMT reset after a new address was stored).</summary>
        public byte NodeId { get; private set; }

        /// <summary>The bitrate the node runs on (index of the bitrate list, as the CAN_BITRATE object gives it).</summary>
        public byte Bitrate
        {
            get => (byte)(_Bitrate?.Value ?? 0);
            set
            {
                if (_Bitrate != null) _Bitrate.Value = _Bitrate.Stored = value;
                if (_NewBitrate != null) _NewBitrate.Value = _NewBitrate.Stored = value;
            }
        }

        public NmtState State { get; set; }

        /// <summary>Counts the NMT resets (node or communication).</summary>
        public int Resets { get; private set; }

        /// <summary>
        /// The value of an object as it is in the node now; setting it sets the stored value too (as programmed at the
        /// factory, e.g. the serial number 0x1018 sub-index 4).
        /// </summary>
        public uint this[ushort index, byte subIndex]
        {
            get => _Dictionary[(index, subIndex)].Value;
            set => _Dictionary[(index, subIndex)].Value = _Dictionary[(index, subIndex)].Stored = value;
        }

        /// <summary>The value that an NMT reset loads into an object.</summary>
        public uint StoredValue(ushort index, byte subIndex) => _Dictionary[(index, subIndex)].Stored;

        #endregion

        #region SDO and NMT

        /// <summary>
        /// SDO upload: returns the abort code, 0 when <paramref name="value"/> (of <paramref name="size"/> bytes) was read.
        /// </summary>
        internal uint Upload(ushort index, byte subIndex, out uint value, out int size)
        {
            value = 0;
            size = 0;
            var abort = Find(index, subIndex, out var entry);
            if (abort != 0) return abort;
            value = entry.Value;
            size = entry.Size;
            return 0;
        }

        /// <summary>
        /// SDO download of the low <paramref name="size"/> bytes of <paramref name="value"/>: returns the abort code, 0 when written.
        /// </summary>
        internal uint Download(ushort index, byte subIndex, uint value, int size)
        {
            var abort = Find(index, subIndex, out var entry);
            if (abort != 0) return abort;
            if (entry.ReadOnly) return ABORT_READ_ONLY;
            if (size < 1 || size > 4) return ABORT_LENGTH;
            value &= size == 4 ? uint.MaxValue : (1u << (8 * size)) - 1;
            if (entry.Size < 4 && value >> (8 * entry.Size) != 0) return ABORT_VALUE_RANGE;
            if (entry.ListKeys != null && !entry.ListKeys.Contains(value)) return ABORT_VALUE_RANGE;

            switch (index)
            {
                case _STORE_INDEX:
                    if (value != SAVE_SIGNATURE) return ABORT_STORE;
                    foreach (var e in Parameters(all: subIndex == 1)) e.Stored = e.Value;
                    return 0;
                case _RESTORE_INDEX:
                    if (value != LOAD_SIGNATURE) return ABORT_STORE;
                    foreach (var e in subIndex == 1 ? Parameters(true) : Parameters(true).Except(Parameters(false))) e.Stored = e.Default;
                    return 0;
            }
            entry.Value = value;
            if (_RegulatorBits != null && _ResetSettings.Contains((index, subIndex))) _RegulatorBits.Value |= _NEW_START_NEEDED;
            return 0;
        }

        /// <summary>
        /// Executes an NMT command (CiA 301 command specifier); false for an unknown command.
        /// </summary>
        internal bool Nmt(byte command)
        {
            switch (command)
            {
                case 0x01: State = NmtState.Operational; return true;
                case 0x02: State = NmtState.Stopped; return true;
                case 0x80: State = NmtState.PreOperational; return true;
                case 0x81: Reset(Parameters(true)); return true;
                case 0x82: Reset(Parameters(false)); return true;
                default: return false;
            }
        }

        private void Reset(IEnumerable<ObjectEntry> parameters)
        {
            foreach (var e in parameters) e.Value = e.Stored;
            if (_NodeAddress != null) NodeId = (byte)_NodeAddress.Value;
            if (_Bitrate != null && _NewBitrate != null) _Bitrate.Value = _NewBitrate.Value;
            if (_RegulatorBits != null) _RegulatorBits.Value &= ~_NEW_START_NEEDED;
            Resets++;
            State = NmtState.PreOperational; // boot-up, then pre-operational
        }

        /// <summary>
        /// The writable objects that are stored and restored: all, or the communication parameters (0x1000..0x1FFF and
        /// the object holding node address and bitrate).
        /// </summary>
        private IEnumerable<ObjectEntry> Parameters(bool all) => _Dictionary.Values.Where(e =>
            !e.ReadOnly && e.Index != _STORE_INDEX && e.Index != _RESTORE_INDEX &&
            (all || e.Index < 0x2000 || e.Index == _NodeAddress?.Index || e.Index == _NewBitrate?.Index));

        private uint Find(ushort index, byte subIndex, out ObjectEntry entry)
        {
            if (_Dictionary.TryGetValue((index, subIndex), out entry)) return 0;
            return _Dictionary.Keys.Any(k => k.Item1 == index) ? ABORT_NO_SUBINDEX : ABORT_NO_OBJECT;
        }

        #endregion

        #region Parsing

        private static uint Number(string text) => text.StartsWith("0x")
            ? uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
            : uint.Parse(text, CultureInfo.InvariantCulture);

        private static int SizeOf(string type)
        {
            switch (type)
            {
                case "INT8": case "UINT8": case "BITMASK8": return 1;
                case "INT16": case "UINT16": case "BITMASK16": return 2;
                case "INT32": case "UINT32": case "BITMASK32": return 4;
                default: throw new FormatException($"Unknown SDO type {type}.");
            }
        }

        #endregion
    }
}
