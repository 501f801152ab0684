/*
 * Names two document kinds, DeviceList and ComXML, stored as a byte.
 */
namespace Zalretec.KMAPI.HAL
{
    public enum HALDocument : byte
    {
        DeviceList, ComXML
    }
}
