/*
 * Parses Intel-HEX text line by line into a HexFile. ParseRecord turns each non-blank line into
 * checked bytes, and Interpret then acts on the record type. Extended address records set a
 * running base address, and data records are stored under that base plus their offset. Reading
 * stops at the end-of-file record or at the end of the stream. Other record types, such as start
 * addresses, are skipped.
 */
using System;
using System.Globalization;
using System.IO;

namespace Zalretec.IntelHexInterpreter
{
    /// <summary>
    /// Reads Intel-HEX files (data, end-of-file, extended segment/linear address and start address records).
    /// </summary>
    public static class IntelHexInterpreter
    {
        #region Constant fields

        private const byte RECORD_DATA = 0x00;
        private const byte RECORD_END_OF_FILE = 0x01;
        private const byte RECORD_EXTENDED_SEGMENT_ADDRESS = 0x02;
        private const byte RECORD_EXTENDED_LINEAR_ADDRESS = 0x04;

        #endregion

        #region Methods, Public

        /// <summary>
        /// Reads the Intel-HEX text of <paramref name="stream"/> into a <see cref="HexFile"/>.
        /// </summary>
        /// <exception cref="FormatException">A line is no Intel-HEX record or its checksum is wrong.</exception>
        public static HexFile Interpret(Stream stream)
        {
            var hexFile = new HexFile();
            UInt32 baseAddress = 0;

            var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                byte[] record = ParseRecord(line);
                byte byteCount = record[0];
                // Bytes 1 and 2 form a big-endian 16-bit offset: 0x12, 0x34 gives 0x1234.
                UInt16 offset = (UInt16)((record[1] << 8) + record[2]);
                byte type = record[3];

                switch (type)
                {
                    case RECORD_DATA:
                        var data = new byte[byteCount];
                        Array.Copy(record, 4, data, 0, byteCount);
                        // A later record at the same full address replaces the earlier one. The
                        // sorted dictionary keeps the addresses in ascending order.
                        hexFile.LinesDictionary[baseAddress + offset] = new HexLine { Address = baseAddress + offset, ByteCount = byteCount, Data = data };
                        break;
                    case RECORD_END_OF_FILE:
                        return hexFile;
                    case RECORD_EXTENDED_SEGMENT_ADDRESS:
                        // The segment base is the value times 16: 0x1000 gives 0x10000.
                        baseAddress = (UInt32)((record[4] << 8) + record[5]) << 4;
                        break;
                    case RECORD_EXTENDED_LINEAR_ADDRESS:
                        // The linear base supplies the upper 16 address bits: 0x0800 gives
                        // 0x08000000.
                        baseAddress = (UInt32)((record[4] << 8) + record[5]) << 16;
                        break;
                }
            }
            return hexFile;
        }

        #endregion

        #region Methods, Private

        /// <summary>
        /// The bytes of a record line (":" + hex digits), checked against its length and checksum.
        /// </summary>
        private static byte[] ParseRecord(string line)
        {
            // The shortest record is a colon plus count, two address bytes, type and checksum,
            // which is 1 + 2*5 = 11 characters. An odd length keeps the hex digits in pairs.
            if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
            {
                throw new FormatException("Invalid line in hex file: " + line);
            }

            var record = new byte[(line.Length - 1) / 2];
            byte sum = 0;
            for (int i = 0; i < record.Length; i++)
            {
                record[i] = byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber);
                sum += record[i];
            }

            // The count must equal the record length minus four header bytes and the checksum. All
            // bytes, checksum included, must also sum to 0 modulo 256.
            if (record.Length != record[0] + 5 || sum != 0)
            {
                throw new FormatException("Invalid record in hex file: " + line);
            }
            return record;
        }

        #endregion
    }
}
