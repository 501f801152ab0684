namespace Zalretec.KMAPI.BAL.Enumerations
{
  /// <summary>
  /// Describes the available xml documents of the KMAPI BAL.
  /// </summary>
  public enum BALDocument : byte
  {
    /// <summary>
    /// These byte values follow declaration order, so reordering the members changes them.
    /// </summary>
    RS232DeviceList,
    RS232ComXML,
    CANOpenDeviceList,
    CANOpenComXML,
  }
}
