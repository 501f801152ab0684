using System;
using System.Collections.Generic;

namespace Zalretec.IntelHexInterpreter
{
    /// <summary>
    /// The data of an Intel-HEX file: its data records by their full (32-bit) address.
    /// </summary>
    public class HexFile
    {
        #region Properties

        /// <summary>
        /// Data records of the file by address, in ascending address order.
        /// </summary>
        public SortedDictionary<UInt32, HexLine> LinesDictionary { get; } = new SortedDictionary<UInt32, HexLine>();

        #endregion
    }

    /// <summary>
    /// One data record of an Intel-HEX file.
    /// </summary>
    public class HexLine
    {
        #region Properties

        /// <summary>
        /// Full address of the first data byte (extended linear/segment address included).
        /// </summary>
        public UInt32 Address { get; set; }

        /// <summary>
        /// Number of data bytes of the record.
        /// </summary>
        public byte ByteCount { get; set; }

        /// <summary>
        /// The data bytes of the record.
        /// </summary>
        public byte[] Data { get; set; }

        #endregion
    }
}
