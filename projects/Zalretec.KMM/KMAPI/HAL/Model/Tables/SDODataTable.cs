namespace Zalretec.KMAPI.HAL.Model.Tables
{
    /// <summary>
    /// Data table of a CANopen converter holding the bitfields of the nodes found on its bus (KMMTag CANOpenGetNodes).
    /// </summary>
    public class SDODataTable : DataTable
    {
        /// <summary>
        /// Adds no members; the type alone marks the table kind.
        /// </summary>
        public SDODataTable() : base()
        {
        }
    }
}
