/*
 * Transmit PDO table type that CANOpenManager creates and attaches to a driver; its constructors
 * and AssignDrive have empty bodies.
 */
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
#nullable enable
namespace Zalretec.KMAPI.BAL.CANOpen
{
    public class PDOTXTable : IPDOTXTable
    {
        protected PDOTXTable (PDOTXTable other)
        {

        }
        public PDOTXTable () { }

        public void AssignDrive(CANOpenDriver drive)
        { }
    }
}
