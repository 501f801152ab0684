// Stand-in drive (stubs/Drive), not program code: a simulated KannMOTION drive on a serial port. No drive is attached
// here and Mono's SerialPort cannot open a pseudo-terminal, so this class takes the place of the port below the
// program's Connection (through the library's internal ISerialPort). It answers the serial protocol as Connection and
// MyMessageBuffer expect it: 3-byte echo, reply data laid out by the comXML records, checksum byte (reply sums to 0
// mod 256). Every answer is computed from the drive's state and the request; unknown or corrupt requests get no answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.LLL;
using Zalretec.KMAPI.LLL.Interfaces;

namespace Zalretec.Stubs.Drive
{
    /// <summary>
    /// Controller state as reported in the R1 table (comXML list "0:Idle;1:Rotating;...").
    /// </summary>
    public enum DriveState : byte { Idle = 0, Rotating = 1, Positioning = 2, Homing = 3, Error = 4 }

    /// <summary>
    /// State of the sequence flash: <see cref="Locked"/> until an erase (address 0xFFFF, 0xA0) opens programming,
    /// which the finish command (address 0xFFFF, 0x11) or a restart closes.
    /// </summary>
    public enum SequenceFlashState { Locked, Programming }

    /// <summary>
    /// A simulated KannMOTION drive speaking the serial protocol of the comXML it is built from.
    /// </summary>
    public partial class StandInDrive : ISerialPort
    {
        #region Constants

        /// <summary>Status byte of a reply: done.</summary>
        public const byte STATUS_OK = 0;
        /// <summary>Status byte of a reply: unknown index, mode or address.</summary>
        public const byte STATUS_INVALID = 1;
        /// <summary>Status byte of a reply: not allowed now (read-only setting, flash not erased).</summary>
        public const byte STATUS_REFUSED = 2;
        /// <summary>Status byte of a reply: value outside the setting's type or list.</summary>
        public const byte STATUS_OUT_OF_RANGE = 3;

        /// <summary>Address of the flash control commands of the sequence write command.</summary>
        public const ushort FLASH_CONTROL_ADDRESS = 0xFFFF;

        #endregion

        #region Fields

