// Stand-in drive (stubs/Drive), not program code: what the simulated KannMOTION drive knows of its own protocol. It
// reads the same communication description (comXML) that the HAL reads, so it knows each request's length and the
// record layout of each reply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Zalretec.Stubs.Drive
{
    /// <summary>
    /// One record of a reply: a DataRec of the comXML.
    /// </summary>
    internal sealed class ReplyRecord
    {
        public string Name;
        public string Tag;
        public int Size;
    }

    /// <summary>
    /// One part of a request: a fixed byte, a parameter of <see cref="Size"/> bytes or the checksum byte.
    /// </summary>
    internal sealed class RequestPart
    {
        public byte? Literal;
        public int Size;
        public bool BigEndian;
        public bool IsChecksum;
    }

    /// <summary>
    /// A table, event or command of the comXML as the drive sees it: the request it answers and the reply layout.
    /// </summary>
    internal sealed class DriveRequest
    {
        public string Key;
        public string Tag;
        public List<RequestPart> Parts = new List<RequestPart>();
        public List<ReplyRecord> Records = new List<ReplyRecord>();

        public int RequestLength => Parts.Sum(p => p.Literal != null || p.IsChecksum ? 1 : p.Size);
    }

    /// <summary>
    /// A setting of the comXML, kept in the drive's register map.
    /// </summary>
    internal sealed class DriveSetting
    {
        public int Index;
        public string Type;
        public bool ReadOnly;
        public bool NeedsReset;
        public uint Default;
        public HashSet<uint> ListKeys;
    }

    /// <summary>
    /// The parts of a comXML that apply to one firmware version (chosen by VersionCNTRL as the HAL does).
    /// </summary>
    internal sealed class ComDescription
    {
        public readonly Dictionary<string, DriveRequest> Requests = new Dictionary<string, DriveRequest>();
        public readonly List<DriveRequest> Events = new List<DriveRequest>();
        public readonly List<DriveSetting> Settings = new List<DriveSetting>();

        public static ComDescription Load(string path, Version firmwareVersion)
        {
            var xml = XElement.Load(path);
            var output = new ComDescription();
            XElement verTable = null;
            foreach (var x in xml.Element("VersionCNTRL").Elements())
            {
                int hex = Convert.ToInt32(x.Attribute("VersionHex").Value, 16);
                if (new Version(hex >> 12 & 0xF, hex >> 8 & 0xF, hex & 0xFF) <= firmwareVersion) verTable = x;
            }
            if (verTable == null) throw new ArgumentException($"{path} has no version table for firmware {firmwareVersion}.");

            IEnumerable<XElement> Sets(IEnumerable<XElement> sets, string attribute) =>
                sets.Where(s => (string)s.Attribute(attribute) == (string)verTable.Attribute(attribute)).Elements();

            var tables = Sets(xml.Elements("DiagData").Elements("TrackData"), "IdtNr")
                .Concat(Sets(xml.Elements("DiagData").Elements("OnlineData"), "IddNr"))
                .Concat(Sets(xml.Elements("ControlsData").Elements("CommandData"), "IdCmdNr"));
            foreach (var table in tables)
            {
                var request = Parse(table);
                if (!output.Requests.ContainsKey(request.Key) || output.Requests[request.Key].Tag == null) output.Requests[request.Key] = request;
            }
            output.Events.AddRange(Sets(xml.Elements("EventCMDData").Elements("EventData"), "IdEveNr").Select(Parse));

            foreach (var x in Sets(xml.Elements("SettingsData"), "StgNr").Where(s => s.Name.LocalName == "Setting"))
            {
                output.Settings.Add(new DriveSetting
                {
                    Index = int.Parse(x.Attribute("Index").Value),
                    Type = (string)x.Attribute("Type"),
                    ReadOnly = ((string)x.Attribute("Access") ?? "RW").ToUpperInvariant() == "RO",
                    NeedsReset = ((string)x.Attribute("Reset") ?? "no").ToLowerInvariant() == "yes",
                    Default = uint.Parse((string)x.Attribute("Default") ?? "0", CultureInfo.InvariantCulture),
                    ListKeys = x.Attribute("List") == null ? null
                        : new HashSet<uint>(x.Attribute("List").Value.Split(';').Where(e => e.Contains(':')).Select(e => uint.Parse(e.Split(':')[0])))
                });
            }
            return output;
        }

        private static DriveRequest Parse(XElement table)
        {
            string command = (string)table.Attribute("Cmd") ?? (string)table.Attribute("MsgID");
            var output = new DriveRequest { Key = command.Substring(0, 2), Tag = (string)table.Attribute("KMMTag") };

            for (int i = 0; i < command.Length;)
            {
                if (command[i] != '#')
                {
                    output.Parts.Add(new RequestPart { Literal = (byte)command[i++] });
                }
                else if (command[i + 1] == 'C')
                {
                    output.Parts.Add(new RequestPart { IsChecksum = true });
                    i += 3;
                }
                else if (command[i + 1] == 'X')
                {
                    int open = command.IndexOf('[', i), close = command.IndexOf(']', i);
                    string size = command.Substring(i + 3, open - i - 3);
                    output.Parts.Add(new RequestPart
                    {
                        Size = size.Length > 0 ? int.Parse(size) : close - open - 1,
                        BigEndian = command[i + 2] == 'B'
                    });
                    i = close + 1;
                }
                else
                {
                    output.Parts.Add(new RequestPart { Literal = byte.Parse(command.Substring(i + 1, 2), NumberStyles.HexNumber) });
                    i += 3;
                }
            }

            foreach (var x in table.Elements("DataRec"))
            {
                output.Records.Add(new ReplyRecord
                {
                    Name = (string)x.Attribute("Name"),
                    Tag = (string)x.Attribute("KMMTag"),
                    Size = SizeOf((string)x.Attribute("Type"), (string)x.Attribute("Size"))
                });
            }
            return output;
        }

        private static int SizeOf(string type, string size)
        {
            switch (type)
            {
                case "SByte": case "UByte": case "Enumeration": case "Bitfield8": return 1;
                case "SShort": case "UShort": case "Bitfield16": return 2;
                case "SInteger": case "UInteger": case "Bitfield32": return 4;
                case "SLong": case "ULong": case "Bitfield64": return 8;
                case "String": return int.Parse(size);
                default: throw new FormatException($"Unknown record type {type}.");
            }
        }
    }
}
