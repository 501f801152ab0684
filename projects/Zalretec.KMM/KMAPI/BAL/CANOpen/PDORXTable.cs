using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
namespace Zalretec.KMAPI.BAL.CANOpen
{
    /// <summary>
    /// Represents a PDO RX Table.
    /// </summary>
    public class PDORXTable : IPDORXTable
    {
        /// <summary>
        /// Copy constructor for <see cref="PDORXTable"></see> class.
        /// </summary>
        /// <param name="other"> </param>
        protected PDORXTable(PDORXTable other)
        {

        }
        /// <summary>
        /// Creates an instance of <see cref="PDORXTable"></see> class.
        /// </summary>
        public PDORXTable()
        {

        }
        /// <summary>
        /// Assigns <paramref name="drive"/> to this tables access layer.
        /// </summary>
        /// <param name="drive"></param>
        public void AssignDrive (CANOpenDriver drive)
        {

        }
    }
}
