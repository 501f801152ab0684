/*
 * Byte-sized identifiers for device-list and ComXML documents per RS232 and CANOpen.
 */
namespace Zalretec.KMAPI.BAL
{
    public enum BALDocument : byte
    {
        RS232DeviceList,
        RS232ComXML,
        CANOpenDeviceList,
        CANOpenComXML
    }
}
