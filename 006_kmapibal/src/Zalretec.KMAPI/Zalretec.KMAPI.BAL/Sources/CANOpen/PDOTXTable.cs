#nullable enable
namespace Zalretec.KMAPI.BAL.CANOpen
{
    public class PDOTXTable
    {
        protected PDOTXTable (PDOTXTable other)
        {

        }
        public PDOTXTable () { }

        public void AssignDrive(CANOpenDriver drive)
        { }
    }
}
