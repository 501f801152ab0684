/*
 * Enumeration stored in one byte, with two members: DeviceList (0) and ComXML (1).
 */
namespace Zalretec.KMAPI.HAL.Enumerations
{
    public enum HALDocument : byte
    {
        DeviceList,
        ComXML
    }
}