        private static int _Counter;
        private readonly object _Lock = new object();
        private readonly ComDescription _Description;
        private readonly List<byte> _Input = new List<byte>();
        private int _Position;
        private DateTime _MotionStart = DateTime.Now;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds a drive from the comXML at <paramref name="comXmlPath"/> (the part for <paramref name="firmwareVersion"/>,
        /// default 1.2.3) that identifies itself with firmware <paramref name="firmwareNumber"/>.
        /// </summary>
        public StandInDrive(string comXmlPath, int firmwareNumber = 190082, Version firmwareVersion = null)
        {
            FirmwareNumber = firmwareNumber;
            FirmwareVersion = firmwareVersion ?? new Version(1, 2, 3);
            _Description = ComDescription.Load(comXmlPath, FirmwareVersion);
            foreach (var setting in _Description.Settings)
            {
                Registers[setting.Index] = setting.Default;
                StoredRegisters[setting.Index] = setting.Default;
            }
            PortName = "COM" + (90 + _Counter++);
        }

        #endregion

        #region Properties: identity and state

        public int FirmwareNumber { get; }
        public Version FirmwareVersion { get; }
        public int ArticleNumber { get; set; } = 100401;
        public byte ArticleIndex { get; set; } = 1;
        public uint SerialNumber { get; set; } = 20240117;
        public int SystemArticleNumber { get; set; } = 100386;
        public byte SystemArticleIndex { get; set; } = 2;
        public uint HardwareVersion { get; set; } = 0x0103;
        public uint ProductionDate { get; set; } = 20230915;

        public DriveState State { get; set; }

        /// <summary>Speed of a rotation in 0.1 rpm (RotateCommand).</summary>
        public short Speed { get; private set; }

        /// <summary>Position in 0.1°; while rotating it moves by 6 × <see cref="Speed"/> per second.</summary>
        public int Position
        {
            get
            {
                lock (_Lock)
                    return State == DriveState.Rotating
                        ? _Position + (int)(6 * Speed * (DateTime.Now - _MotionStart).TotalSeconds)
                        : _Position;
            }
            set
            {
                lock (_Lock)
                {
                    _Position = value;
                    _MotionStart = DateTime.Now;
                }
            }
        }

        public int TemperatureCelsius { get; set; } = 31;
        public ushort ErrorWord { get; set; }
        public byte DigitalInputs { get; set; }
        public uint TotalRuntimeHours { get; set; } = 1234;
        public ushort ErrorCounter { get; set; }
        public ushort AnalogInputMillivolt { get; set; } = 2500;
        public double SupplyVoltage { get; set; } = 24.0;

        /// <summary>The settings as they are in the drive now (index → raw value).</summary>
        public Dictionary<int, uint> Registers { get; } = new Dictionary<int, uint>();

        /// <summary>The settings as stored by CmdStoreParameter; a restart loads them.</summary>
        public Dictionary<int, uint> StoredRegisters { get; } = new Dictionary<int, uint>();

        /// <summary>The sequence flash, erased = 0xFF; programming clears bits only (value AND data).</summary>
        public byte[] Flash { get; } = Enumerable.Repeat((byte)0xFF, FLASH_CONTROL_ADDRESS).ToArray();

        public SequenceFlashState FlashState { get; private set; }

        /// <summary>Counts the erases of the sequence flash.</summary>
        public int FlashErases { get; private set; }

        /// <summary>Set by writing a setting marked Reset="yes", cleared by a restart (bit NewStartNeeded of L0-Drv:InfoBits).</summary>
        public bool NewStartNeeded { get; private set; }

        /// <summary>Counts the restarts (CmdReset).</summary>
        public int Restarts { get; private set; }

        /// <summary>When set, the drive answers nothing (as if switched off).</summary>
        public bool Silent { get; set; }

        #endregion

        #region Program side

        /// <summary>
        /// Puts a <see cref="Connection"/> on this drive, creates a <see cref="SerialDriver"/> on it and identifies it
        /// through the HAL as the BAL does for a serial device. The device descriptions must lie in
        /// <see cref="HALManager.StorePath"/> (tests: TestStore.LayDeviceDescriptions()).
        /// </summary>
        public SerialDriver Connect()
        {
            var driver = new SerialDriver(new Connection(this));
            HALManager.Identify(driver);
            return driver;
        }

        /// <summary>
        /// Builds a drive from a comXML and returns the identified <see cref="SerialDriver"/> on it.
        /// </summary>
        public static SerialDriver Identified(string comXmlPath, out StandInDrive drive)
        {
            drive = new StandInDrive(comXmlPath);
            return drive.Connect();
        }

        #endregion

        #region ISerialPort

        public bool IsOpen { get; private set; }
        public string PortName { get; }
        public int BytesToRead => 0;
        public int SerialTimeout { get; set; }
        public event EventHandler<byte[]> DataReceived;

        public void OpenSave() => IsOpen = true;
        public void CloseSave() => IsOpen = false;
        public void Dispose() => IsOpen = false;
        public void ActivateLogMode(string path) { }
        public void Write(string text) => Write(text.Select(c => (byte)c).ToArray());
        public void Write(char[] buffer) => Write(new string(buffer));
        public void WriteLine(string text) => Write(text + "\n");

        public void Write(byte[] buffer)
        {
            if (!IsOpen) throw new InvalidOperationException("The port is closed.");
            var messages = new List<byte[]>();
            lock (_Lock)
            {
                _Input.AddRange(buffer);
                while (_Input.Count >= 3)
                {
                    string key = new string(new[] { (char)_Input[0], (char)_Input[1] });
                    int length = key == "ID" ? 3 : _Description.Requests.TryGetValue(key, out var known) ? known.RequestLength : -1;
                    if (_Input[2] != 0x0D || length < 0)
                    {
                        _Input.Clear(); // not a request of this drive: no answer
                        break;
                    }
                    if (_Input.Count < length) break;
                    var request = _Input.Take(length).ToArray();
                    _Input.RemoveRange(0, length);
                    if (!Silent) messages.AddRange(Answer(key, request));
                }
            }
            foreach (var message in messages) DataReceived?.Invoke(this, message);
        }

        #endregion

        #region Protocol

        private IEnumerable<byte[]> Answer(string key, byte[] request)
        {
            if (key == "ID")
            {
                var data = FirmwareNumber.ToString("000000").Select(c => (byte)c).ToList();
                data.Add((byte)(FirmwareVersion.Major << 4 | FirmwareVersion.Minor));
                data.Add((byte)FirmwareVersion.Build);
                return new[] { Frame(request, data) };
            }

            var description = _Description.Requests[key];
            var parameters = ReadParameters(description, request);
            if (parameters == null) return new byte[0][]; // corrupt request: no answer

            var values = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
            var events = new List<byte[]>();
            Execute(description.Tag, parameters, values, events);
            return new[] { Frame(request, Lay(description, values)) }.Concat(events);
        }

        /// <summary>
        /// Checks a request against its comXML command (checksum, repeated literal parts) and reads its parameters.
        /// </summary>
        private static List<long> ReadParameters(DriveRequest description, byte[] request)
        {
            var parameters = new List<long>();
            int index = 0;
            foreach (var part in description.Parts)
            {
                if (part.Literal != null)
                {
                    if (request[index++] != part.Literal) return null;
                }
                else if (part.IsChecksum)
                {
                    if ((byte)request.Take(++index).Sum(b => b) != 0) return null;
                }
                else
                {
                    var bytes = request.Skip(index).Take(part.Size);
                    long value = 0;
                    foreach (var b in part.BigEndian ? bytes : bytes.Reverse()) value = value << 8 | b;
                    parameters.Add(value);
                    index += part.Size;
                }
            }
            return parameters;
        }

        private void Execute(string tag, List<long> p, Dictionary<string, long> values, List<byte[]> events)
        {
            byte status = STATUS_OK;
            switch (tag)
            {
                case "ReadValue":
                    values["Index"] = p[0];
                    if (Registers.TryGetValue((int)p[0], out uint value)) values["Value"] = value;
                    else status = STATUS_INVALID;
                    break;

                case "WriteValue":
                    values["Index"] = p[0];
                    status = WriteSetting((int)p[0], (uint)p[1]);
                    break;

                case "CmdStoreParameter":
                    foreach (var entry in Registers) StoredRegisters[entry.Key] = entry.Value;
                    break;

                case "CmdReset":
                    foreach (var entry in StoredRegisters) Registers[entry.Key] = entry.Value;
                    Stop(0);
                    FlashState = SequenceFlashState.Locked;
                    NewStartNeeded = false;
                    Restarts++;
                    break;

                case "RotateCommand":
                    Stop(Position);
                    Speed = (short)p[0];
                    State = Speed == 0 ? DriveState.Idle : DriveState.Rotating;
                    break;

                case "GoToPositionCommand": // mode bit 0: absolute target, else relative move
                    Stop(((p[0] & 1) != 0 ? 0 : Position) + (int)p[1]);
                    events.AddRange(PositionEvents());
                    break;

                case "HomingCommand": // mode 0: current position is home; 16..31: on stall; 0x20..0x5F + input n: on input n
                    byte mode = (byte)p[0];
                    if (mode != 0 && !(mode >= 16 && mode < 32) && !(mode >= 0x20 && mode < 0x60 && (mode & 0xF) >= 1 && (mode & 0xF) <= 5))
                    {
                        status = STATUS_INVALID;
                        break;
                    }
                    Stop(0);
                    events.AddRange(PositionEvents());
                    break;

                case "ResetCommand":
                    Position = 0;
                    break;

                case "SequenceWriteCommand":
                    status = WriteFlash((ushort)p[0], p.Skip(1).Select(b => (byte)b).ToArray());
                    break;

                case "SequenceReadCommand":
                    for (int i = 0; i < 16; i++)
                        values["Data" + i] = p[0] + i < Flash.Length ? Flash[p[0] + i] : 0xFF;
                    break;

                default: // converter mode: StandInDrive.Converter.cs
                    ExecuteBus(tag, p, values, ref status);
                    break;
            }
            values["Status"] = status;
        }

        private void Stop(int position)
        {
            Speed = 0;
            State = DriveState.Idle;
            Position = position;
        }

        private byte WriteSetting(int index, uint value)
        {
            var setting = _Description.Settings.FirstOrDefault(s => s.Index == index);
            if (setting == null) return STATUS_INVALID;
            if (setting.ReadOnly) return STATUS_REFUSED;
            uint max = setting.Type.EndsWith("Byte") || setting.Type.EndsWith("8") ? 0xFFu
                : setting.Type.EndsWith("Short") || setting.Type.EndsWith("16") ? 0xFFFFu : uint.MaxValue;
            if (value > max || (setting.ListKeys != null && setting.Type == "Enumeration" && !setting.ListKeys.Contains(value)))
                return STATUS_OUT_OF_RANGE;
            Registers[index] = value;
            NewStartNeeded |= setting.NeedsReset;
            return STATUS_OK;
        }

        private byte WriteFlash(ushort address, byte[] data)
        {
            if (address == FLASH_CONTROL_ADDRESS)
            {
                switch (data[0])
                {
                    case 0xA0:
                        for (int i = 0; i < Flash.Length; i++) Flash[i] = 0xFF;
                        FlashErases++;
                        FlashState = SequenceFlashState.Programming;
                        return STATUS_OK;
                    case 0x11:
                        FlashState = SequenceFlashState.Locked;
                        return STATUS_OK;
                    default:
                        return STATUS_INVALID;
                }
            }
            if (FlashState != SequenceFlashState.Programming) return STATUS_REFUSED;
            if (address + data.Length > Flash.Length) return STATUS_INVALID;
            for (int i = 0; i < data.Length; i++) Flash[address + i] &= data[i];
            return STATUS_OK;
        }

        /// <summary>
        /// The event tables that report the position (the drive sends them when a move has ended).
        /// </summary>
        private IEnumerable<byte[]> PositionEvents()
        {
            foreach (var e in _Description.Events.Where(e => e.Records.Any(r => IsPosition(r))))
            {
                var head = e.Parts.Take(3).Select(p => p.Literal ?? 0).ToArray();
                yield return Frame(head, Lay(e, new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase)));
            }
        }

