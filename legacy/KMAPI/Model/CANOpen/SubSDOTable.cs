/*
 * Holds one sub-entry of an SDO table: its sub-index, descriptive metadata, raw bytes and a
 * decoded integer view. Assigning RawValue also records the local time in Timestamp. Value decodes
 * the bytes little-endian according to Type, and ToString shows that decoded value only when bytes
 * are present.
 */
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.Model.CANOpen
{
    public class SubSDOTable
    {
        private byte[] _RawValue;


        public byte SubIndex { get; set; }
        public string Name { get; set; }
        public DateTime Timestamp { get; private set; }
        public DataType Type { get; set; }
        public AccessMode Access { get; internal set; }
        public string Description { get; set; }

        public byte[] RawValue
        { 
            get => _RawValue; 
            set
            {
                _RawValue = value;
                // Every assignment, including null or unchanged bytes, refreshes Timestamp.
                Timestamp = DateTime.Now;
            }
        }
        /// <summary>
        /// Value of the sub SDO.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public long Value
        {
            get
            {
                // RawValue must be non-null and at least as long as the type's width. For example,
                // S16 bytes {0xFE, 0xFF} give 0xFFFE, which the short cast turns into -2.
                switch (Type)
                {
                    case DataType.S8:
                        return (sbyte)RawValue[0];
                    case DataType.S16:
                        return (short)((RawValue[1] << 8) + RawValue[0]);
                    case DataType.S32:
                        // This sum is int arithmetic, so a high byte of 0x80 or more yields a
                        // negative result: {0xFF, 0xFF, 0xFF, 0xFF} gives -1.
                        return (RawValue[3] << 24) + (RawValue[2] << 16) + (RawValue[1] << 8) + RawValue[0];
                    case DataType.U8:
                    case DataType.Char:
                        return RawValue[0];
                    case DataType.U16:
                        return (ushort)((RawValue[1] << 8) + RawValue[0]);
                    case DataType.Bool:
                        return RawValue[0];
                    case DataType.U32:
                        // The uint cast keeps those same four bytes positive, giving 4294967295.
                        return (UInt32)(((RawValue[3] << 24) + (RawValue[2] << 16) + (RawValue[1] << 8) + RawValue[0]));
                    default:
                        throw new ArgumentException();
                }
            }
        }


        public Dictionary<int, string> List { get; internal set; }


        public override string ToString()
        {
            // If RawValue is null, Value is never read. For SubIndex 5, Name "X" and U8 bytes
            // {0x2A}, this returns "0x05 X = 42".
            return $"0x{SubIndex:X2} {Name}{(RawValue != null ? $" = {Value}" : string.Empty)}";
        }
    }
}
