using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL;
using System;
using System.Collections.Generic;

namespace Zalretec.KMAPI.Model.CANOpen
{
    /// <summary>
    /// Classe alternativa di `HAL.SDO.SDOTables` della libreria HAL. Aggiunge pseudo-supporto Dependency Injection tramite AssignDrive,
    /// che si occupa di assegnare le funzioni delegate ai metodi READ e WRITE.
    /// </summary>
    public class SDOTable 
    {
        private Dictionary<int, SubSDOTable> _SubSDOs;



        /// <summary>
        /// Delegato per la funzione di lettura nel servizio di rete, viene assegnato dalla funzione `AssignDrive`.
        /// </summary>
        protected Func<byte, List<byte>> _ReadFunction;

        /// <summary>
        /// Delegato per la funzione di scrittura nel servizio di rete, viene assegnato dalla funzione `AssignDrive`.
        /// </summary>
        protected Action<byte, int, byte> _WriteAction;


        public ushort Index { get; set; }
        public string Name { get; set; }
        public int Count => _SubSDOs.Count;

        /// <summary>
        /// Accesso certosino ad sub-SDO tramite indice.
        /// </summary>
        public SubSDOTable this[int subIndex] => _SubSDOs[subIndex];

        /// <summary>
        /// Shares the same sub-entry dictionary as other, so Add on either instance is visible on
        /// both. The read and write delegates are not taken over and must be set again through
        /// AssignDrive.
        /// </summary>
        protected SDOTable(SDOTable other)
        {
            _SubSDOs = other._SubSDOs;
            Index = other.Index;
            Name = other.Name;
        }

        public SDOTable()
        {
            _SubSDOs = new Dictionary<int, SubSDOTable>();
        }

        /// <summary>
        /// Ritorna il numero fissato di byte per ciascun tipo.
        /// </summary>
        /// <exception cref="Exception"></exception>
        private static byte ExtractSubSdoSize(SubSDOTable subSdo)
        {
            // Char and Bool travel as one byte. Any other type throws, which also aborts Write for
            // that sub-entry.
            switch (subSdo.Type)
            {
                case DataType.U8:
                case DataType.S8:
                case DataType.Char:
                case DataType.Bool:
                    return 1;
                case DataType.U16:
                case DataType.S16:
                    return 2;
                case DataType.U32:
                case DataType.S32:
                    return 4;
                default:
                    throw new Exception();
            }
        }

        public override string ToString()
        {
            // Index 0x2010, Name "Setup" and three entries give "0x2010 Setup | #Subindexes 3".
            return $"0x{Index:X4} {Name} | #Subindexes {Count}";
        }

        /// <summary>
        /// Assegna le funzioni di lettura e scrittura per la generazione di una lista SubSDOs da una SDOTable.
        /// </summary>
        public void AssignDrive(CANOpenDrive drive)
        {
            _ReadFunction = (byte subIndex) => { return drive.Read(Index, subIndex); };
            // The lambdas read the Index property at call time, not at assignment, so changing
            // Index after AssignDrive redirects every later read and write to the new object
            // index.
            _WriteAction = (byte subIndex, int value, byte size) => { drive.Write(Index, subIndex, value, size); };
        }

        /// <summary>
        /// Aggiunge un subSDO alla lista.
        /// </summary>
        public bool Add(SubSDOTable subSdo)
        {
            // A duplicate subindex keeps the existing entry and returns false.
            if (_SubSDOs.ContainsKey(subSdo.SubIndex))
                return false;

            _SubSDOs.Add(subSdo.SubIndex, subSdo);
            return true;
        }

        /// <summary>
        /// Aggiorna i subSDO nella lista con i valori letti dalla rete.
        /// </summary>
        public bool Update()
        {
            bool result = true;
            try
            {
                foreach (SubSDOTable subSdo in _SubSDOs.Values)
                {
                    // &= keeps the loop going after a failed sub-entry, so every sub-entry is read
                    // once; the result is false if any of them failed.
                    result &= Update(subSdo.SubIndex);
                }
            }
            catch (Exception)
            {
                return false;
            }

            return result;
        }

        /// <summary>
        /// Aggiorna il valore del subSDO selezionato nella lista con il valore letto dalla rete.
        /// </summary>
        public bool Update(byte subIndex)
        {
            try
            {
                // The bus read is sent before the subindex lookup, so an unknown subindex still
                // costs one read before failing. Any failure, including delegates not yet assigned
                // by AssignDrive, returns false instead of throwing.
                List<byte> rawValue = _ReadFunction(subIndex);
                _SubSDOs[subIndex].RawValue = rawValue.ToArray();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scrive il valore nel subSDO selezionato nella lista dei sub.
        /// </summary>
        public void Write(byte subIndex, int value)
        {
            // An unknown subindex is ignored with neither a write nor an error. The byte count
            // sent comes from the sub-entry's declared type.
            SubSDOTable subsdo = _SubSDOs != null && _SubSDOs.TryGetValue(subIndex, out SubSDOTable found) ? found : null;
            if (subsdo != null) 
            {
                byte size = ExtractSubSdoSize(subsdo);
                _WriteAction(subIndex, value, size);
            }
        }
    }
}
