using Zalretec.KMAPI.BAL.CANOpen;

namespace Zalretec.KMAPI.Model.CANOpen
{
    /// <summary>
    /// Classe alternativa di `HAL.PDO.PDOTXTables` della libreria HAL. Aggiunge pseudo-supporto Dependency Injection tramite AssignDrive,
    /// che si occupa di assegnare le funzioni delegate ai metodi di uso comune.
    /// </summary>
    public class PDOTXTable
    {
        /// <summary>
        /// The class declares no fields, so this copy constructor has nothing to carry over.
        /// </summary>
        protected PDOTXTable(PDOTXTable other)
        {

        }

        /// <summary>
        /// Public parameterless constructor, usable from outside the assembly.
        /// </summary>
        public PDOTXTable()
        {

        }

        /// <summary>
        /// Assegna la funzione di lettura per la generazione di una lista SubSDOs da una SDOTable.
        /// </summary>
        public void AssignDrive(CANOpenDrive drive)
        {
        }
    }
}
