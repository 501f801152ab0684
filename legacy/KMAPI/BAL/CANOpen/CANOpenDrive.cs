using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Interfaces;
using Zalretec.KMAPI.HAL.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalretec.KMAPI.Model.CANOpen;

namespace Zalretec.KMAPI.BAL.CANOpen
{
    public class CANOpenDrive : BusDrive
    {
        internal int? _SdoNr;
        internal int? _PdoNr;
        
        
        public override BusDefinition Bus => BusDefinition.CANOpen;

        public byte Node { get; }
        public Dictionary<int, SDOTable> SDOList { get; } = new Dictionary<int, SDOTable>();
        public Dictionary<int, PDORXTable> PDORXList { get; } = new Dictionary<int, PDORXTable>();
        public Dictionary<int, PDOTXTable> PDOTXList { get; } = new Dictionary<int, PDOTXTable>();


        /// <summary>
        /// Carries over only Converter and Node; the SDO and PDO dictionaries start empty.
        /// </summary>
        protected CANOpenDrive(CANOpenDrive other) : base(other)
        {
            Node = other.Node;
        }

        /// <summary>
        /// Node is fixed at construction and embedded in every Read and Write frame.
        /// </summary>
        internal CANOpenDrive(Converter converter, byte node) : base(converter)
        {
            Node = node;
        }

        /// <summary>
        /// Funzione di lettura trasponibile da supporto decorator a driver da libreria esterna, utilizzata per banchi
        /// statici su CAN come canfestival.
        /// </summary>
        public List<byte> Read(ushort index, byte subIndex)
        {
            // Skips the first four reply bytes and keeps up to the next four; a shorter reply
            // yields a shorter list.
            return Converter
                .Send($"Ws#0D#XL1[{Node}]#XL2[{index}]#XL1[{subIndex}]#XL4[0]#40#00#CK", 9)
                .Skip(4).Take(4).ToList();
        }

        /// <summary>
        /// Funzione di scrittura trasponibile da supporto decorator a driver da libreria esterna, utilizzata per banchi
        /// statici su CAN come canfestival.
        /// </summary>
        public void Write(ushort index, byte subIndex, int value, byte size)
        {
            // Passes 0 as the second Send argument, unlike Read's 9, and does not use the reply.
            Converter
                .Send($"Ws#0D#XL1[{Node}]#XL2[{index}]#XL1[{subIndex}]#XL4[{value}]#20#XL1[{size}]#CK", 0);
        }
    }
}
