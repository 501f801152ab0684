/*
 * Read/write permission levels, stored per entry in SubSDOTable.Access.
 */
namespace Zalretec.KMAPI.BAL
{
    public enum AccessMode
    {
        Undefined,
        ReadOnly,
        ReadWrite
    }
}
