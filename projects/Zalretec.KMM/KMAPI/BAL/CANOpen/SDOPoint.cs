using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
using System;
using System.Collections.Generic;
using System.Data;

namespace Zalretec.KMAPI.BAL.CANOpen
{
  /// <summary>
  /// Implementation of a sdo data point.
  /// </summary>
  public class SDOPoint : ISDOPoint
  {
    #region Properties
    /// <summary>
    /// Returns the index of the sdo point.
    /// </summary>
    public byte Index { get; set; }

    /// <summary>
    /// Returns the name of the sdo point.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Returns the size of the sdo point read in bytes.
    /// </summary>
    public byte Size
    {
      // Only fixed-width integer types have a byte count. UINT8ARRAY4, UNDEFINED and any other
      // type fall through to the throw.
      get
      {
        switch (Type)
        {
          case DataType.INT8:
          case DataType.UINT8:
          case DataType.BITMASK8:
          case DataType.UINT8ARRAY8:
            return 1;

          case DataType.INT16:
          case DataType.UINT16:
          case DataType.BITMASK16:
            return 2;

          case DataType.INT32:
          case DataType.UINT32:
          case DataType.BITMASK32:
            return 4;

          case DataType.UINT8ARRAY4:
          case DataType.UNDEFINED:
          default:
            break;
        }
        throw new DataException(string.Format("\"{0}\" is an invalid type for a sdo point!", Type));
      }
    }

    /// <summary>
    /// Returns the timestamp of the sdo point.
    /// </summary>
    public DateTime Timestamp { get; private set; }

    /// <summary>
    /// Returns the data type of the sdo point.
    /// </summary>
    public DataType Type { get; set; }

    /// <summary>
    /// Returns the access type of the sdo point.
    /// </summary>
    public AccessType Access { get; internal set; }

    /// <summary>
    /// Returns the frame factor of a sdo point.
    /// </summary>
    public float Factor { get; set; }

    /// <summary>
    /// Returns the unit of the sdo point.
    /// </summary>
    public string Unit { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Returns the value of the sdo point.
    /// </summary>
    public long Value
    {
      get
      {
        return _Value;
      }
      // Every assignment refreshes Timestamp with local time, even when the value is unchanged.
      set
      {
        _Value = value;
        Timestamp = DateTime.Now;
      }
    }

    /// <summary>
    /// Returns the list select values.
    /// </summary>
    public Dictionary<int, string> List { get; internal set; }

    public KMMTag? KMMTag { get; internal set; }

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Default constructor.
    /// </summary>
    public SDOPoint() { }

    #endregion Constructor

    #region Private

    /// <summary>
    /// Assign the data to the value of the sdo point.
    /// </summary>
    private void AssignData(uint value)
    {
      // The cast keeps only the low bits of the raw value, then sign- or zero-extends it into
      // long. For example, 0xFFFF gives -1 for INT16 but 65535 for UINT16.
      switch (Type)
      {
        case DataType.INT8:
          Value = (sbyte)value;
          break;

        case DataType.UINT8:
        case DataType.BITMASK8:
        case DataType.UINT8ARRAY8:
          Value = (byte)value;
          break;

        case DataType.INT16:
          Value = (short)value;
          break;

        case DataType.UINT16:
        case DataType.BITMASK16:
          Value = (ushort)value;
          break;

        case DataType.INT32:
          Value = (int)value;
          break;

        case DataType.UINT32:
        case DataType.BITMASK32:
          Value = value;
          break;

        case DataType.UINT8ARRAY4:
        case DataType.UNDEFINED:
        default:
          throw new DataException(string.Format("\"{0}\" is an invalid type for a sdo point!", Type));
      }
    }

    #endregion Private

    #region ToString

    /// <summary>
    /// Overridden ToString function.
    /// </summary>
    public override string ToString()
    {
      // The index is shown as two hex digits, e.g. index 5 with value 12 gives "0x05 Name[12]".
      return string.Format("0x{0:X2} {1}[{2}]", Index, Name, Value);
    }

    #endregion ToString

    #region Update

    /// <summary>
    /// Updates the data from the device.
    /// </summary>
    public bool Update()
    {
      // Any failure, including an unset read delegate or an unsupported type, yields false and
      // leaves Value and Timestamp untouched.
      try
      {
        var value = _ReadFunction.Invoke(Index);
        AssignData(value);
      }
      catch
      {
        return false;
      }
      return true;
    }

    internal Func<byte, uint> _ReadFunction;

    #endregion Update

    #region Write

    /// <summary>
    /// Writes the value to a sdo point of int.
    /// </summary>
    public bool Write(int value)
    {
      // The cast keeps the bit pattern, so -1 is sent as 0xFFFFFFFF. Size throws for unsupported
      // types, which makes this return false. A write does not update Value.
      try
      {
        _WriteAction.Invoke(Index, (uint)value, Size);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    /// <summary>
    /// Writes the value to a sdo point of uint.
    /// </summary>
    public bool Write(uint value)
    {
      try
      {
        _WriteAction.Invoke(Index, value, Size);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }
    internal Action<byte, uint, byte> _WriteAction;

    #endregion Write

    /// <summary>
    /// Local value storage.
    /// </summary>
    private long _Value;
  }
}