        private static bool IsPosition(ReplyRecord r) => r.Tag == "CurrentPosition" || r.Name == "Position";

        /// <summary>
        /// Lays the reply records of a table: values from the command, else from the drive's state by tag or name.
        /// The last record (CS) is the checksum that <see cref="Frame"/> adds.
        /// </summary>
        private List<byte> Lay(DriveRequest description, Dictionary<string, long> values)
        {
            var data = new List<byte>();
            foreach (var record in description.Records.Take(description.Records.Count - 1))
            {
                long value = values.TryGetValue(record.Name ?? "", out long v) ? v : StateValue(record);
                for (int i = 0; i < record.Size; i++) data.Add((byte)(value >> (8 * i)));
            }
            return data;
        }

        private long StateValue(ReplyRecord record)
        {
            if (IsPosition(record)) return Position;
            switch (record.Tag)
            {
                case "HWArticleNumber": return ArticleIndex | (long)ArticleNumber << 8;
                case "DUArticleNumber": return SystemArticleIndex | (long)SystemArticleNumber << 8;
                case "SerialNumber": return SerialNumber;
                case "HardwareVersion": return HardwareVersion;
                case "CurrentStateOfController": return (byte)State;
                case "Temperature": return TemperatureCelsius + 40; // comXML formula x-40
                case "ErrorWord": return ErrorWord;
                case "DigitalInputState": return DigitalInputs;
                case "TotalRuntime": return TotalRuntimeHours;
                case "ErrorCounter": return ErrorCounter;
                case "AnalogInputValue0": return AnalogInputMillivolt;
                case "SupplyVoltage": return (long)Math.Round(SupplyVoltage * 5); // comXML formula x*0.2
            }
            if (record.Name == "L0-Drv:InfoBits") return NewStartNeeded ? 1 : 0; // bit 0: NewStartNeeded
            return record.Name == "Production date" ? ProductionDate : 0;
        }

        /// <summary>
        /// Echo + data + checksum byte, so that the whole message sums to 0 mod 256.
        /// </summary>
        private static byte[] Frame(IEnumerable<byte> request, List<byte> data)
        {
            var message = request.Take(3).Concat(data).ToList();
            message.Add((byte)-message.Sum(b => b));
            return message.ToArray();
        }

        #endregion
    }
}
