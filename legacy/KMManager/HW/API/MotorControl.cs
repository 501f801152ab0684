using Zalretec.KMAPI.Model;
using Zalretec.KMAPI.Model.CANOpen;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Model;
using Zalretec.KMAPI.LLL;
using Zalretec.KMManager.Logging;
using Zalretec.KMManager.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using CANOpenSystem = Zalretec.KMManager.Model.CANOpenSystem;
using UserLevel = Zalretec.KMManager.Model.UserLevel;
using DataPoint = Zalretec.KMManager.Model.DataPoint;
using Parameter = Zalretec.KMManager.Model.Parameter;
using Driver = Zalretec.KMManager.Model.Driver;
using Firmware = Zalretec.KMManager.Model.Firmware;

namespace Zalretec.KMManager.HW.API
{
    /// <summary>
    /// General control of motor devices that are connected to Kann Manager.
    /// </summary>
    public static class MotorControl
    {
        #region Global Constants

        /// <summary>
        /// Separator between "name=value" entries in error-bit and info-bit strings.
        /// GetErrorsFromErrorBits and GetInfoBitNameAndValues split on it, and GetDeviceLiveData
        /// uses it to join two error-bit values into one string before parsing, so all three must
        /// agree on the exact text including its spaces.
        /// </summary>
        private const string _MAINAPPDATA_ERRORBITS_SEPERATOR = " | ";
        /// <summary>
        /// PingDevice matches this command exactly in a tracking list. Refreshing that table is the
        /// whole connectivity check, so a device must carry a table with this command for a ping to
        /// succeed.
        /// </summary>
        private const string _IDENTIFY_COMMAND = "ID#0D";
        private const int _IDENTIFY_LENGTH = 9;

        /// <summary>
        /// Object indexes used as keys into a CANopen drive's SDOList. The subindex constants below
        /// are grouped by the object they address, and the bracketed comment above each group
        /// repeats that object's index in hex and decimal.
        /// </summary>
        private const ushort _CANOPEN_SDO_INDEX_IDENTIFY_OBJECT = 0x1018;
        private const ushort _CANOPEN_SDO_INDEX_MOTOR_DRIVE_SETUP = 0x2010;
        private const ushort _CANOPEN_SDO_INDEX_MOTOR_CONTROL = 0x2011;
        private const ushort _CANOPEN_SDO_INDEX_COMMAND_AND_SETTING = 0x2013;
        private const ushort _CANOPEN_SDO_INDEX_HOMING_CONTROL = 0x2014;
        private const ushort _CANOPEN_SDO_INDEX_ZALRETEC_USER_C_INFO = 0x2015;
        private const ushort _CANOPEN_SDO_INDEX_ZALRETEC_USER_VAR = 0x2016;
        private const ushort _CANOPEN_SDO_INDEX_CAN_CONTROL = 0x2020;
        private const ushort _CANOPEN_SDO_INDEX_ACTUAL_POSITION = 0x6064;
        private const ushort _CANOPEN_SDO_INDEX_TARGET_POSITION = 0x607A;

        //[1018] 4120
        private const byte _CANOPEN_SUBINDEX_MOTOR_ID_OBJECT_VENDOR_ID = 0x01;
        private const byte _CANOPEN_SUBINDEX_MOTOR_ID_OBJECT_HW_ID_NR = 0x02;
        private const byte _CANOPEN_SUBINDEX_MOTOR_ID_OBJECT_SYS_IS_NR = 0x03;
        private const byte _CANOPEN_SUBINDEX_MOTOR_ID_OBJECT_SER_NR = 0x04;
        private const byte _CANOPEN_SUBINDEX_MOTOR_ID_OBJECT_FW_REV = 0x05;
        private const byte _CANOPEN_SUBINDEX_MOTOR_ID_OBJECT_FW_ID_NR = 0x06;
        //[2010] 8208
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DRIVER_FACTORY_SETTING = 0x01;
        /// <summary>
        /// Drive setup subindexes. ReadStandardConfigurationParameters(CANOpenSystem) decodes them
        /// and WriteStandardConfigurationParameters(CANOpenSystem) writes them. Several hold scaled
        /// values: speeds in 0.1 rpm steps, torques and ramps in half-percent steps, microsteps as
        /// a base-2 exponent.
        /// </summary>
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MOT_STEP_TYPE = 0x02;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_OUT_CONFIG = 0x03;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DRIVING_CURR_MAX = 0x04;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_ACC_MAX = 0x05;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DIN_LOW_THRESHOLD = 0x06;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DIN_HI_THRESHOLD = 0x07;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_GEAR_RATIO = 0x08;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_GEAR_BACKLASH = 0x09;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_CONTROL_MODE = 0x0A;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MICRO_STEPS_COUNT = 0x0B;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MIN_SPEED_01RPM = 0x0C;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MAX_SPEED_01RPM = 0x0D;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_HOLD = 0x0E;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_ACC = 0x0F;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_RUN = 0x10;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_DEC = 0x11;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_ACCELERATION = 0x12;
        private const byte _CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DECELERATION = 0x13;
        //[2011] 8209
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_MOTOR_STATE = 0x01;
        /// <summary>
        /// Motor control subindexes. GetDeviceLiveData refreshes only ERRORBITS, MAIN_STATE and
        /// TEMPERATURE individually, and Rotate writes TARGET_SPEED.
        /// </summary>
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_TARGET_POSITION = 0x02;
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_ACTUAL_POSITION = 0x03;
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_TARGET_SPEED = 0x04;
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_ENCODER_POSITION = 0x05;
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_REGULATOR_BITS = 0x06;
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_MAIN_STATE = 0x07;
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_TEMPERATURE = 0x08;
        private const byte _CANOPEN_SUBINDEX_MOTOR_CONTROL_ERRORBITS = 0x09;
        //[2013] 8211
        private const byte _CANOPEN_COMMAND_AND_SETTING_CMD_STORE_NV = 0x04; // 2013
        private const byte _CANOPEN_COMMAND_AND_SETTING_CMD_SET_ACT_POS_AS_HOME = 0x40; // 2013
        //[2015] 8213
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERCINFO_VERSION = 0x01;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_TEXT_1_4 = 0x02;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_TEXT_5_8 = 0x03;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_TEXT_9_12 = 0x04;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_TEXT_13_16 = 0x05;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_TEXT_17_20 = 0x06;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_TEXT_21_24 = 0x07;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_TEXT_25_28_ = 0x08;
        //[2016] 8214
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U16_TIMER5MS_0 = 0x01;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U16_TIMER5MS_1 = 0x02;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U16_TIMER5MS_2 = 0x03;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U16_TIMER5MS_3 = 0x04;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U8_STEPCHAIN_0 = 0x05;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U8_STEPCHAIN_1 = 0x06;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U8_STEPCHAIN_2 = 0x07;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_U8_STEPCHAIN_3 = 0x08;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_I32_POSVAR_0 = 0x09;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_I32_POSVAR_1 = 0x0A;
        private const byte _CANOPEN_SUBINDEX_ZALRETEC_USERVAR_I32_POSVAR_2 = 0x0B;
        //[2020] 8224
        private const byte _CANOPEN_SUBINDEX_CAN_CONTROL_CMD = 0x01;
        private const byte _CANOPEN_COMMAND_CAN_CONTROL_CMD_REINIT_CAN = 0x84;
        private const byte _CANOPEN_COMMAND_CAN_CONTROL_CMD_STORE_NV_SETT_TO_NV_MEM = 0x98;
        //[2014] 8212
        private const byte _CANOPEN_SUBINDEX_HOMING_CONTROL_MODE = 0x01;
        private const byte _CANOPEN_SUBINDEX_HOMING_CONTROL_TIMEOUT = 0x02;
        private const byte _CANOPEN_SUBINDEX_HOMING_CONTROL_SPEED = 0x03;
        #endregion


        #region Public Statics

        /// <summary>
        /// Indicates if currently a firmware programming or firmware update is running.
        /// </summary>
        public static bool IsProgrammingSequenceOrUpdatingFW = false;
        /// <summary>
        /// Gets the version of the currently used MotionAPI Low-Level-Library.
        /// </summary>
        public static Version LllVersion => typeof(Connection).Assembly.GetName().Version;
        /// <summary>
        /// Gets the version of the currently used MotionAPI Hardware-Abstraction-Layer.
        /// </summary>
        public static Version HalVersion => typeof(HALManager).Assembly.GetName().Version;
        /// <summary>
        /// Gets the version of the currently used MotionAPI Business-Application-Layer.
        /// </summary>
        public static Version BalVersion => typeof(BALManager).Assembly.GetName().Version;


        /// <summary>
        /// Live connection objects keyed by the model objects built during SearchDevices. The
        /// dictionaries also serve as lock objects for serial and converter access. Lookups go by
        /// serial number through GetSerialDrive and GetConverter rather than by key identity, so
        /// callers may pass any model instance carrying the right number.
        /// </summary>
        private static readonly Dictionary<SerialSystem, SerialDrive> _SerialDrivesDictionary = new Dictionary<SerialSystem, SerialDrive>();
        /// <summary>
        /// Holds each converter found, CANopen or not. CANopen drives behind a converter have no
        /// entry of their own; they are reached through their parent converter and node number in
        /// GetCanOpenDrive.
        /// </summary>
        private static readonly Dictionary<ConverterSystem, Converter> _ConverterDictionary = new Dictionary<ConverterSystem, Converter>();


        /// <summary>
        /// Gets a list of the detected serial systems.
        /// </summary>
        public static List<SerialSystem> SerialSystemsList => _SerialDrivesDictionary.Keys.ToList();
        /// <summary>
        /// Gets a list of the detected converter systems.
        /// </summary>
        public static List<ConverterSystem> ConvertersList => _ConverterDictionary.Keys.ToList();
        #endregion


        #region Private Statics

        #region Systemic translations

        /// <summary>
        /// Translates HAL user-level flags into the model enum. Each declared model member's bit
        /// pattern is tested against oldLevel, and members whose bits are all present are OR-ed
        /// into the result; bits with no matching model member are dropped. The test casts the
        /// model value to the HAL type, so it relies on both enums using the same bit values.
        /// Example: a model member worth 0b0110 is copied only when both of those bits are set, and
        /// a member worth 0 matches any input.
        /// </summary>
        private static UserLevel CastUserLevel(Zalretec.KMAPI.HAL.UserLevel oldLevel)
        {
            UserLevel newLevel = 0;

            // Enum.GetValues returns every declared member, including combined ones, so a model
            // member that is itself a combination is added only when all of its parts are set in
            // oldLevel.
            Enum.GetValues(typeof(UserLevel)).Cast<Model.UserLevel>().ToList().ForEach(level =>
            {
                if ((oldLevel & (Zalretec.KMAPI.HAL.UserLevel)level) == (Zalretec.KMAPI.HAL.UserLevel)level)
                    newLevel |= level;
            });

            return newLevel;
        }

        /// <summary>
        /// Builds the UI model for one CANopen drive on a converter. Driver and firmware
        /// descriptions are copied from the drive object. The system's own article number and index
        /// are decoded from subindex 0x03 of the identity object, which is refreshed first so that
        /// the raw bytes are current.
        /// </summary>
        private static CANOpenSystem ConvertBusDrive(CANOpenDrive drive, ConverterSystem converter)
        {
            SDOTable driveDescriptionSDOTable = drive.SDOList[_CANOPEN_SDO_INDEX_IDENTIFY_OBJECT];
            driveDescriptionSDOTable.Update();

            Driver driver = new Driver
            {
                ArticleNumber = drive.ArticleNumber,
                ArticleIndex = drive.ArticleIndex,
                ArticleDesignation = drive.ArticleDesignation,
                ArticleDescription = drive.ArticleDescription,
                Firmware = new Firmware
                {
                    ArticleNumber = drive.Firmware.ArticleNumber,
                    ArticleIndex = drive.Firmware.ArticleIndex,
                    ArticleDesignation = drive.Firmware.ArticleDesignation,
                    ArticleDescription = drive.Firmware.ArticleDescription,
                    Version = drive.Firmware.Version,
                    AvailableFWVersions = drive.Firmware.AvailableVersions,
                    Bootloader = drive.Bootloader
                }
            };

            // Raw bytes 3, 2 and 1 form the article number from high to low, and byte 0 is the
            // index. Example: raw {0x05, 0x10, 0x20, 0x03} gives 0x032010 = 204816 with index 5.
            return new CANOpenSystem(converter)
            {
                ArticleNumber = driveDescriptionSDOTable[0x03].RawValue[3] << 16 | driveDescriptionSDOTable[0x03].RawValue[2] << 8 | driveDescriptionSDOTable[0x03].RawValue[1],
                ArticleIndex = driveDescriptionSDOTable[0x03].RawValue[0],
                SerialNumber = drive.SerialNumber,
                Driver = driver,
                Node = drive.Node,
            };
        }

        /// <summary>
        /// Only CANopen converters get child devices. Each drive found on the converter becomes a
        /// CANOpenSystem appended to the converter system's DevicesList, and entries already in
        /// that list are kept. Other converter types leave the list untouched.
        /// </summary>
        private static void CreateDevices(ConverterSystem convSystem, Converter converter)
        {
            if (converter is CANOpenConverter canOpenConverter)
            {
                // UpdateDrives runs before the enumeration, so the foreach sees the result of a
                // fresh bus scan.
                canOpenConverter.UpdateDrives();
                foreach (CANOpenDrive canOpenDrive in canOpenConverter)
                {
                    convSystem.DevicesList.Add(ConvertBusDrive(canOpenDrive, convSystem));
                }
            }
        }

        /// <summary>
        /// Builds one SerialSystem per found drive and registers it with its live drive in
        /// _SerialDrivesDictionary. The driver model gets three sections in order: tracking tables,
        /// all refreshed; online tables, skipped on timeout; and command tables, described but not
        /// sent. Each drive is expected to carry a tracking table whose command contains "RI#0D",
        /// because identity values are read from it.
        /// </summary>
        private static void ConvertSerialDrives(List<SerialDrive> serDrives)
        {
            foreach (SerialDrive drive in serDrives)
            {
                TrackingTable identifierData = drive.TrackingList.Find(data => data.Command.Contains("RI#0D"));
                identifierData.Update();

                // Driver article number and index come from raw bytes of data point 0, with bytes
                // 3 to 1 from high to low and byte 0 as index. This is the same layout
                // ConvertBusDrive uses for the CANopen identity object.
                Driver driver = new Driver
                {
                    ArticleNumber = (identifierData[0].RawValue[3] << 16) | (identifierData[0].RawValue[2] << 8) | identifierData[0].RawValue[1],
                    ArticleIndex = identifierData[0].RawValue[0],
                    Firmware = new Firmware
                    {
                        ArticleNumber = drive.Firmware.ArticleNumber,
                        ArticleIndex = drive.Firmware.ArticleIndex,
                        Version = drive.Firmware.Version,
                        AvailableFWVersions = drive.Firmware.AvailableVersions,
                    }
                };
                // Tracking tables are refreshed before copying, so each DataPoint carries a value
                // read just now. Digits falls back to 0 when the HAL point has none.
                driver.DataList = new List<DriverData>();
                foreach (TrackingTable table in drive.TrackingList)
                {
                    table.Update();
                    DriverData data = new DriverData()
                    {
                        Command = table.Command,
                        Name = table.Information,
                        UserLevel = CastUserLevel(table.UserLevel),
                        DataPoints = new List<DataPoint>(),
                    };
                    // HAL data points become model DataPoints in table order, so a point's
                    // position in the UI list matches its HAL index.
                    foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                    {
                        DataPoint dataPoint = new DataPoint()
                        {
                            Name = point.Name,
                            Value = point.Value,
                            Digits = point.Digits ?? 0,
                            Unit = point.Unit,
                            UserLevel = CastUserLevel(point.UserLevel)
                        };
                        // Only these three input kinds are mapped; any other HAL type is shown as
                        // read-only TextOut.
                        switch (point.Type)
                        {
                            case DataType.TextBox:
                                dataPoint.Type = DataPointType.TextBox;
                                break;
                            case DataType.ComboBox:
                                dataPoint.Type = DataPointType.ComboBox;
                                break;
                            case DataType.SpinBox:
                                dataPoint.Type = DataPointType.SpinBox;
                                break;
                            default:
                                dataPoint.Type = DataPointType.TextOut;
                                break;
                        }
                        data.DataPoints.Add(dataPoint);
                    }
                    driver.DataList.Add(data);
                }
                // Online tables are copied without Digits, and this mapping has no SpinBox case,
                // so a SpinBox point in an online table ends up as TextOut.
                foreach (OnlineTable table in drive.OnlineList)
                {
                    try
                    {
                        table.Update();
                    }
                    catch (TimeoutException) // if table will not be updated, which can happen, because "Test Communication" is off
                    {
                        continue;
                    }
                    DriverData data = new DriverData()
                    {
                        Command = table.Command,
                        Name = table.Information,
                        UserLevel = CastUserLevel(table.UserLevel),
                        DataPoints = new List<DataPoint>(),
                    };
                    foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                    {
                        DataPoint dataPoint = new DataPoint()
                        {
                            Name = point.Name,
                            Value = point.Value,
                            Unit = point.Unit,
                            UserLevel = CastUserLevel(point.UserLevel)
                        };
                        switch (point.Type)
                        {
                            case DataType.ComboBox:
                                dataPoint.Type = DataPointType.ComboBox;
                                break;
                            case DataType.TextBox:
                                dataPoint.Type = DataPointType.TextBox;
                                break;
                            default:
                                dataPoint.Type = DataPointType.TextOut;
                                break;
                        }
                        data.DataPoints.Add(dataPoint);
                    }
                    driver.DataList.Add(data);
                }
                // Command tables are only described here. DriverCommand receives the table's Send
                // method as a delegate so that the UI can fire it later. Command data points get
                // no Value because nothing has been read for them yet.
                driver.CommandsList = new List<DriverCommand>();
                foreach (CommandTable table in drive.CommandsList)
                {
                    DriverCommand command = new DriverCommand(table.Send)
                    {
                        Command = table.Command,
                        Name = table.Information,
                        Info = table.Hint,
                        Warning = table.Warning,
                        UserLevel = CastUserLevel(table.UserLevel),
                        DataPoints = new List<DataPoint>(),
                        Parameters = new List<Parameter>()
                    };
                    foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                    {
                        DataPoint dataPoint = new DataPoint()
                        {
                            Name = point.Name,
                            Unit = point.Unit,
                            UserLevel = CastUserLevel(point.UserLevel)
                        };
                        switch (point.Type)
                        {
                            case DataType.ComboBox:
                                dataPoint.Type = DataPointType.ComboBox;
                                break;
                            case DataType.TextBox:
                                dataPoint.Type = DataPointType.TextBox;
                                break;
                            default:
                                dataPoint.Type = DataPointType.TextOut;
                                break;
                        }
                        command.DataPoints.Add(dataPoint);
                    }
                    // Placeholders are copied in table order; parameter arrays passed to
                    // SendCommand later must follow this same order.
                    foreach (Zalretec.KMAPI.HAL.Model.Parameter parameter in table.Placeholders)
                    {
                        Parameter parameter1 = new Parameter
                        {
                            Name = parameter.Name,
                            Type = parameter.Type,
                            Min = parameter.Min,
                            Max = parameter.Max,
                            Enum = parameter.Enumerations
                        };
                        command.Parameters.Add(parameter1);
                    }
                    driver.CommandsList.Add(command);
                }
                // The system's article number and serial number come from data points 2 and 1 of
                // the identity table. Each is parsed from its displayed Value through double, so
                // the integer cast truncates any fractional part toward zero.
                SerialSystem system = new SerialSystem
                {
                    ArticleNumber = (int)Convert.ToDouble(identifierData[2].Value),
                    Driver = driver,
                    SerialNumber = (uint)Convert.ToDouble(identifierData[1].Value),
                    ComPort = drive.PortName,

                };
                // PositionRange is set only when a data entry for "DC#0D#FE#CK" exists, from the
                // Value of its first data point; otherwise the property keeps its default.
                if (system.Driver.DataList.Find(data => data.Command.Contains("DC#0D#FE#CK")) != null)
                {
                    system.PositionRange = Convert.ToInt32(system.Driver.DataList.Find(data => data.Command.Contains("DC#0D#FE#CK")).DataPoints[0].Value);
                }
                _SerialDrivesDictionary.Add(system, drive);
            }
        }

        /// <summary>
        /// Mirrors ConvertSerialDrives for converters, with two differences. The system's article
        /// number and index are taken from raw bytes of data point 2 of the RI#0D tracking table,
        /// not from parsed values. After the tables are copied, CreateDevices appends the CANopen
        /// drives on the converter's bus before the converter is registered.
        /// </summary>
        private static void ConvertConverters(List<Converter> converters)
        {
            foreach (Converter converter in converters)
            {
                TrackingTable identifierData = converter.TrackingList.Find(data => data.Command.Contains("RI#0D"));
                identifierData.Update();

                Driver driver = new Driver
                {
                    ArticleNumber = converter.ArticleNumber,
                    ArticleIndex = converter.ArticleIndex,
                    ArticleDesignation = converter.ArticleDesignation,
                    ArticleDescription = converter.ArticleDescription,
                    Firmware = new Firmware
                    {
                        ArticleNumber = converter.Firmware.ArticleNumber,
                        ArticleIndex = converter.Firmware.ArticleIndex,
                        Version = converter.Firmware.Version,
                        AvailableFWVersions = converter.Firmware.AvailableVersions,
                        Bootloader = converter.Bootloader
                    }
                };
                // Raw bytes 3, 2 and 1 of data point 2 form the article number and byte 0 is the
                // index. Example: {0x01, 0x00, 0x10, 0x00} gives 0x001000 = 4096 with index 1.
                ConverterSystem system = new ConverterSystem
                {
                    ArticleNumber = (identifierData[2].RawValue[3] << 16) | (int)(identifierData[2].RawValue[2] << 8) | identifierData[2].RawValue[1],
                    ArticleIndex = identifierData[2].RawValue[0],
                    SerialNumber = converter.SerialNumber,
                    ComPort = converter.PortName,
                    Driver = driver
                };
                // The data list hangs off system.Driver. Its content and order match the serial
                // path: tracking tables, then online tables, then commands.
                system.Driver.DataList = new List<DriverData>();
                foreach (TrackingTable table in converter.TrackingList)
                {
                    table.Update();
                    DriverData data = new DriverData()
                    {
                        Command = table.Command,
                        Name = table.Information,
                        UserLevel = CastUserLevel(table.UserLevel),
                        DataPoints = new List<DataPoint>(),
                    };
                    foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                    {
                        DataPoint dataPoint = new DataPoint()
                        {
                            Name = point.Name,
                            Value = point.Value,
                            Digits = point.Digits ?? 0,
                            Unit = point.Unit,
                            UserLevel = CastUserLevel(point.UserLevel)
                        };
                        switch (point.Type)
                        {
                            case DataType.TextBox:
                                dataPoint.Type = DataPointType.TextBox;
                                break;
                            case DataType.ComboBox:
                                dataPoint.Type = DataPointType.ComboBox;
                                break;
                            case DataType.SpinBox:
                                dataPoint.Type = DataPointType.SpinBox;
                                break;
                            default:
                                dataPoint.Type = DataPointType.TextOut;
                                break;
                        }
                        data.DataPoints.Add(dataPoint);
                    }
                    system.Driver.DataList.Add(data);
                }
                foreach (OnlineTable table in converter.OnlineList)
                {
                    try
                    {
                        table.Update();
                    }
                    catch (TimeoutException) // if table will not be updated, which can happen, because "Test Communication" is off
                    {
                        continue;
                    }
                    DriverData data = new DriverData()
                    {
                        Command = table.Command,
                        Name = table.Information,
                        UserLevel = CastUserLevel(table.UserLevel),
                        DataPoints = new List<DataPoint>(),
                    };
                    foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                    {
                        DataPoint dataPoint = new DataPoint()
                        {
                            Name = point.Name,
                            Value = point.Value,
                            Unit = point.Unit,
                            UserLevel = CastUserLevel(point.UserLevel)
                        };
                        switch (point.Type)
                        {
                            case DataType.ComboBox:
                                dataPoint.Type = DataPointType.ComboBox;
                                break;
                            case DataType.TextBox:
                                dataPoint.Type = DataPointType.TextBox;
                                break;
                            default:
                                dataPoint.Type = DataPointType.TextOut;
                                break;
                        }
                        data.DataPoints.Add(dataPoint);
                    }
                    system.Driver.DataList.Add(data);
                }
                system.Driver.CommandsList = new List<DriverCommand>();
                foreach (CommandTable table in converter.CommandsList)
                {
                    DriverCommand command = new DriverCommand(table.Send)
                    {
                        Command = table.Command,
                        Name = table.Information,
                        Info = table.Hint,
                        Warning = table.Warning,
                        UserLevel = CastUserLevel(table.UserLevel),
                        DataPoints = new List<DataPoint>(),
                        Parameters = new List<Parameter>()
                    };
                    foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                    {
                        DataPoint dataPoint = new DataPoint()
                        {
                            Name = point.Name,
                            Unit = point.Unit,
                            UserLevel = CastUserLevel(point.UserLevel)
                        };
                        switch (point.Type)
                        {
                            case DataType.ComboBox:
                                dataPoint.Type = DataPointType.ComboBox;
                                break;
                            case DataType.TextBox:
                                dataPoint.Type = DataPointType.TextBox;
                                break;
                            default:
                                dataPoint.Type = DataPointType.TextOut;
                                break;
                        }
                        command.DataPoints.Add(dataPoint);
                    }
                    foreach (Zalretec.KMAPI.HAL.Model.Parameter parameter in table.Placeholders)
                    {
                        Parameter parameter1 = new Parameter
                        {
                            Name = parameter.Name,
                            Type = parameter.Type,
                            Min = parameter.Min,
                            Max = parameter.Max,
                            Enum = parameter.Enumerations
                        };
                        command.Parameters.Add(parameter1);
                    }
                    system.Driver.CommandsList.Add(command);
                }
                // Devices are created before registration, so a converter appears in
                // ConvertersList with its CANopen children already filled in. An exception thrown
                // by UpdateDrives stops this converter from being registered.
                CreateDevices(system, converter);
                _ConverterDictionary.Add(system, converter);
            }
        }

        /// <summary>
        /// Matches on SerialNumber rather than on the key instance, so a caller's own copy of a
        /// system still finds its drive. Returns null when no entry has that number; when several
        /// share it, the first key in enumeration order wins.
        /// </summary>
        private static SerialDrive GetSerialDrive(KMSystem system)
        {
            SerialSystem serialSystem = _SerialDrivesDictionary.Keys.FirstOrDefault(dev => dev.SerialNumber == system.SerialNumber);
            if (serialSystem == null)
                return null;

            return _SerialDrivesDictionary[serialSystem];
        }

        /// <summary>
        /// Same lookup as GetSerialDrive, over the converter dictionary; returns null when the
        /// serial number is unknown.
        /// </summary>
        private static Converter GetConverter(KMSystem system)
        {
            ConverterSystem converterSystem = _ConverterDictionary.Keys.FirstOrDefault(dev => dev.SerialNumber == system.SerialNumber);
            if (converterSystem == null)
                return null;

            return _ConverterDictionary[converterSystem];
        }

        /// <summary>
        /// Resolves a CANopen drive through its parent. The converter is found by the parent
        /// system's serial number, cast to CANOpenConverter, and indexed by the drive's node
        /// number. First throws InvalidOperationException when no converter matches, and the
        /// explicit cast throws InvalidCastException when the match is not a CANopen converter.
        /// </summary>
        private static CANOpenDrive GetCanOpenDrive(CANOpenSystem system)
        {
            var conv = GetConverter(system.Converter);
            var converter = (CANOpenConverter)_ConverterDictionary.Values.First(drv => drv.SerialNumber == system.Converter.SerialNumber);
            if (converter == null)
                return null;

            return (CANOpenDrive)converter[system.Node];
        }

        #endregion

        #region HELPER

        /// <summary>
        /// Disposes every live connection before clearing, so ports are released rather than merely
        /// forgotten. Model objects held by callers are not touched, but lookups for them return
        /// null afterwards. Both callers hold _SerialDrivesDictionary's lock around this call.
        /// </summary>
        private static void ClearConnections()
        {
            if (_SerialDrivesDictionary != null) {
                foreach (SerialDrive drive in _SerialDrivesDictionary.Values)
                {
                    drive.Dispose();
                }
                _SerialDrivesDictionary.Clear(); 
            }
            if (_ConverterDictionary != null) {
                foreach (Converter converter in _ConverterDictionary.Values)
                {
                    converter.Dispose();
                }
                _ConverterDictionary.Clear(); 
            }
        }

        /// <summary>
        /// Picks an error table by testing the bootloader name for markers in a fixed order: RS232
        /// or 190092 first, then RS485 or 190108, then CAN or 190109. A later marker is never
        /// consulted once an earlier one matches. The same code means different things per table:
        /// -7 reads "Communication error" in the first table and "no connection" in the other two.
        /// Codes outside a table, and names with no marker, get generic texts.
        /// </summary>
        private static string GetBootloaderErrorMessage(KMSystem system, int errorCode)
        {
            if (system.Driver.Firmware.Bootloader.Contains("RS232") || system.Driver.Firmware.Bootloader.Contains("190092"))
            {
                switch (errorCode)
                {
                    case 0:
                        return "No error";
                    case -1:
                        return "Unknown error";
                    case -2:
                        return "File not found";
                    case -3:
                        return "Chip-ID doesn't match";
                    case -4:
                        return "Wrong hardware";
                    case -5:
                        return "Unreachable port";
                    case -6:
                        return "Invalid arguments";
                    case -7:
                        return "Communication error";
                    case -8:
                        return "No access to COM-port";
                    case -9:
                        return "Corrupted file";
                    case -10:
                        return "Command rejected";
                    case -11:
                        return "Unknown cpu";
                    case -12:
                        return "Invalid port";
                    case -13:
                        return "EEPROM check failed";
                    case -14:
                        return "Nothing done";
                    case -15:
                        return "Can't enter boot mode";
                    default:
                        return "ERROR! Unknown error code";
                }
            }
            else if (system.Driver.Firmware.Bootloader.Contains("RS485") || system.Driver.Firmware.Bootloader.Contains("190108")) 
            {
                switch (errorCode)
                {
                    case 0:
                        return "No error";
                    case -1:
                        return "eMS_ERR_OUTofRange";
                    case -2:
                        return "Parameter is write protected";
                    case -3:
                        return "Command not accepted";
                    case -4:
                        return "Command not known";
                    case -5:
                        return "Parameter is not known";
                    case -6:
                        return "Action failed";
                    case -7:
                        return "no connection";
                    case -8:
                        return "Wrong checksum";
                    case -9:
                        return "No Acknowledge";
                    case -10:
                        return "No access to COM-port";
                    case -11:
                        return "eMS_ERR_CANDEVICE";
                    case -12:
                        return "eMS_ERR_ANSWER_LENGTH";
                    case -13:
                        return "eMS_ERR_uC_Rev_ID";
                    case -14:
                        return "eMS_ERR_App_Call_Param";
                    case -15:
                        return "eMS_ERR_NoFileinMem";
                    case -16:
                        return "eMS_ERR_HW_ID";
                    case -17:
                        return "eMS_ERR_Verify";
                    default:
                        return "ERROR! Unknown error code";
                }
            }
            else if (system.Driver.Firmware.Bootloader.Contains("CAN") || system.Driver.Firmware.Bootloader.Contains("190109"))
            {
                switch (errorCode)
                {
                    case 0:
                        return "No error";
                    case -1:
                        return "eMS_ERR_OUTofRange";
                    case -2:
                        return "Parameter is write protected";
                    case -3:
                        return "Command not accepted";
                    case -4:
                        return "Command not known";
                    case -5:
                        return "Parameter is not known";
                    case -6:
                        return "Action failed";
                    case -7:
                        return "no connection";
                    case -8:
                        return "Wrong checksum";
                    case -9:
                        return "No Acknowledge";
                    case -10:
                        return "No access to COM-port";
                    case -11:
                        return "eMS_ERR_CANDEVICE";
                    case -12:
                        return "eMS_ERR_ANSWER_LENGTH";
                    case -13:
                        return "eMS_ERR_uC_Rev_ID";
                    case -14:
                        return "eMS_ERR_App_Call_Param";
                    case -15:
                        return "eMS_ERR_NoFileinMem";
                    case -16:
                        return "eMS_ERR_HW_ID";
                    case -17:
                        return "eMS_ERR_Verify";
                    // Codes -30 to -33 exist only in this table; the same codes under an RS485
                    // bootloader fall to the default text.
                    case -30:
                        return "eMS_ERR_USERBREAK";
                    case -31:
                        return "eMS_ERR_UNSPECIFIED";
                    case -32:
                        return "eMS_ERR_CAN_ERROR_COUNTER";
                    case -33:
                        return "eMS_ERR_FileNotFound";
                    default:
                        return "ERROR! Unknown error code";
                }
            }
            return "ERROR! Unknown bootloader and error code";
        }

        /// <summary>
        /// Besides building the descriptor, this overload sends the read-parameter command for the
        /// PID through SendCommand, which looks the table up again by its command text.
        /// ReadStandardConfigurationParameters reads the reply right after each call. The PID is
        /// the enum member's numeric value, so Convert.ToByte throws OverflowException for members
        /// above 255.
        /// </summary>
        private static DriverConfigParam<T> CreateDriverConfigParam<T>(MotorConfigParameterEnum enumeration, SerialSystem system)
        {
            CommandTable readConfigParameterCommand = GetSerialDrive(system).CommandsList.Where(cmd => cmd.Command.StartsWith("DC#0D#XL1") && cmd.Placeholders.Length == 1).First();
            DriverConfigParam<T> driverConfigParam = new DriverConfigParam<T>()
            {
                PID = Convert.ToByte(enumeration),
                Name = Enum.GetName(typeof(MotorConfigParameterEnum), enumeration)
            };
            SendCommand(system, readConfigParameterCommand.Command, driverConfigParam.PID.ToString());
            return driverConfigParam;
        }
        /// <summary>
        /// Descriptor only, with no device traffic. The CANopen reader uses this overload because
        /// it fetches values from the SDO table itself.
        /// </summary>
        private static DriverConfigParam<T> CreateDriverConfigParam<T>(MotorConfigParameterEnum enumeration)
        {
            return new DriverConfigParam<T>()
            {
                PID = Convert.ToByte(enumeration),
                Name = Enum.GetName(typeof(MotorConfigParameterEnum), enumeration)
            };
        }

        /// <summary>
        /// Packs the flags into the top bits: the first flag lands on bit 8 - length and each
        /// following flag one bit higher, so in an 8-element array element i maps to bit i.
        /// Example: {true, false, true, false, false, false, false, false} sets bits 0 and 2,
        /// giving 5. A 3-element {true, false, true} starts at bit 5 and gives 0xA0.
        /// </summary>
        private static byte ConvertBoolArrayToByte(bool[] source)
        {
            byte result = 0;
            int index = 8 - source.Length;

            foreach (bool b in source)
            {
                if (b) result |= (byte)(1 << (index));
                index++;
            }
            return result;
        }

        /// <summary>
        /// Inverse for full bytes: element i is bit i. Example: 0x05 gives {true, false, true,
        /// false, false, false, false, false}. A round trip through ConvertBoolArrayToByte is exact
        /// only for 8-element arrays.
        /// </summary>
        private static bool[] ConvertByteToBoolArray(byte b)
        {
            bool[] result = new bool[8];

            for (int i = 0; i < 8; i++)
            {
                result[i] = ((b & (1 << i)) == 0 ? 0 : 1) == 1;
            }

            return result;
        }

        /// <summary>
        /// Keeps only entries containing "=1", strips the first "=1" from each, and joins the
        /// remaining names with newlines. RemoveEmptyEntries drops empty pieces, such as those left
        /// by a trailing separator. Example: "OverTemp=1 | Stall=0 | NoPower=1" gives
        /// "OverTemp\nNoPower". With no set bit the result is an empty string.
        /// </summary>
        private static string GetErrorsFromErrorBits(string completeString)
        {
            string allErrors = "";
            string[] eachString = completeString.Split(new string[1] { _MAINAPPDATA_ERRORBITS_SEPERATOR }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in eachString)
            {
                if (str.Contains("=1"))
                {
                    string newStr = str.Remove(str.IndexOf("=1"), "=1".Length);
                    allErrors += newStr + "\n";
                }
            }
            return allErrors.TrimEnd(new char[] { '\n' });
        }

        /// <summary>
        /// Collects entries containing "DI_" and expects each to end in "=" plus one character. The
        /// part before those two characters goes into the first string, joined by "/", and the last
        /// character goes into the second, joined by spaces. Example: "DI_0=1 | DI_1=0 | Ready=1"
        /// gives {"DI_0/DI_1", "1 0"}. The final Remove calls trim the trailing separator and throw
        /// ArgumentOutOfRangeException when no entry matched, because the strings are then empty.
        /// </summary>
        private static string[] GetInfoBitNameAndValues(string completeString)
        {
            string allNames = "";
            string allValues = "";
            string[] eachString = completeString.Split(new string[1] { _MAINAPPDATA_ERRORBITS_SEPERATOR }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string str in eachString)
            {
                if (str.Contains("DI_"))
                {
                    allNames += str.Substring(0, str.Length - 2) + "/";
                    allValues += str.Substring(str.Length - 1) + " ";
                }
            }
            return new string[]{ allNames.Remove(allNames.Length - 1), allValues.Remove(allValues.Length - 1) };
        }

        #endregion

        #endregion


        #region Public Methods

        #region Handling of connections

        /// <summary>
        /// Closes and deletes all pending connections.
        /// </summary>
        public static void Dispose()
        {
            //Don't delete! Prevents threading problem (System.InvalidOperationException) when driver will be disposed, but is still in use
            lock (_SerialDrivesDictionary)
            {
                ClearConnections();
            }
        }

        /// <summary>
        /// Starts a search for connected Zalretec devices on all COM-ports and closes and deletes all pending connections from before.
        /// </summary>
        public static void SearchDevices()
        {
            // Both dictionaries are locked, serial first, so no lookup can run against
            // half-cleared or half-filled state. Any other code that needs both locks must take
            // them in this same order to avoid a deadlock with this method.
            lock (_SerialDrivesDictionary)
            lock (_ConverterDictionary)
            {
                ClearConnections();
                // Fresh lists are passed by ref, so the search can fill them or replace them
                // outright.
                List<SerialDrive> serialDrives = new List<SerialDrive>();
                List<Converter> converters = new List<Converter>();
                try
                {
                    // On any failure below, a message is shown and execution continues. Whatever
                    // the search had put into the lists before failing, possibly nothing, is still
                    // converted and registered.
                    BALManager.SearchDrives(ref serialDrives, ref converters);
                }
                catch (FileNotFoundException ex)
                {
                    Logger.Error("File not found in CommunicationManager.SearchDevices().", ex);
                    MessageBox.Show("Can't load needed file. Connecting devices not possible.", "File not found", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                catch (XmlException ex)
                {
                    Logger.Error("Error in CommunicationManager.SearchDevices(): Not able to connect motor. One or multiple driver communication XMLs may be invalid.", ex);
                    MessageBox.Show("Not able to connect motor.\nOne or multiple driver communication XMLs may be invalid.", "Driver Communication XML Invalid", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                catch (Exception ex)
                {
                    Logger.Error("Unknown error during device search in CommunicationManager.SearchDevices().", ex);
                    MessageBox.Show("Unknown error during device search.", "Unknown error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                // Serial drives are registered before converters. Once both calls return,
                // SerialSystemsList and ConvertersList reflect this search.
                ConvertSerialDrives(serialDrives);
                ConvertConverters(converters);
            }
        }

        /// <summary>
        /// Searches for connections to one device and returns the result.
        /// </summary>
        /// <param name="system">The selected system.</param>
        /// <returns>True if connection is available, false if device is not found on combined connection.</returns>
        public static bool PingDevice(KMSystem system)
        {
            // Serial drives are checked first, and the converter dictionary only when no serial
            // entry has this serial number. Any exception during the identify refresh, including a
            // NullReferenceException from a missing identify table, counts as unreachable. A
            // device found in neither dictionary returns false.
            lock (_SerialDrivesDictionary)
            {
                SerialDrive serialDrive = GetSerialDrive(system);
                if (serialDrive != null)
                {
                    try
                    {
                        // Equality, not StartsWith, is used here, so only a table whose command is
                        // exactly ID#0D qualifies.
                        serialDrive.TrackingList.Find(data => data.Command == _IDENTIFY_COMMAND).Update();
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                    return true;
                }
            }

            lock (_ConverterDictionary)
            {
                Converter converter = GetConverter(system);
                if (converter != null)
                {
                    try
                    {
                        converter.TrackingList.Find(data => data.Command == _IDENTIFY_COMMAND).Update();
                    }
                    catch (Exception ex)
                    {
                        return false;
                    }
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region General motor/converter control

        /// <summary>
        /// Updates the firmware of the selected device.
        /// </summary>
        /// <param name="system">The <see cref="SerialSystem"/> to be updated.</param>
        /// <param name="kfwPath">The path to the ".kfw" firmware file to be used.</param>
        public static void UpdateDeviceFirmware(SerialSystem system, string kfwPath)
        {
            //Transform activeSystem to the right reference
            system = _SerialDrivesDictionary.Keys.First(key => key.SerialNumber == system.SerialNumber);

            // The bootloader name and COM port come from the registered key fetched above, not
            // from the caller's instance. That lookup throws InvalidOperationException when no
            // registered system has this serial number, before any state changes.
            string bootloader = system.Driver.Firmware.Bootloader;
            string conPort = system.ComPort;
            Logger.Info($"Update device! SerNum: {system.SerialNumber} / ArtNum: {system.ArticleNumber} with {kfwPath}.");

            // get Driver access
            SerialDrive serialDrive = _SerialDrivesDictionary[system];

            // The flag is raised before the connection is disposed, so GetDeviceLiveData, which
            // checks it first, stops polling. The port is then handed to the bootloader process,
            // and Reconnect reopens it on both the error path and the normal path.
            IsProgrammingSequenceOrUpdatingFW = true;
            serialDrive.Dispose();

            // The bootloader executable is looked up by the name stored in the firmware info,
            // inside a fixed subfolder of the per-user local application data folder.
            string bootloaderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Zalretec\\KannMOTION\\" + bootloader;
            Process process;
            try
            {
                // Arguments are the port, the quoted firmware path, and --hide. Example: port COM3
                // and a.kfw give COM3 "a.kfw" --hide. WaitForExit blocks the calling thread until
                // the bootloader ends.
                process = Process.Start(bootloaderPath, conPort + " \"" + kfwPath + "\" --hide");
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                // Process.Start throws when the executable is missing or cannot start. This path
                // reconnects and clears the flag before returning, so the device stays usable
                // after the failure.
                Logger.Error($"Error in UpdateDeviceFirmware() from MotorControl", ex);
                MessageBox.Show("No bootloader available for this driver.", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                serialDrive.Reconnect(conPort);
                IsProgrammingSequenceOrUpdatingFW = false;
                return;
            }
            // Exit code 0 means success; any other code is translated through
            // GetBootloaderErrorMessage for the user. The connection is restored either way.
            if (process != null && process.ExitCode != 0)
            {
                Logger.Warn("Programming failed! Bootloader returned error code " + process.ExitCode + ".");
                MessageBox.Show("Programming failed! Bootloader returned error code [" + process.ExitCode + "]: \"" + GetBootloaderErrorMessage(system, process.ExitCode) + "\".", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
            serialDrive.Reconnect(conPort);
            IsProgrammingSequenceOrUpdatingFW = false;
        }

        /// <summary>
        /// Updates the firmware of the selected device.
        /// </summary>
        /// <param name="system">The <see cref="ConverterSystem"/> to be updated.</param>
        /// <param name="kfwPath">The path to the ".kfw" firmware file to be used.</param>
        public static void UpdateDeviceFirmware(ConverterSystem system, string kfwPath)
        {
            //Transform activeSystem to the right reference
            system = _ConverterDictionary.Keys.First(key => key.SerialNumber == system.SerialNumber);

            // Same dispose, run and reconnect sequence as the serial overload, applied to a
            // converter's own firmware. While the converter is disposed, the CANopen drives behind
            // it cannot be reached either.
            string bootloader = system.Driver.Firmware.Bootloader;
            string conPort = system.ComPort;
            Logger.Info($"Update device! SerNum: {system.SerialNumber} / ArtNum: {system.ArticleNumber} with {kfwPath}.");

            // get Driver access
            Converter converter = _ConverterDictionary[system];

            IsProgrammingSequenceOrUpdatingFW = true;
            converter.Dispose();

            string bootloaderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Zalretec\\KannMOTION\\" + bootloader;
            Process process;
            try
            {
                process = Process.Start(bootloaderPath, conPort + " \"" + kfwPath + "\" --hide");
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in UpdateDeviceFirmware() from MotorControl", ex);
                MessageBox.Show("No bootloader available for this driver.", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                converter.Reconnect(conPort);
                IsProgrammingSequenceOrUpdatingFW = false;
                return;
            }
            if (process != null && process.ExitCode != 0)
            {
                Logger.Warn("Programming failed! Bootloader returned error code " + process.ExitCode + ".");
                MessageBox.Show("Programming failed! Bootloader returned error code [" + process.ExitCode + "]: \"" + GetBootloaderErrorMessage(system, process.ExitCode) + "\".", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
            converter.Reconnect(conPort);
            IsProgrammingSequenceOrUpdatingFW = false;
        }

        /// <summary>
        /// Updates the firmware of the selected device.
        /// </summary>
        /// <param name="system">The <see cref="CANOpenSystem"/> to be updated.</param>
        /// <param name="kfwPath">The path to the ".kfw" firmware file to be used.</param>
        public static void UpdateDeviceFirmware(CANOpenSystem system, string kfwPath)
        {
            // Programs a CANopen drive through its parent converter. The bootloader name comes
            // from the drive's firmware info, but the port and the connection belong to the
            // converter, so the converter is what gets disposed and reconnected.
            string bootloader = String.Empty;
            string conPort = String.Empty;
            String arguments = String.Empty;
            string argumentSalt = String.Empty;

            //Transform activeSystem to the right reference
            ConverterSystem convSystem = _ConverterDictionary.Keys.First(key => key.SerialNumber == system.Converter.SerialNumber);
            Converter converter = _ConverterDictionary[convSystem];
            bootloader = system.Driver.Firmware.Bootloader;
            conPort = converter.PortName;
            // The bit rate comes from the first data point whose name contains "bitrate" in the
            // converter's RA#0D tracking table, using its last read value without a refresh. If
            // the table or the point is missing, First throws and the suffix stays empty, so the
            // bootloader is called without a bit-rate switch.
            try
            {
                // get bitrate
                argumentSalt = string.Format("-CAN{0}", 
                    converter.TrackingList.First(data => data.Command == "RA#0D")
                    .First(dp => dp.Name.ToLower().Contains("bitrate")).Value);
            }
            catch
            {
                argumentSalt = "";  // for backwards compatibility of bootloader
            }
            // Example: node 5 with a bit-rate value of 500 gives -Node=5-igVfy-CAN500; without a
            // bit rate it gives -Node=5-igVfy.
            arguments = string.Format("-Node={0}-igVfy{1}", system.Node, argumentSalt);
            Logger.Info($"Update device! SerNum: {system.SerialNumber} / ArtNum: {system.SerialNumber} with {kfwPath}.");

            // get Driver access
            IsProgrammingSequenceOrUpdatingFW = true;
            // From here until Reconnect no converter traffic is possible, which also cuts off the
            // other CANopen drives on the same converter.
            converter.Dispose();

            string bootloaderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Zalretec\\KannMOTION\\" + bootloader;
            Process process;
            try
            {
                // Unlike the serial and converter overloads, no --hide switch is passed. The
                // argument line is the port, the quoted file path, then the node switches.
                process = Process.Start(bootloaderPath, conPort + " \"" + kfwPath + "\" " + arguments);
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                Logger.Error($"Error in UpdateDeviceFirmware() from MotorControl", ex);
                MessageBox.Show("No bootloader available for this driver.", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                converter.Reconnect(conPort);
                IsProgrammingSequenceOrUpdatingFW = false;
                return;
            }
            if (process != null && process.ExitCode != 0)
            {
                Logger.Warn("Programming failed! Bootloader returned error code " + process.ExitCode + ".");
                MessageBox.Show("Programming failed! Bootloader returned error code [" + process.ExitCode + "]: \"" + GetBootloaderErrorMessage(system, process.ExitCode) + "\".", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }
            converter.Reconnect(conPort);
            // After reconnecting, the converter gets 100 ms before the CR#0DCR#0D command from its
            // command table is sent, then another second before the flag drops and polling
            // resumes. SendCommand throws InvalidOperationException if the converter's table lacks
            // that command.
            Task.Delay(100).Wait();
            SendCommand(convSystem, "CR#0DCR#0D");
            Task.Delay(1000).Wait();
            IsProgrammingSequenceOrUpdatingFW = false;
        }

        /// <summary>
        /// Updates the user sequence of the selected device.
        /// </summary>
        /// <param name="system">The <see cref="CANOpenSystem"/> to be updated.</param>
        /// <param name="hexFilePath">The path to the ".hex" user sequence file to be used.</param>
        /// <param name="doProgram">True to program the user sequence, false to erase it.</param>
        public static void ProgramOrDeleteUserSeq(CANOpenSystem system, string hexFilePath, bool doProgram)
        {
            // Drives the same external bootloader as the CAN firmware update, either writing a
            // user-sequence hex file or erasing the sequence area. It uses the same dispose, run
            // and reconnect pattern, with the bit-rate suffix resolved the same way.
            string bootloader = String.Empty;
            string conPort = String.Empty;
            String arguments = String.Empty;
            string argumentSalt = String.Empty;

            //Transform activeSystem to the right reference
            ConverterSystem convSystem = _ConverterDictionary.Keys.First(key => key.SerialNumber == system.Converter.SerialNumber);
            Converter converter = _ConverterDictionary[convSystem];

            bootloader = system.Driver.Firmware.Bootloader;
            conPort = converter.PortName;
            try
            {
                // get bitrate
                argumentSalt = string.Format("-CAN{0}",
                    converter.TrackingList.First(data => data.Command == "RA#0D")
                    .First(dp => dp.Name.ToLower().Contains("bitrate")).Value);
            }
            catch
            {
                argumentSalt = "";  // for backwards compatibility of bootloader
            }
            // Program mode passes the -igUSequ switch together with the file path. Erase mode
            // passes no file; instead it appends a size switch taken from the UserSize value's
            // enum description.
            if (doProgram)  // Program
            {
                arguments = string.Format("-Node={0}-igUSequ{1}", system.Node, argumentSalt);
                Logger.Info($"Program user sequence to device! SerNum: {system.SerialNumber} / ArtNum: {system.SerialNumber} with {hexFilePath}.");
            }
            else    // Erase
            {
                UserSize userSize = UserSize.StandardIO;
                if (new Version(FileVersionInfo.GetVersionInfo(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Zalretec\\KannMOTION\\BootloaderCAN_190109.exe").FileVersion) < new Version(1, 3, 0, 0))
                    userSize = UserSize.LegacyFW;
                else
                    userSize = system.Driver.UserSize;
                // The description text is appended directly after the node number and before the
                // bit-rate suffix, giving the form -Node=3<description>-CAN250 for node 3 and bit
                // rate 250.
                arguments = string.Format("-Node={0}{1}{2}", system.Node, userSize.GetEnumDescription(), argumentSalt);
                Logger.Info($"Delete user sequence on device! SerNum: {system.SerialNumber} / ArtNum: {system.SerialNumber}.");
            }

            // get Driver access
            IsProgrammingSequenceOrUpdatingFW = true;
            converter.Dispose();

            string bootloaderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Zalretec\\KannMOTION\\" + bootloader;
            // The lock is taken on this converter instance, not on _ConverterDictionary, so it
            // only holds off code that locks the same converter object. SendCommand below briefly
            // takes the dictionary lock as well.
            lock (converter)    //  while reconnect to driver, no action
            {
                Process process;
                try
                {
                    // Erase runs pass no file argument: the port is followed directly by the
                    // switches.
                    if (doProgram)
                        process = Process.Start(bootloaderPath, conPort + " \"" + hexFilePath + "\" " + arguments);
                    else
                        process = Process.Start(bootloaderPath, conPort + " " + arguments);
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    Logger.Error($"Error in ProgramOrDeleteUserSeq() from MotorControl", ex);
                    MessageBox.Show("No bootloader available for this driver.", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    converter.Reconnect(conPort);
                    IsProgrammingSequenceOrUpdatingFW = false;
                    return;
                }
                if (process != null && process.ExitCode != 0)
                {
                    Logger.Warn("Programming failed! Bootloader returned error code " + process.ExitCode + ".");
                    MessageBox.Show("Programming failed! Bootloader returned error code [" + process.ExitCode + "]: \"" + GetBootloaderErrorMessage(system, process.ExitCode) + "\".", "Programming failed", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                // Shorter settle time than the firmware update: 100 ms before the CR#0DCR#0D
                // command and 200 ms after it.
                converter.Reconnect(conPort);
                Task.Delay(100).Wait();
                SendCommand(convSystem, "CR#0DCR#0D");
                Task.Delay(200).Wait();
            }
            IsProgrammingSequenceOrUpdatingFW = false;
        }

        /// <summary>
        /// Restarts the selected device.
        /// </summary>
        /// <param name="system">The selected <see cref="SerialSystem"/>.</param>
        public static void RestartDevice(KMSystem system)
        {
            // Looks for a command beginning with CR#0DCR#0D and sends it without parameters. When
            // the drive has no such command, nothing is sent and no error is raised. An unknown
            // serial number makes GetSerialDrive return null, and the member access then throws
            // NullReferenceException.
            lock (_SerialDrivesDictionary)
            {
                CommandTable restartCommand = GetSerialDrive(system).CommandsList.Find(cmd => cmd.Command.StartsWith("CR#0DCR#0D"));
                restartCommand?.Send();
            }
        }

        /// <summary>
        /// Sends a command without parameters to the selected device.
        /// </summary>
        /// <param name="system">The selected <see cref="SerialSystem"/>.</param>
        /// <param name="command">The command that is to be sent.</param>
        public static void SendCommand(SerialSystem system, string command)
        {
            // Requires an exact match on the command text. First throws InvalidOperationException
            // when the drive lacks the command, and the result of Send is discarded.
            lock (_SerialDrivesDictionary)
            {
                GetSerialDrive(system).CommandsList.First(cmd => cmd.Command == command).Send();
            }
        }

        /// <summary>
        /// Sends a raw command without parameters from the command table to the selected device.
        /// </summary>
        /// <param name="system">The selected <see cref="SerialSystem"/>.</param>
        /// <param name="command">The command that is to be send in raw format. Need to be in the form of ASCII characters.</param>
        /// <param name="responseLength">The exact length of the response that is expected from the device.</param>
        /// <returns>The raw response from the device.</returns>
        public static List<byte> SendRawCommand(SerialSystem system, string command, int responseLength)
        {
            // Bypasses the command tables: the drive sends the string as given and returns the
            // reply bytes unparsed.
            List<byte> answer = new List<byte>();
            lock (_SerialDrivesDictionary)
            {
                answer = GetSerialDrive(system).Send(command, responseLength);
            }
            return answer;
        }

        /// <summary>
        /// Sends a command without parameters to the selected device.
        /// </summary>
        /// <param name="system">The selected <see cref="ConverterSystem"/>.</param>
        /// <param name="command">The command that is to be sent.</param>
        public static void SendCommand(ConverterSystem system, string command)
        {
            // Converter counterpart of the serial overload, with the same exact-match rule and the
            // same exception when the command is missing.
            lock (_ConverterDictionary)
            {
                GetConverter(system).CommandsList.First(cmd => cmd.Command == command).Send();
            }
        }

        /// <summary>
        /// Sends a predefined command to a connected CAN device with an unknown identifier.
        /// </summary>
        /// <param name="system">The selected <see cref="ConverterSystem"/>.</param>
        /// <param name="command">The command that is to be sent.</param>
        public static void SendCommand(ConverterSystem system, Int32 identifier, string command)
        {
            // The identifier becomes the command's only parameter, sent as decimal text;
            // identifier 12 results in Send("12").
            lock (_ConverterDictionary)
            {
                GetConverter(system).CommandsList.First(cmd => cmd.Command == command).Send(identifier.ToString());
            }
        }

        /// <summary>
        /// Sends a command without parameters to the selected device.
        /// </summary>
        /// <param name="system">The selected <see cref="SerialSystem"/>.</param>
        /// <param name="command">The command that is to be sent.</param>
        /// <param name="parameters">The parameters with which they should be sent. The order of values in the array has to match the commands table's placeholder order.</param>
        public static void SendCommand(SerialSystem system, string command, params string[] parameters)
        {
            // Parameters must follow the table's placeholder order. A call with no parameters
            // resolves to SendCommand(SerialSystem, string) instead, because C# prefers a method
            // that applies without expanding params.
            lock (_SerialDrivesDictionary)
            {
                GetSerialDrive(system).CommandsList.FirstOrDefault(cmd => cmd.Command == command).Send(parameters);
            }
        }

        /// <summary>
        /// Sends a command without parameters to the selected device.
        /// </summary>
        /// <param name="system">The selected <see cref="ConverterSystem"/>.</param>
        /// <param name="command">The command that is to be sent.</param>
        /// <param name="parameters">The parameters with which they should be sent. The order of values in the array has to match the commands table's placeholder order.</param>
        public static void SendCommand(ConverterSystem system, Int32 identifier, string command, params string[] parameters)
        {
            // The identifier is prepended to the caller's parameters, so the table's first
            // placeholder must take the device identifier. Example: identifier 4 with {"100", "2"}
            // sends {"4", "100", "2"}.
            lock (_ConverterDictionary)
            {
                GetConverter(system).CommandsList.FirstOrDefault(cmd => cmd.Command == command).Send((new List<string>() { identifier.ToString() }.Concat(parameters.ToList())).ToArray());
            }
        }

        #endregion

        #region Write/Read Commands

        /// <summary>
        /// Reads desired parameter from the device.
        /// </summary>
        /// <param name="system">The selected <see cref="SerialSystem"/>.</param>
        /// <param name="paramID">The ID of the parameter that should be read as a byte.</param>
        /// <returns>Returns value of the desired parameter as uint, null if an error occurs.</returns>
        public static uint? ReadConfigurationParameter(SerialSystem system, byte paramID)
        {
            // Prefers a table command starting with "DC#0D#XL1[$" that has exactly one
            // placeholder; after sending it, the value is read from data point 2. Drives without
            // such a command get a hand-built frame instead. That frame is sent with the reply
            // length of the first DC#0D command, and the value is assembled from reply bytes 2 to
            // 5, least significant first.
            SerialDrive drive = GetSerialDrive(system);

            CommandTable readConfigParameterCommand = drive.CommandsList.Where(cmd => cmd.Command.StartsWith("DC#0D#XL1[$") && cmd.Placeholders.Length == 1).FirstOrDefault();
            if (readConfigParameterCommand == null)
            {
                readConfigParameterCommand = drive.CommandsList.FirstOrDefault(cmd => cmd.Command.StartsWith("DC#0D"));
                List<byte> answer = drive.Send(string.Format("DC#0D#XL1[{0}]#CK", paramID), readConfigParameterCommand.ByteSize);
                // Example: reply bytes 2 to 5 of 0x10, 0x27, 0x00, 0x00 give 0x00002710 = 10000. A
                // reply shorter than 6 bytes makes the indexer throw ArgumentOutOfRangeException.
                return (uint)((answer[5] << 24) + (answer[4] << 16) + (answer[3] << 8) + answer[2]);
            }
            bool success = readConfigParameterCommand.Send(paramID.ToString());
            if (success)
            {
                // Data point 2 holds the parameter value after a successful send. The cast
                // unboxes, so Value must hold a boxed uint.
                return (uint)readConfigParameterCommand[2].Value;
            }
            return null;
        }

        /// <summary>
        /// Writes a value to the desired parameter of the device.
        /// </summary>
        /// <param name="system">The selected motor <see cref="SerialSystem"/>.</param>
        /// <param name="paramID">The ID of the parameter that should be read as a byte.</param>
        /// <param name="value">The value of the parameter as uint to be written.</param>
        /// <returns>Returns success or failure as a bool.</returns>
        public static bool WriteConfigurationParameter(SerialSystem system, byte paramID, uint value)
        {
            // Mirrors ReadConfigurationParameter, using the lowercase "Dc#0D" write command with
            // two placeholders: parameter ID, then value, both sent as decimal text. The fallback
            // branch returns true without inspecting the reply.
            SerialDrive drive = GetSerialDrive(system);

            CommandTable writeConfigParameterCommand = drive.CommandsList.Where(cmd => cmd.Command.StartsWith("Dc#0D#XL1[$") && cmd.Placeholders.Length == 2).FirstOrDefault();
            if (writeConfigParameterCommand == null)
            {
                writeConfigParameterCommand = drive.CommandsList.FirstOrDefault(cmd => cmd.Command.StartsWith("Dc#0D"));
                // The hand-built frame embeds ID and value in decimal; ID 7 and value 1000 give
                // Dc#0D#XL1[7]#XL4[1000]#CK.
                drive.Send(string.Format("Dc#0D#XL1[{0}]#XL4[{1}]#CK", paramID, value), writeConfigParameterCommand.ByteSize);
                return true;    //return TRUE because it's in the FIS so it's supposed to work after reset
            }
            return writeConfigParameterCommand.Send(paramID.ToString(), value.ToString());
        }

        /// <summary>
        /// Writes a user sequence to the flash memory of the device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="address"> The start address of the memory where the sequence should be written.</param>
        /// <param name="sequence">Byte array containing the sequence.</param>
        /// <returns>Returns success or failure as a bool.</returns>
        public static bool WriteSequence(KMSystem system, ushort address, byte[] sequence)
        {
            // Parameters are the start address followed by one text entry per sequence byte, in
            // order, so the table's placeholders must cover the address plus the full byte count.
            // Any exception, including a missing "Ds#0D" command or an unknown device, is reported
            // as false.
            lock (_SerialDrivesDictionary)
            {
                try
                {
                    CommandTable writeSequenceCommand = GetSerialDrive(system).CommandsList.Find(cmd => cmd.Command.StartsWith("Ds#0D"));
                    List<string> parameters = new List<string>();
                    parameters.Add(address.ToString());
                    foreach (byte b in sequence)
                    {
                        parameters.Add(b.ToString(""));
                    }
                    return writeSequenceCommand.Send(parameters.ToArray());
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Starts the process of erasing the whole user sequence.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>Returns success or failure as a bool.</returns>
        public static bool StartSequenceEraseOrFinishProgramming(KMSystem system, bool doStartErase)
        {
            // Sends one of two fixed frames to address 0xFFFF that differ only in the first data
            // byte: the erase variant when doStartErase is true, the finish variant otherwise.
            // Each expects a 2-byte reply. The reply content is not inspected, so true only means
            // no exception occurred.
            lock (_SerialDrivesDictionary)
            {
                try
                {
                    if (doStartErase)
                        GetSerialDrive(system).Send("Ds#0D#XL2[0xFFFF]#XL1[0xA0]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#CK", 2);
                    else  //FINISH
                        GetSerialDrive(system).Send("Ds#0D#XL2[0xFFFF]#XL1[0x11]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#XL1[0x00]#CK", 2);
                    return true;
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads a 16 byte sequence from the flash memory of the device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="address">The start address of the memory from where the sequence should be read.</param>
        /// <returns>Returns the read byte array.</returns>
        public static byte[] ReadSequence(KMSystem system, ushort address)
        {
            // Reads 16 bytes through the "DS#0D#XL2[$Address]#CK" table command. Data points 1 to
            // 4 each supply four raw bytes in order, so point 1 fills bytes 0 to 3 and point 4
            // fills bytes 12 to 15. A missing command or a failed send throws a plain Exception
            // instead of returning partial data.
            byte[] data = new byte[16];
            lock (_SerialDrivesDictionary)
            {
                CommandTable readSequenceCommand = GetSerialDrive(system).CommandsList.Find(cmd => cmd.Command.StartsWith("DS#0D#XL2[$Address]#CK"));
                if (readSequenceCommand != null && readSequenceCommand.Send(address.ToString()))
                {
                    for (int i = 0; i < data.Length / 4; i++)
                    {
                        data[i * 4] = readSequenceCommand[i + 1].RawValue[0];
                        data[i * 4 + 1] = readSequenceCommand[i + 1].RawValue[1];
                        data[i * 4 + 2] = readSequenceCommand[i + 1].RawValue[2];
                        data[i * 4 + 3] = readSequenceCommand[i + 1].RawValue[3];
                    }
                }
                else
                {
                    throw new Exception();
                }
            }
            return data;
        }

        #endregion

        #region Standard Driver Commands

        /// <summary>
        /// Stores the current configuration of the motor in the flash memory. If necessary it restarts the device, so the new configuration is used for the motor.
        /// </summary>
        /// <param name="system">The selected motor <see cref="SerialSystem"/>.</param>
        public static bool StoreDriveParameters(SerialSystem system)
        {
            // Saving and the restart check have separate error handling; a failure while saving
            // returns false before the check runs. After a 100 ms pause, the R3#0D online table is
            // read, and bit 0x20 of the first raw byte of data point 3 decides whether the device
            // is restarted. Example: raw byte 0x24 has that bit set, 0x04 does not.
            lock (_SerialDrivesDictionary)
            {
                SerialDrive serialDrive = GetSerialDrive(system);
                try
                {
                    CommandTable command = serialDrive.CommandsList.Where(cmd => cmd.Command.StartsWith("CS#0DCS#0D")).First();
                    // SendCommand and RestartDevice take _SerialDrivesDictionary's lock again.
                    // Monitor locks are re-entrant for the owning thread, so these nested calls do
                    // not block.
                    SendCommand(system, command.Command);
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in MotorControl.StoreDriveParameters(): SAVE", ex);
                    return false;
                }
                try
                {
                    Task.Delay(100).Wait();
                    OnlineTable readStateTable = serialDrive.OnlineList.Where(cmd => cmd.Command.StartsWith("R3#0D")).First();
                    readStateTable.Update();
                    if ((Convert.ToByte(readStateTable[3].RawValue[0]) & 0x20) == 0x20)    //CONFIG RESTART BIT IS SET
                    {
                        RestartDevice(system);
                        Console.WriteLine("Restart device");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in MotorControl.StoreDriveParameters(): RESET", ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Stores the current configuration of the motor in the flash memory. If necessary it restarts the device, so the new configuration is used for the motor.
        /// </summary>
        /// <param name="system">The selected motor <see cref="CANOpenSystem"/>.</param>
        public static bool StoreDriveParameters(CANOpenSystem system)
        {
            // Writes the STORE_NV command code as the value of subindex 0x00 of the
            // command-and-setting object. Unlike the serial overload, no restart check follows.
            // The drive object is the lock, so concurrent CANopen calls that lock the same drive
            // wait for this write.
            CANOpenDrive canDrive = GetCanOpenDrive(system);
            lock (canDrive)
            {
                try
                {
                    canDrive.SDOList[_CANOPEN_SDO_INDEX_COMMAND_AND_SETTING].Write(0x00, _CANOPEN_COMMAND_AND_SETTING_CMD_STORE_NV);
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in CANopen MotorControl.StoreDriveParameters(): SAVE", ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Writes given configuration parameters to motor.
        /// </summary>
        /// <param name="system">The selected <see cref="SerialSystem"/> with valid driver data.</param>
        /// <param name="userConfig"> User configuration data which should be written to motor.</param>
        public static void WriteStandardConfigurationParameters(SerialSystem system, ConfigParameters userConfig)
        {
            // Reads the current device values first, then writes only parameters whose encoded
            // form differs, so unchanged fields cause no traffic. Each user value is encoded the
            // inverse way ReadStandardConfigurationParameters decodes it: speeds ×10, torques and
            // ramps ×2, microsteps as a base-2 exponent, bit groups packed into bytes.
            ConfigParameters elderConfig = ReadStandardConfigurationParameters(system);
            bool madeFISChange = false;
            // tmpB is reused for each bit group, and because it has 8 elements
            // ConvertBoolArrayToByte maps element i to bit i. Elements a later group does not
            // assign keep their earlier values. Index 5 is never assigned, so bit 5 of each packed
            // byte is 0, and bits 4 to 6 of back1F stay 0 as well.
            bool[] tmpB = new bool[] {
                userConfig.Factory_Driver_Setting.Value.B0_MotDirInv,
                userConfig.Factory_Driver_Setting.Value.B1_EncoderonGearAxis,
                userConfig.Factory_Driver_Setting.Value.B2_TakeStorPosifRotNotOk,
                false, false, false, false, false};
            // Example: with only the motor direction inverted, the array is {true, false, false,
            // ...} and back08 = 0x01.
            byte back08 = ConvertBoolArrayToByte(tmpB);
            tmpB[0] = userConfig.Driver_Output_Config.Value.B0_out1_npn_active;
            tmpB[1] = userConfig.Driver_Output_Config.Value.B1_out1_pnp_active;
            tmpB[2] = userConfig.Driver_Output_Config.Value.B2_out2_npn_active;
            tmpB[3] = userConfig.Driver_Output_Config.Value.B3_out2_pnp_active;
            byte back0C = ConvertBoolArrayToByte(tmpB);
            ushort back0D = Convert.ToUInt16(userConfig.Driver_Input_LoTHR.Value);
            ushort back0E = Convert.ToUInt16(userConfig.Driver_Input_HiTHR.Value);
            short back11 = Convert.ToInt16(userConfig.Gear_Backlash.Value);
            // Microsteps are stored as the base-2 exponent: 16 gives log(16)/log(2) = 4.
            // Convert.ToByte rounds to the nearest integer, so a non-power such as 24 (about
            // 4.585) becomes 5, which the device reads back as 32 microsteps.
            byte back13 = Convert.ToByte(Math.Log(userConfig.Microsteps.Value) / Math.Log(2));
            // Speeds are stored in 0.1 rpm; 12.5 rpm gives 125. Convert.ToUInt16 throws
            // OverflowException for values that round outside 0 to 65535.
            ushort back14 = Convert.ToUInt16(userConfig.Speed_Min.Value * 10);
            ushort back15 = Convert.ToUInt16(userConfig.Speed_Max.Value * 10);
            // Torques and ramps are stored in half-percent steps; 37.5 % gives 75, and the byte
            // range caps them at 127.5 %.
            byte back16 = Convert.ToByte(userConfig.Torque_Hold.Value * 2);
            byte back17 = Convert.ToByte(userConfig.Torque_ACC.Value * 2);
            byte back18 = Convert.ToByte(userConfig.Torque_Run.Value * 2);
            byte back19 = Convert.ToByte(userConfig.Torque_DEC.Value * 2);
            byte back1A = Convert.ToByte(userConfig.Acceleration.Value * 2);
            byte back1B = Convert.ToByte(userConfig.Deceleration.Value * 2);
            tmpB[0] = userConfig.Position_Regulator_Control.Value.B0_Tol;
            tmpB[1] = userConfig.Position_Regulator_Control.Value.B1_Tol;
            tmpB[2] = userConfig.Position_Regulator_Control.Value.B2_Tol;
            tmpB[3] = userConfig.Position_Regulator_Control.Value.B3_Tol;
            tmpB[7] = userConfig.Position_Regulator_Control.Value.B7_Enable;
            byte back1F = ConvertBoolArrayToByte(tmpB);
            tmpB[0] = userConfig.Driver_Input_Filter_Control.Value.B0_DI0_Debounce;
            tmpB[1] = userConfig.Driver_Input_Filter_Control.Value.B1_DI1_Debounce;
            tmpB[2] = userConfig.Driver_Input_Filter_Control.Value.B2_DI2_Debounce;
            tmpB[3] = userConfig.Driver_Input_Filter_Control.Value.B3_DI3_Debounce;
            tmpB[4] = userConfig.Driver_Input_Filter_Control.Value.B4_DI4_Debounce;
            tmpB[6] = userConfig.Driver_Input_Filter_Control.Value.B6_AFil0;
            tmpB[7] = userConfig.Driver_Input_Filter_Control.Value.B7_AFil1;
            byte back21 = ConvertBoolArrayToByte(tmpB);
            lock (_SerialDrivesDictionary)
            {
                SerialDrive serialDrive = GetSerialDrive(system);
                CommandTable command = serialDrive.CommandsList.Where(cmd => cmd.Command.StartsWith("Dc#0D#XL1") && cmd.Placeholders.Length == 2).First();

                // A change of the B2 factory bit is the only case that asks for confirmation.
                // Cancelling returns before any parameter is written, including the other changed
                // fields.
                if (elderConfig.Factory_Driver_Setting.Value.B2_TakeStorPosifRotNotOk != userConfig.Factory_Driver_Setting.Value.B2_TakeStorPosifRotNotOk)
                {
                    if (MessageBox.Show("You're about to change the ConfigBits of the Factory Driver Settings. For more informations, please check the help.\n\n Are you sure you want to continue?", "Changing of ConfigBits", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
                    {
                        try
                        {
                            // The factory sequence writes parameter 0x00 with the drive's serial
                            // number, then parameter 0x01 with the packed factory byte, then sends
                            // the CS#0DCS#0D store command. Any failure here surfaces as a new
                            // generic Exception, and the original exception is not attached.
                            WriteConfigurationParameter(system, 0x00, system.SerialNumber);
                            WriteConfigurationParameter(system, 0x01, back08);
                            serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.StartsWith("CS#0DCS#0D")).Send();
                        }
                        catch
                        { throw new Exception("Couldn't change FactoryDrive_Settings"); }
                        // This flag forces the reset notice at the end even when the device's
                        // restart bit is clear.
                        madeFISChange = true;
                    }
                    else
                    {
                        Console.WriteLine("DON'T WRITE IT!");
                        return;
                    }
                }
                // From here on, each comparison re-encodes the old value the same way as the new
                // one. A difference below the encoding's resolution, such as 12.51 versus 12.5 rpm
                // (both 125), sends nothing.
                if (elderConfig.Driver_Output_Config.Value.B0_out1_npn_active != userConfig.Driver_Output_Config.Value.B0_out1_npn_active ||
                    elderConfig.Driver_Output_Config.Value.B1_out1_pnp_active != userConfig.Driver_Output_Config.Value.B1_out1_pnp_active ||
                    elderConfig.Driver_Output_Config.Value.B2_out2_npn_active != userConfig.Driver_Output_Config.Value.B2_out2_npn_active ||
                    elderConfig.Driver_Output_Config.Value.B3_out2_pnp_active != userConfig.Driver_Output_Config.Value.B3_out2_pnp_active)
                { SendCommand(system, command.Command, userConfig.Driver_Output_Config.PID.ToString(), back0C.ToString()); }
                // Thresholds are compared as whole millivolts after the UInt16 conversion, so
                // 1500.4 and 1500 count as equal.
                if (Convert.ToUInt16(elderConfig.Driver_Input_LoTHR.Value) != back0D)
                {
                    SendCommand(system, command.Command, userConfig.Driver_Input_LoTHR.PID.ToString(), back0D.ToString());
                }
                if (Convert.ToUInt16(elderConfig.Driver_Input_HiTHR.Value) != back0E)
                {
                    SendCommand(system, command.Command, userConfig.Driver_Input_HiTHR.PID.ToString(), back0E.ToString());
                }
                if (Convert.ToInt16(elderConfig.Gear_Backlash.Value) != back11)
                {
                    SendCommand(system, command.Command, userConfig.Gear_Backlash.PID.ToString(), back11.ToString());
                }
                if (Convert.ToByte(Math.Log(elderConfig.Microsteps.Value) / Math.Log(2)) != back13)
                {
                    SendCommand(system, command.Command, userConfig.Microsteps.PID.ToString(), back13.ToString());
                }
                if (Convert.ToUInt16(elderConfig.Speed_Min.Value * 10) != back14)
                {
                    SendCommand(system, command.Command, userConfig.Speed_Min.PID.ToString(), back14.ToString());
                }
                if (Convert.ToUInt16(elderConfig.Speed_Max.Value * 10) != back15)
                {
                    SendCommand(system, command.Command, userConfig.Speed_Max.PID.ToString(), back15.ToString());
                }
                if (Convert.ToByte(elderConfig.Torque_Hold.Value * 2) != back16)
                {
                    SendCommand(system, command.Command, userConfig.Torque_Hold.PID.ToString(), back16.ToString());
                }
                if (Convert.ToByte(elderConfig.Torque_ACC.Value * 2) != back17)
                {
                    SendCommand(system, command.Command, userConfig.Torque_ACC.PID.ToString(), back17.ToString());
                }
                if (Convert.ToByte(elderConfig.Torque_Run.Value * 2) != back18)
                {
                    SendCommand(system, command.Command, userConfig.Torque_Run.PID.ToString(), back18.ToString());
                }
                if (Convert.ToByte(elderConfig.Torque_DEC.Value * 2) != back19)
                {
                    SendCommand(system, command.Command, userConfig.Torque_DEC.PID.ToString(), back19.ToString());
                }
                if (Convert.ToByte(elderConfig.Acceleration.Value * 2) != back1A)
                {
                    SendCommand(system, command.Command, userConfig.Acceleration.PID.ToString(), back1A.ToString());
                }
                if (Convert.ToByte(elderConfig.Deceleration.Value * 2) != back1B)
                {
                    SendCommand(system, command.Command, userConfig.Deceleration.PID.ToString(), back1B.ToString());
                }
                if (elderConfig.Position_Regulator_Control.Value.B0_Tol != userConfig.Position_Regulator_Control.Value.B0_Tol ||
                    elderConfig.Position_Regulator_Control.Value.B1_Tol != userConfig.Position_Regulator_Control.Value.B1_Tol ||
                    elderConfig.Position_Regulator_Control.Value.B2_Tol != userConfig.Position_Regulator_Control.Value.B2_Tol ||
                    elderConfig.Position_Regulator_Control.Value.B3_Tol != userConfig.Position_Regulator_Control.Value.B3_Tol ||
                    elderConfig.Position_Regulator_Control.Value.B7_Enable != userConfig.Position_Regulator_Control.Value.B7_Enable)
                { SendCommand(system, command.Command, userConfig.Position_Regulator_Control.PID.ToString(), back1F.ToString()); }
                if (elderConfig.Driver_Input_Filter_Control.Value.B0_DI0_Debounce != userConfig.Driver_Input_Filter_Control.Value.B0_DI0_Debounce ||
                    elderConfig.Driver_Input_Filter_Control.Value.B1_DI1_Debounce != userConfig.Driver_Input_Filter_Control.Value.B1_DI1_Debounce ||
                    elderConfig.Driver_Input_Filter_Control.Value.B2_DI2_Debounce != userConfig.Driver_Input_Filter_Control.Value.B2_DI2_Debounce ||
                    elderConfig.Driver_Input_Filter_Control.Value.B3_DI3_Debounce != userConfig.Driver_Input_Filter_Control.Value.B3_DI3_Debounce ||
                    elderConfig.Driver_Input_Filter_Control.Value.B4_DI4_Debounce != userConfig.Driver_Input_Filter_Control.Value.B4_DI4_Debounce ||
                    elderConfig.Driver_Input_Filter_Control.Value.B6_AFil0 != userConfig.Driver_Input_Filter_Control.Value.B6_AFil0 ||
                    elderConfig.Driver_Input_Filter_Control.Value.B7_AFil1 != userConfig.Driver_Input_Filter_Control.Value.B7_AFil1)
                { SendCommand(system, command.Command, userConfig.Driver_Input_Filter_Control.PID.ToString(), back21.ToString()); }


                // A set 0x20 bit in the R3#0D state byte, or a factory change, jumps into the
                // catch block through a thrown exception. The catch therefore shows the reset
                // notice in those cases and on any read failure; only a clean read with the bit
                // clear shows the success box.
                try
                {
                    OnlineTable readStateTable = serialDrive.OnlineList.Where(cmd => cmd.Command.StartsWith("R3#0D")).First();
                    readStateTable.Update();
                    if ((Convert.ToByte(readStateTable[3].RawValue[0]) & 0x20) == 0x20 || madeFISChange)    //RESTART OR FIS Changed
                    {
                        throw new Exception();
                    }
                    MessageBox.Show("Motor configuration parameters successfully written to motor.", "Write Motor Config", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception)
                {
                    MessageBox.Show("Recently set motor configuration parameter(s) need a reset to get active.\n\nClick \"SAVE\" to store changes.", "Reset/Save necessary", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /// <summary>
        /// Reads motor configuration parameters of motor and returns configuration.
        /// </summary>
        /// <param name="system">The selected <see cref="SerialSystem"/> with valid driver data.</param>
        /// <returns>Motor configuration parameter data currently saved on the device.</returns>
        public static ConfigParameters ReadStandardConfigurationParameters(SerialSystem system)
        {
            // Each parameter is fetched by its own CreateDriverConfigParam call, which sends the
            // read command for that PID. The reply is read from data point 2 of the read command
            // table, captured once below as sharedDataPoint. Each decode must directly follow its
            // own CreateDriverConfigParam call; moving it after the next call would read the next
            // parameter's value.
            ConfigParameters configParameters = new ConfigParameters();
            SerialDrive serialDrive = GetSerialDrive(system);
            // The lock is on the drive object, not on _SerialDrivesDictionary, so it does not
            // exclude methods that take only the dictionary lock.
            lock (serialDrive)
            {
                CommandTable readConfigCommandTable = null;
                try
                {
                    // Firmware without a one-placeholder DC#0D#XL1 command makes First throw
                    // InvalidOperationException. The freshly constructed ConfigParameters is then
                    // stored on the driver and returned without any values read.
                    readConfigCommandTable = serialDrive.CommandsList.Where(cmd => cmd.Command.StartsWith("DC#0D#XL1") && cmd.Placeholders.Length == 1).First();
                }
                catch (InvalidOperationException)
                {
                    MessageBox.Show("The motor configuration parameters cannot be read with this firmware version.\nUpdate the firmware to see and edit the configuration.", "Motor Configuration Parameters", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    system.Driver.MotorConfigurationParameters = configParameters;
                    return configParameters;
                }
                Zalretec.KMAPI.HAL.Model.DataPoint sharedDataPoint = readConfigCommandTable[2];

                configParameters.Factory_Driver_Setting = CreateDriverConfigParam<FactoryDriverSetting>(MotorConfigParameterEnum.Factory_Driver_Setting, system);
                var tmp = ConvertByteToBoolArray(Convert.ToByte(sharedDataPoint.Value));
                configParameters.Factory_Driver_Setting.Value = new FactoryDriverSetting
                {
                    B0_MotDirInv = tmp[0],
                    B1_EncoderonGearAxis = tmp[1],
                    B2_TakeStorPosifRotNotOk = tmp[2],
                };
                configParameters.Factory_Driver_Setting.UnitDisplayed = "";

                configParameters.MotorStepType = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Motor_Step_Type, system);
                // The raw byte divides 180°: raw 100 gives 1.8°, raw 200 gives 0.9°. Raw 0 yields
                // positive infinity rather than an exception, because the division is done in
                // double.
                configParameters.MotorStepType.Value = 180.0 / Convert.ToByte(sharedDataPoint.Value);
                configParameters.MotorStepType.UnitDisplayed = "°";

                configParameters.Driver_Output_Config = CreateDriverConfigParam<DriverOutputConfig>(MotorConfigParameterEnum.Driver_Output_Config, system);
                tmp = ConvertByteToBoolArray(Convert.ToByte(sharedDataPoint.Value));
                configParameters.Driver_Output_Config.Value = new DriverOutputConfig
                {
                    B0_out1_npn_active = tmp[0],
                    B1_out1_pnp_active = tmp[1],
                    B2_out2_npn_active = tmp[2],
                    B3_out2_pnp_active = tmp[3],
                };
                configParameters.Driver_Output_Config.UnitDisplayed = "";

                configParameters.Motor_Current_Max = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Motor_Current_Max, system);
                configParameters.Motor_Current_Max.Value = Convert.ToUInt16(sharedDataPoint.Value);
                configParameters.Motor_Current_Max.UnitDisplayed = "mA";

                configParameters.Motor_Acceleration_Max = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Motor_Acceleration_Max, system);
                // The raw value is scaled by 1/255 and rounded to two decimals; raw 510 gives
                // 2.00, raw 100 gives 0.39.
                configParameters.Motor_Acceleration_Max.Value = Math.Round(Convert.ToUInt16(sharedDataPoint.Value) / 255.0, 2);
                configParameters.Motor_Acceleration_Max.UnitDisplayed = "r/s^2";

                configParameters.Driver_Input_LoTHR = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Driver_Input_LoTHR, system);
                configParameters.Driver_Input_LoTHR.Value = Convert.ToUInt16(sharedDataPoint.Value);
                configParameters.Driver_Input_LoTHR.UnitDisplayed = "mV";

                configParameters.Driver_Input_HiTHR = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Driver_Input_HiTHR, system);
                configParameters.Driver_Input_HiTHR.Value = Convert.ToUInt16(sharedDataPoint.Value);
                configParameters.Driver_Input_HiTHR.UnitDisplayed = "mV";

                configParameters.Control_Mode = CreateDriverConfigParam<string>(MotorConfigParameterEnum.Control_Mode, system);
                // Raw 0 means ROTARY and any other value means LINEAR. The unit strings of
                // Gear_Ratio and Gear_Backlash below depend on this result, so Control_Mode must
                // be decoded before them.
                configParameters.Control_Mode.Value = Convert.ToByte(sharedDataPoint.Value) == 0 ? ControlModes.ROTARY.ToString() : ControlModes.LINEAR.ToString();
                configParameters.Control_Mode.UnitDisplayed = "";

                configParameters.Gear_Ratio = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Gear_Ratio, system);
                // The ratio is a fixed-point fraction over 2^24 - 1 = 16777215, rounded to six
                // decimals. Raw 8388607 gives 0.5 and raw 16777215 gives 1.0.
                configParameters.Gear_Ratio.Value = Math.Round(Convert.ToUInt32(sharedDataPoint.Value) / (double)((1 << 24) - 1), 6);
                configParameters.Gear_Ratio.UnitDisplayed = configParameters.Control_Mode.Value == ControlModes.ROTARY.ToString() ? "mm/r" : "1:N";

                configParameters.Gear_Backlash = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Gear_Backlash, system);
                // Backlash is a signed 16-bit value taken from the first two raw bytes in the
                // machine's byte order, which is little-endian on x86 and x64. Example: {0xF6,
                // 0xFF} gives -10.
                configParameters.Gear_Backlash.Value = BitConverter.ToInt16(sharedDataPoint.RawValue, 0);
                configParameters.Gear_Backlash.UnitDisplayed = configParameters.Control_Mode.Value == ControlModes.ROTARY.ToString() ? "µm" : "°";

                configParameters.Microsteps = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Microsteps, system);
                // The device stores the base-2 exponent, so raw 4 gives 2^4 = 16. Exponents above
                // 7 make Convert.ToByte throw OverflowException, since 2^8 = 256.
                configParameters.Microsteps.Value = Convert.ToByte(Math.Pow(2, (double)sharedDataPoint.Value));
                configParameters.Microsteps.UnitDisplayed = "";

                configParameters.Speed_Min = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Speed_Min, system);
                // Stored in 0.1 rpm; raw 125 gives 12.5 rpm.
                configParameters.Speed_Min.Value = Convert.ToUInt16(sharedDataPoint.Value) / 10.0;
                configParameters.Speed_Min.UnitDisplayed = "rpm";

                configParameters.Speed_Max = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Speed_Max, system);
                configParameters.Speed_Max.Value = Convert.ToUInt16(sharedDataPoint.Value) / 10.0;
                configParameters.Speed_Max.UnitDisplayed = "rpm";

                configParameters.Torque_Hold = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_Hold, system);
                // Torque and ramp values are stored in half-percent units; raw 75 gives 37.5 %.
                configParameters.Torque_Hold.Value = Convert.ToByte(sharedDataPoint.Value) / 2.0;
                configParameters.Torque_Hold.UnitDisplayed = "%";

                configParameters.Torque_ACC = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_ACC, system);
                configParameters.Torque_ACC.Value = Convert.ToByte(sharedDataPoint.Value) / 2.0;
                configParameters.Torque_ACC.UnitDisplayed = "%";

                configParameters.Torque_Run = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_Run, system);
                configParameters.Torque_Run.Value = Convert.ToByte(sharedDataPoint.Value) / 2.0;
                configParameters.Torque_Run.UnitDisplayed = "%";

                configParameters.Torque_DEC = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_DEC, system);
                configParameters.Torque_DEC.Value = Convert.ToByte(sharedDataPoint.Value) / 2.0;
                configParameters.Torque_DEC.UnitDisplayed = "%";

                configParameters.Acceleration = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Acceleration, system);
                configParameters.Acceleration.Value = Convert.ToByte(sharedDataPoint.Value) / 2.0;
                configParameters.Acceleration.UnitDisplayed = "%";

                configParameters.Deceleration = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Deceleration, system);
                configParameters.Deceleration.Value = Convert.ToByte(sharedDataPoint.Value) / 2.0;
                configParameters.Deceleration.UnitDisplayed = "%";

                configParameters.Position_Regulator_Control = CreateDriverConfigParam<PositionRegulatorControl>(MotorConfigParameterEnum.Position_Regulator_Control, system);
                // Only bits 0 to 3 and bit 7 are kept. Example: raw 0x85 sets B0_Tol, B2_Tol and
                // B7_Enable.
                tmp = ConvertByteToBoolArray(Convert.ToByte(sharedDataPoint.Value));
                configParameters.Position_Regulator_Control.Value = new PositionRegulatorControl
                {
                    B0_Tol = tmp[0],
                    B1_Tol = tmp[1],
                    B2_Tol = tmp[2],
                    B3_Tol = tmp[3],
                    B7_Enable = tmp[7]
                };

                configParameters.Position_Regulator_Control.UnitDisplayed = "";

                configParameters.Driver_Input_Filter_Control = CreateDriverConfigParam<DriverInputFilterControl>(MotorConfigParameterEnum.Driver_Input_Filter_Control, system);
                // Bit 5 has no field. Example: raw 0x41 sets B0_DI0_Debounce and B6_AFil0.
                tmp = ConvertByteToBoolArray(Convert.ToByte(sharedDataPoint.Value));
                configParameters.Driver_Input_Filter_Control.Value = new DriverInputFilterControl
                {
                    B0_DI0_Debounce = tmp[0],
                    B1_DI1_Debounce = tmp[1],
                    B2_DI2_Debounce = tmp[2],
                    B3_DI3_Debounce = tmp[3],
                    B4_DI4_Debounce = tmp[4],
                    B6_AFil0 = tmp[6],
                    B7_AFil1 = tmp[7]
                };
                configParameters.Driver_Input_Filter_Control.UnitDisplayed = "";

                // The result is cached on the driver model as well as returned.
                system.Driver.MotorConfigurationParameters = configParameters;
            }
            return configParameters;
        }

        /// <summary>
        /// Writes given configuration parameters to motor.
        /// </summary>
        /// <param name="system">The selected <see cref="CANOpenSystem"/> with valid driver data.</param>
        /// <param name="userConfig"> User configuration data which should be written to motor.</param>
        public static void WriteStandardConfigurationParameters(CANOpenSystem system, ConfigParameters userConfig)
        {
            // Same compare-and-write scheme as the serial overload, but each changed value goes to
            // its subindex of the drive setup object through an SDO write. There is no factory-bit
            // confirmation and no restart check. The closing message asks the user to save,
            // because StoreDriveParameters(CANOpenSystem) is a separate call.
            ConfigParameters elderConfig = ReadStandardConfigurationParameters(system);
            // Here the first packed byte is the output configuration; with 8 elements, element i
            // again becomes bit i.
            bool[] tmpB = new bool[] {
                userConfig.Driver_Output_Config.Value.B0_out1_npn_active,
                userConfig.Driver_Output_Config.Value.B1_out1_pnp_active,
                userConfig.Driver_Output_Config.Value.B2_out2_npn_active,
                userConfig.Driver_Output_Config.Value.B3_out2_pnp_active,
                false, false, false, false};
            byte back03 = ConvertBoolArrayToByte(tmpB);
            ushort back06 = Convert.ToUInt16(userConfig.Driver_Input_LoTHR.Value);
            ushort back07 = Convert.ToUInt16(userConfig.Driver_Input_HiTHR.Value);
            short back09 = Convert.ToInt16(userConfig.Gear_Backlash.Value);
            byte back0B = Convert.ToByte(Math.Log(userConfig.Microsteps.Value) / Math.Log(2));
            ushort back0C = Convert.ToUInt16(userConfig.Speed_Min.Value * 10);
            ushort back0D = Convert.ToUInt16(userConfig.Speed_Max.Value * 10);
            byte back0E = Convert.ToByte(userConfig.Torque_Hold.Value * 2);
            byte back0F = Convert.ToByte(userConfig.Torque_ACC.Value * 2);
            byte back10 = Convert.ToByte(userConfig.Torque_Run.Value * 2);
            byte back11 = Convert.ToByte(userConfig.Torque_DEC.Value * 2);
            byte back12 = Convert.ToByte(userConfig.Acceleration.Value * 2);
            byte back13 = Convert.ToByte(userConfig.Deceleration.Value * 2);
            tmpB[0] = userConfig.Position_Regulator_Control.Value.B0_Tol;
            tmpB[1] = userConfig.Position_Regulator_Control.Value.B1_Tol;
            tmpB[2] = userConfig.Position_Regulator_Control.Value.B2_Tol;
            tmpB[3] = userConfig.Position_Regulator_Control.Value.B3_Tol;
            tmpB[7] = userConfig.Position_Regulator_Control.Value.B7_Enable;
            byte back15 = ConvertBoolArrayToByte(tmpB);

            CANOpenDrive canDrive = GetCanOpenDrive(system);
            SDOTable canTable = canDrive.SDOList[_CANOPEN_SDO_INDEX_MOTOR_DRIVE_SETUP];
            // The writes run under the drive lock, while elderConfig was read before it in a
            // separate lock section of the reader.
            lock (canDrive)
            {
                if (elderConfig.Driver_Output_Config.Value.B0_out1_npn_active != userConfig.Driver_Output_Config.Value.B0_out1_npn_active ||
                    elderConfig.Driver_Output_Config.Value.B1_out1_pnp_active != userConfig.Driver_Output_Config.Value.B1_out1_pnp_active ||
                    elderConfig.Driver_Output_Config.Value.B2_out2_npn_active != userConfig.Driver_Output_Config.Value.B2_out2_npn_active ||
                    elderConfig.Driver_Output_Config.Value.B3_out2_pnp_active != userConfig.Driver_Output_Config.Value.B3_out2_pnp_active)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_OUT_CONFIG, back03);
                if (Convert.ToUInt16(elderConfig.Driver_Input_LoTHR.Value) != back06)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DIN_LOW_THRESHOLD, back06);
                if (Convert.ToUInt16(elderConfig.Driver_Input_HiTHR.Value) != back07)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DIN_HI_THRESHOLD, back07);
                if (Convert.ToInt16(elderConfig.Gear_Backlash.Value) != back09)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_GEAR_BACKLASH, back09);
                if (Convert.ToByte(Math.Log(elderConfig.Microsteps.Value) / Math.Log(2)) != back0B)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MICRO_STEPS_COUNT, back0B);
                if (Convert.ToUInt16(elderConfig.Speed_Min.Value * 10) != back0C)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MIN_SPEED_01RPM, back0C);
                if (Convert.ToUInt16(elderConfig.Speed_Max.Value * 10) != back0D)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MAX_SPEED_01RPM, back0D);
                if (Convert.ToByte(elderConfig.Torque_Hold.Value * 2) != back0E)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_HOLD, back0E);
                if (Convert.ToByte(elderConfig.Torque_ACC.Value * 2) != back0F)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_ACC, back0F);
                if (Convert.ToByte(elderConfig.Torque_Run.Value * 2) != back10)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_RUN, back10);
                if (Convert.ToByte(elderConfig.Torque_DEC.Value * 2) != back11)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_DEC, back11);
                if (Convert.ToByte(elderConfig.Acceleration.Value * 2) != back12)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_ACCELERATION, back12);
                if (Convert.ToByte(elderConfig.Deceleration.Value * 2) != back13)
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DECELERATION, back13);
            }
            MessageBox.Show("Store changes with clicking \"SAVE\".", "Store Changes", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        /// <summary>
        /// Reads motor configuration parameters of motor and returns configuration.
        /// </summary>
        /// <param name="system">The selected <see cref="CANOpenSystem"/> with valid driver data.</param>
        /// <returns>Motor configuration parameter data currently saved on the device.</returns>
        public static ConfigParameters ReadStandardConfigurationParameters(CANOpenSystem system)
        {
            // Refreshes the whole drive setup object once, then decodes each subindex with the
            // same scaling as the serial reader, so both readers produce comparable
            // ConfigParameters. Only InvalidOperationException from the lookup or refresh is
            // turned into the firmware message; other exceptions propagate to the caller.
            ConfigParameters configParameters = new ConfigParameters();
            CANOpenDrive canDrive = GetCanOpenDrive(system);
            lock (canDrive)
            {
                SDOTable setupTable = null;
                try
                {
                    setupTable = canDrive.SDOList[_CANOPEN_SDO_INDEX_MOTOR_DRIVE_SETUP];
                    setupTable.Update();
                }
                catch (InvalidOperationException)
                {
                    MessageBox.Show("The motor configuration parameters cannot be read with this firmware version.\nUpdate the firmware to see and edit the configuration.", "Motor Configuration Parameters", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    system.Driver.MotorConfigurationParameters = configParameters;
                    return configParameters;
                }
                configParameters.Factory_Driver_Setting = CreateDriverConfigParam<FactoryDriverSetting>(MotorConfigParameterEnum.Factory_Driver_Setting);
                // All values are loaded by the single Update above, so these blocks read by
                // subindex constant rather than by call order. They can be reordered, except that
                // Control_Mode must precede the unit choices that depend on it.
                var tmp = ConvertByteToBoolArray(Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DRIVER_FACTORY_SETTING].Value));
                configParameters.Factory_Driver_Setting.Value = new FactoryDriverSetting
                {
                    B0_MotDirInv = tmp[0],
                    B1_EncoderonGearAxis = tmp[1],
                    B2_TakeStorPosifRotNotOk = tmp[2],
                };
                configParameters.Factory_Driver_Setting.UnitDisplayed = "";

                configParameters.MotorStepType = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Motor_Step_Type);
                configParameters.MotorStepType.Value = 180.0 / Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MOT_STEP_TYPE].Value);
                configParameters.MotorStepType.UnitDisplayed = "°";

                configParameters.Driver_Output_Config = CreateDriverConfigParam<DriverOutputConfig>(MotorConfigParameterEnum.Driver_Output_Config);
                tmp = ConvertByteToBoolArray(Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_OUT_CONFIG].Value));
                configParameters.Driver_Output_Config.Value = new DriverOutputConfig
                {
                    B0_out1_npn_active = tmp[0],
                    B1_out1_pnp_active = tmp[1],
                    B2_out2_npn_active = tmp[2],
                    B3_out2_pnp_active = tmp[3],
                };
                configParameters.Driver_Output_Config.UnitDisplayed = "";

                configParameters.Motor_Current_Max = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Motor_Current_Max);
                configParameters.Motor_Current_Max.Value = Convert.ToUInt16(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DRIVING_CURR_MAX].Value);
                configParameters.Motor_Current_Max.UnitDisplayed = "mA";

                configParameters.Motor_Acceleration_Max = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Motor_Acceleration_Max);
                configParameters.Motor_Acceleration_Max.Value = Math.Round(Convert.ToUInt16(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_ACC_MAX].Value) / 255.0, 2);
                configParameters.Motor_Acceleration_Max.UnitDisplayed = "r/s^2";

                configParameters.Driver_Input_LoTHR = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Driver_Input_LoTHR);
                configParameters.Driver_Input_LoTHR.Value = Convert.ToUInt16(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DIN_LOW_THRESHOLD].Value);
                configParameters.Driver_Input_LoTHR.UnitDisplayed = "mV";

                configParameters.Driver_Input_HiTHR = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Driver_Input_HiTHR);
                configParameters.Driver_Input_HiTHR.Value = Convert.ToUInt16(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DIN_HI_THRESHOLD].Value);
                configParameters.Driver_Input_HiTHR.UnitDisplayed = "mV";

                configParameters.Control_Mode = CreateDriverConfigParam<string>(MotorConfigParameterEnum.Control_Mode);
                configParameters.Control_Mode.Value = Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_CONTROL_MODE].Value) == 0 ? ControlModes.ROTARY.ToString() : ControlModes.LINEAR.ToString();
                configParameters.Control_Mode.UnitDisplayed = "";

                configParameters.Gear_Ratio = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Gear_Ratio);
                configParameters.Gear_Ratio.Value = Math.Round(Convert.ToUInt32(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_GEAR_RATIO].Value) / (double)((1 << 24) - 1), 6);
                configParameters.Gear_Ratio.UnitDisplayed = configParameters.Control_Mode.Value == ControlModes.ROTARY.ToString() ? "mm/r" : "1:N";

                configParameters.Gear_Backlash = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Gear_Backlash);
                configParameters.Gear_Backlash.Value = BitConverter.ToInt16(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_GEAR_BACKLASH].RawValue, 0);
                configParameters.Gear_Backlash.UnitDisplayed = configParameters.Control_Mode.Value == ControlModes.ROTARY.ToString() ? "µm" : "°";

                configParameters.Microsteps = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Microsteps);
                configParameters.Microsteps.Value = Convert.ToByte(Math.Pow(2, (double)setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MICRO_STEPS_COUNT].Value));
                configParameters.Microsteps.UnitDisplayed = "";

                configParameters.Speed_Min = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Speed_Min);
                configParameters.Speed_Min.Value = Convert.ToUInt16(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MIN_SPEED_01RPM].Value) / 10.0;
                configParameters.Speed_Min.UnitDisplayed = "rpm";

                configParameters.Speed_Max = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Speed_Max);
                configParameters.Speed_Max.Value = Convert.ToUInt16(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_MAX_SPEED_01RPM].Value) / 10.0;
                configParameters.Speed_Max.UnitDisplayed = "rpm";

                configParameters.Torque_Hold = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_Hold);
                configParameters.Torque_Hold.Value = Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_HOLD].Value) / 2.0;
                configParameters.Torque_Hold.UnitDisplayed = "%";

                configParameters.Torque_ACC = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_ACC);
                configParameters.Torque_ACC.Value = Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_ACC].Value) / 2.0;
                configParameters.Torque_ACC.UnitDisplayed = "%";

                configParameters.Torque_Run = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_Run);
                configParameters.Torque_Run.Value = Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_RUN].Value) / 2.0;
                configParameters.Torque_Run.UnitDisplayed = "%";

                configParameters.Torque_DEC = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Torque_DEC);
                configParameters.Torque_DEC.Value = Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_TORQUE_DEC].Value) / 2.0;
                configParameters.Torque_DEC.UnitDisplayed = "%";

                configParameters.Acceleration = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Acceleration);
                configParameters.Acceleration.Value = Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_ACCELERATION].Value) / 2.0;
                configParameters.Acceleration.UnitDisplayed = "%";

                configParameters.Deceleration = CreateDriverConfigParam<double>(MotorConfigParameterEnum.Deceleration);
                configParameters.Deceleration.Value = Convert.ToByte(setupTable[_CANOPEN_SUBINDEX_MOTOR_DRIVE_SETUP_DECELERATION].Value) / 2.0;
                configParameters.Deceleration.UnitDisplayed = "%";

                configParameters.Position_Regulator_Control = CreateDriverConfigParam<PositionRegulatorControl>(MotorConfigParameterEnum.Position_Regulator_Control);
                //CANOpen - Don't know how to get this info
                tmp = ConvertByteToBoolArray(Convert.ToByte(0));
                configParameters.Position_Regulator_Control.Value = new PositionRegulatorControl
                {
                    B0_Tol = tmp[0],
                    B1_Tol = tmp[1],
                    B2_Tol = tmp[2],
                    B3_Tol = tmp[3],
                    B7_Enable = tmp[7]
                };
                configParameters.Position_Regulator_Control.UnitDisplayed = "";

                configParameters.Driver_Input_Filter_Control = CreateDriverConfigParam<DriverInputFilterControl>(MotorConfigParameterEnum.Driver_Input_Filter_Control);
                tmp = ConvertByteToBoolArray(Convert.ToByte(0));
                configParameters.Driver_Input_Filter_Control.Value = new DriverInputFilterControl
                {
                    B0_DI0_Debounce = tmp[0],
                    B1_DI1_Debounce = tmp[1],
                    B2_DI2_Debounce = tmp[2],
                    B3_DI3_Debounce = tmp[3],
                    B4_DI4_Debounce = tmp[4],
                    B6_AFil0 = tmp[6],
                    B7_AFil1 = tmp[7]
                };
                configParameters.Driver_Input_Filter_Control.UnitDisplayed = "";

                system.Driver.MotorConfigurationParameters = configParameters;
            }
            return configParameters;
        }

        #endregion

        #region General Control

        /// <summary>
        /// Closes the connection of the device, if connection is present.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        public static void DisposeSystem(SerialSystem system)
        {
            // Tries the given instance as a key first, then falls back to the first entry with the
            // same serial number. The connection is disposed but the entry stays in the
            // dictionary, so later lookups still return the disposed drive until the next
            // SearchDevices.
            lock (_SerialDrivesDictionary)
            {
                if (_SerialDrivesDictionary.ContainsKey(system))
                    _SerialDrivesDictionary[system].Dispose();
                else if (_SerialDrivesDictionary.Keys.Where(sys => sys.SerialNumber == system.SerialNumber).Count() > 0)
                    _SerialDrivesDictionary[_SerialDrivesDictionary.Keys.Where(sys => sys.SerialNumber == system.SerialNumber).First()].Dispose();
            }
        }

        /// <summary>
        /// Closes the connection of the device, if connection is present.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        public static void DisposeSystem(ConverterSystem system)
        {
            // Same two-step lookup as the serial overload. Disposing a converter also cuts off its
            // CANopen children, which stay listed under it.
            lock (_ConverterDictionary)
            {
                if (_ConverterDictionary.ContainsKey(system))
                    _ConverterDictionary[system].Dispose();
                else if (_ConverterDictionary.Keys.Where(sys => sys.SerialNumber == system.SerialNumber).Count() > 0)
                    _ConverterDictionary[_ConverterDictionary.Keys.Where(sys => sys.SerialNumber == system.SerialNumber).First()].Dispose();
            }
        }

        #region Data Reading

        /// <summary>
        /// Reads a list of <see cref="DeviceLiveData"/> directly from the device.
        /// <see cref="DeviceLiveData.EnAppState"/>;
        /// <see cref="DeviceLiveData.Temperature"/>;
        /// <see cref="DeviceLiveData.ActualPosition"/>;
        /// <see cref="DeviceLiveData.Errors"/>;
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>The list of <see cref="DeviceLiveData"/>.</returns>
        public static DeviceLiveData GetDeviceLiveData(SerialSystem system)
        {
            // to prevent crashes (e.g. Bootloader accesses COM Port while this function)
            if (IsProgrammingSequenceOrUpdatingFW) return new DeviceLiveData();

            // Maps fixed positions of the R1#0D online table: point 0 is the state, points 1 and 2
            // are error bits, point 3 is temperature, point 5 is position. Any exception, timeouts
            // included, is logged and turned into an empty DeviceLiveData, as is an unknown serial
            // number.
            lock (_SerialDrivesDictionary)
            {
                SerialDrive serialDrive = GetSerialDrive(system);
                if (serialDrive != null)
                {
                    try
                    {
                        // With no R1#0D table, readStateTable is null: the ?. skips the refresh,
                        // but the indexer on the next line throws, and the catch blocks below turn
                        // that into empty data.
                        OnlineTable readStateTable = serialDrive.OnlineList.Where(cmd => cmd.Command.StartsWith("R1#0D")).FirstOrDefault();
                        readStateTable?.Update();
                        // Error bits 1 and 2 are joined with the separator so that one parsing
                        // pass lists the set bits of both. Example: "A=0 | B=1" and "C=1" become
                        // "A=0 | B=1 | C=1", which yields "B\nC".
                        string onlyErrors = GetErrorsFromErrorBits(readStateTable[1].Value.ToString() + _MAINAPPDATA_ERRORBITS_SEPERATOR + readStateTable[2].Value.ToString());
                        // InfoBits starts as a copy of the error summary and is replaced below
                        // only when an R0#0D table exists.
                        DeviceLiveData dataBlock = new DeviceLiveData
                        {
                            EnAppState = new DeviceLiveDataInfo()
                            {
                                Name = readStateTable[0].Name,
                                Unit = readStateTable[0].Unit,
                                Value = readStateTable[0].Value.ToString()
                            },
                            Temperature = new DeviceLiveDataInfo()
                            {
                                Name = readStateTable[3].Name,
                                Unit = readStateTable[3].Unit,
                                Value = readStateTable[3].Value.ToString()
                            },
                            ActualPosition = new DeviceLiveDataInfo()
                            {
                                Name = readStateTable[5].Name,
                                Unit = readStateTable[5].Unit,
                                Value = readStateTable[5].Value.ToString()
                            },
                            Errors = new DeviceLiveDataInfo()
                            {
                                Name = "Errors (ErrorBits 1+2)",
                                Unit = readStateTable[1].Unit,
                                Value = onlyErrors
                            },
                            InfoBits = new DeviceLiveDataInfo()
                            {
                                Name = "Errors (ErrorBits 1+2)",
                                Unit = readStateTable[1].Unit,
                                Value = onlyErrors
                            }
                        };

                        // Get Information of Info Bits from table and error bits from read state table
                        OnlineTable iBitTable = serialDrive.OnlineList.Where(cmd => cmd.Command.StartsWith("R0#0D")).FirstOrDefault();
                        // If no data point name contains "InfoBits", iBitValueTable stays null and
                        // the next dereference throws; the catch below then returns empty data for
                        // the whole call.
                        if (iBitTable != null)
                        {
                            iBitTable.Update();
                            Zalretec.KMAPI.HAL.Model.DataPoint iBitValueTable = null;
                            // Searching by name instead of a fixed index keeps the lookup working
                            // when other data points come before the InfoBits entry.
                            for (int i = 0; i < iBitTable.Count; i++)
                            {
                                if (iBitTable[i].Name.Contains("InfoBits"))
                                {
                                    iBitValueTable = iBitTable[i];
                                    break;
                                }
                            }

                            // Parse Info Bit names
                            string[] allInfos = GetInfoBitNameAndValues(iBitValueTable.Value.ToString());

                            // Names and values come back in matching order, so the two strings can
                            // be paired by position.
                            dataBlock.InfoBits.Name = allInfos[0];
                            dataBlock.InfoBits.Value = allInfos[1];
                            dataBlock.InfoBits.Unit = iBitValueTable.Unit;
                        }

                        return dataBlock;
                    }
                    catch (TimeoutException Teo)
                    {
                        Logger.Error("Timeout in GetDeviceLiveData", Teo);
                        return new DeviceLiveData();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in GetDeviceLiveData", ex);
                        return new DeviceLiveData();
                    }
                }
                else
                {
                    return new DeviceLiveData();
                }
            }
        }

        /// <summary>
        /// Reads a list of <see cref="DeviceLiveData"/> directly from the device.
        /// <see cref="DeviceLiveData.EnAppState"/>;
        /// <see cref="DeviceLiveData.Temperature"/>;
        /// <see cref="DeviceLiveData.ActualPosition"/>;
        /// <see cref="DeviceLiveData.Errors"/>;
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>The list of <see cref="DeviceLiveData"/>.</returns>
        public static DeviceLiveData GetDeviceLiveData(CANOpenSystem system)
        {
            // to prevent crashes (e.g. Bootloader accesses COM Port while this function)
            if (IsProgrammingSequenceOrUpdatingFW) return new DeviceLiveData();

            // A drive that cannot be resolved gives empty data here, before any lock is taken.
            CANOpenDrive canDrive = GetCanOpenDrive(system);
            if (canDrive == null) return new DeviceLiveData();
            lock (canDrive)
            {
                if (canDrive != null)
                {
                    try
                    {
                        SDOTable canTable = null;
                        SDOTable canTable2 = null;
                        canTable = canDrive.SDOList[_CANOPEN_SDO_INDEX_MOTOR_CONTROL];
                        canTable2 = canDrive.SDOList[_CANOPEN_SDO_INDEX_ACTUAL_POSITION];
                        // Each Update with a subindex refreshes just that entry, so bus traffic is
                        // limited to the four values shown.
                        canTable?.Update(_CANOPEN_SUBINDEX_MOTOR_CONTROL_ERRORBITS);
                        canTable?.Update(_CANOPEN_SUBINDEX_MOTOR_CONTROL_MAIN_STATE);
                        canTable?.Update(_CANOPEN_SUBINDEX_MOTOR_CONTROL_TEMPERATURE);
                        canTable2?.Update(0x00);
                        SubSDOTable errorsSubTable = canTable[_CANOPEN_SUBINDEX_MOTOR_CONTROL_ERRORBITS];
                        // The main-state raw value indexes the subindex's List of texts, and
                        // temperature is shifted by -50 (raw 75 shows 25). Error bits are shown as
                        // a binary string, so 5 becomes "101". InfoBits stays empty for CANopen
                        // drives.
                        return new DeviceLiveData
                        {
                            EnAppState = new DeviceLiveDataInfo()
                            {
                                Name = canTable[_CANOPEN_SUBINDEX_MOTOR_CONTROL_MAIN_STATE].Name,
                                Unit = "",
                                Value = canTable[_CANOPEN_SUBINDEX_MOTOR_CONTROL_MAIN_STATE].List[(int)canTable[_CANOPEN_SUBINDEX_MOTOR_CONTROL_MAIN_STATE].Value]
                            },
                            Temperature = new DeviceLiveDataInfo()
                            {
                                Name = canTable[_CANOPEN_SUBINDEX_MOTOR_CONTROL_TEMPERATURE].Name,
                                Unit = "",
                                Value = ((long)canTable[_CANOPEN_SUBINDEX_MOTOR_CONTROL_TEMPERATURE].Value - 50).ToString()
                            },
                            ActualPosition = new DeviceLiveDataInfo()
                            {
                                Name = canTable2[0].Name + " [um]/[0.1°]",
                                Unit = "",
                                Value = canTable2[0].Value.ToString()
                            },
                            Errors = new DeviceLiveDataInfo()
                            {
                                Name = "Errorbits",
                                Unit = "",
                                Value = Convert.ToString(errorsSubTable.Value, 2/*binary*/)
                            },
                            InfoBits = new DeviceLiveDataInfo()
                            {
                                Name = "",
                                Unit = "",
                                Value = ""
                            }
                        };
                    }
                    catch (TimeoutException Teo)
                    {
                        Logger.Error("Timeout in GetDeviceLiveData", Teo);
                        return new DeviceLiveData();
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Error in GetDeviceLiveData", ex);
                        return new DeviceLiveData();
                    }
                }
                else
                {
                    return new DeviceLiveData();
                }
            }
        }

        #region Reading of selected values

        /// <summary>
        /// Reads version of the user sequence on the device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>A string with the version number of the user sequence.</returns>
        public static String GetSequenceVersion(SerialSystem system)
        {
            // Tries three sources in order: a command containing RU#0D#00#00#CK, then a table
            // command starting with DS#0D#XL2[0x0010]#CK, then the same frame sent raw with an
            // 18-byte reply. Each decodes the version from two bytes: the high nibble of one is
            // major, its low nibble is minor, and the other byte is the revision. Example:
            // RawValue {0x05, 0x12} gives "1.2.5".
            lock (_SerialDrivesDictionary)
            {
                SerialDrive serialDrive = GetSerialDrive(system);
                if (serialDrive != null)
                {
                    //Search command with "RU" as start because in newer firmware versions it exists in the .xml
                    CommandTable readCommand = serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.Contains("RU#0D#00#00#CK"));
                    if (readCommand != null) // its in .xml -> read version from row 1 (counting from index 0)
                    {
                        readCommand.Send();
                        byte mayor = Convert.ToByte(readCommand[1].RawValue[1] >> 4);
                        byte minor = Convert.ToByte(readCommand[1].RawValue[1] & 0x0F);
                        byte revision = Convert.ToByte(readCommand[1].RawValue[0]);
                        return new Version(mayor, minor, revision).ToString();
                    }
                    else // for backwards compatibility, firmwares which have no "RU"-answer 
                    {
                        //Search command with "DS#0D#XL2[$Address]#CK" as start (newer firmware) or "DS#0D#XL2[0x0010]#CK"
                        readCommand = serialDrive.CommandsList.Find(cmd => cmd.Command.StartsWith("DS#0D#XL2[0x0010]#CK"));
                        if (readCommand != null) // firmwares which have no "XL2[0x0010]"-command -> special "RU" workaround
                        {
                            //Search command with "DS#0D#XL2[$Address]#CK" as start (newer firmware) or "DS#0D#XL2[0x0010]#CK"
                            readCommand = serialDrive.CommandsList.Find(cmd => cmd.Command.StartsWith("DS#0D#XL2[0x0010]#CK"));
                            readCommand.Send();
                            byte mayor = Convert.ToByte(readCommand[1].RawValue[1] >> 4);
                            byte minor = Convert.ToByte(readCommand[1].RawValue[1] & 0x0F);
                            byte revision = Convert.ToByte(readCommand[1].RawValue[0]);
                            return new Version(mayor, minor, revision).ToString();
                        }
                        else
                        {
                            try
                            {
                                //Firmware without xml file and without "RU"-answer
                                //Complete macro = "DS#0D#XL2[0x0010]#CK" (hard coded)
                                List<byte> data = serialDrive.Send("DS#0D#XL2[0x0010]#CK", 18);
                                // In the raw reply the same two bytes sit one position later, so
                                // data[2] holds major and minor and data[1] holds the revision.
                                // Any failure, including a short reply, yields "N/A".
                                byte mayor = Convert.ToByte(data[2] >> 4);
                                byte minor = Convert.ToByte(data[2] & 0x0F);
                                byte revision = Convert.ToByte(data[1]);
                                return new Version(mayor, minor, revision).ToString();
                            }
                            catch
                            {
                                return "N/A";
                            }
                        }
                    }
                }
                return "N/A";
            }
        }
        /// <summary>
        /// Reads version of the user sequence on the device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>A string with the version number of the user sequence.</returns>
        public static String GetSequenceVersion(CANOpenSystem system)
        {
            // Refreshes only the version subindex of the user info object and decodes it like the
            // serial reader: raw byte 1 gives major (high nibble) and minor (low nibble), raw byte
            // 0 gives the revision.
            CANOpenDrive canDrive = GetCanOpenDrive(system);
            if (canDrive == null) return "N/A";
            lock (canDrive)
            {
                if (canDrive != null)
                {
                    //Search command with "RU" as start
                    var canTable = canDrive.SDOList[_CANOPEN_SDO_INDEX_ZALRETEC_USER_C_INFO];
                    canTable?.Update(_CANOPEN_SUBINDEX_ZALRETEC_USERCINFO_VERSION);//[1]
                    byte mayor = Convert.ToByte(canTable[_CANOPEN_SUBINDEX_ZALRETEC_USERCINFO_VERSION].RawValue[1] >> 4);
                    byte minor = Convert.ToByte(canTable[_CANOPEN_SUBINDEX_ZALRETEC_USERCINFO_VERSION].RawValue[1] & 0x0F);
                    byte revision = Convert.ToByte(canTable[_CANOPEN_SUBINDEX_ZALRETEC_USERCINFO_VERSION].RawValue[0]);
                    return new Version(mayor, minor, revision).ToString();
                }
                return "N/A";
            }
        }
        /// <summary>
        /// Reads description text of the user sequence on the device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>A string with the description text of the user sequence.</returns>
        public static String GetSequenceDescription(SerialSystem system)
        {
            // Uses sources in the same order as GetSequenceVersion. The RU command yields the text
            // from data point 3. The table fallback concatenates data point 1 of the 0x0014 and
            // 0x0024 reads and drops the last four characters. The raw fallback formats both
            // 18-byte replies as hyphenated hex with BitConverter.ToString, so bytes 0x41, 0x42
            // become "41-42", and it cuts four characters from the second part.
            lock (_SerialDrivesDictionary)
            {
                SerialDrive serialDrive = GetSerialDrive(system);
                if (serialDrive != null)
                {
                    string description = string.Empty;
                    //Search command with "RU" as start because in newer firmware versions it exists in the .xml
                    CommandTable readCommand = serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.Contains("RU#0D#00#00#CK"));
                    if (readCommand != null) // its in .xml -> read description from row 3 (counting from index 0)
                    {
                        readCommand.Send();
                        description += readCommand[3].Value.ToString();
                    }
                    else // for backwards compatibility, firmwares which have no "RU"-answer 
                    {
                        //Search command with "DS#0D#XL2[$Address]#CK" as start (newer firmware) or "DS#0D#XL2[0x0010]#CK"
                        readCommand = serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.Contains("DS#0D#XL2[0x0014]#CK"));
                        if (readCommand != null) // firmwares which have no "XL2[0x0010]"-command -> special "RU" workaround
                        {
                            readCommand.Send();
                            description += readCommand[1].Value.ToString();
                            readCommand = serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.Contains("DS#0D#XL2[0x0024]#CK"));
                            readCommand.Send();
                            description += readCommand[1].Value.ToString();
                            description = description.Substring(0, description.Length - 4);
                        }
                        else
                        {
                            try
                            {
                                //Firmware without xml file and without "RU"-answer
                                //Complete macro = "DS#0D#XL2[0x0014]#CK" (hard coded)
                                List<byte> data1 = serialDrive.Send("DS#0D#XL2[0x0014]#CK", 18);
                                List<byte> data2 = serialDrive.Send("DS#0D#XL2[0x0024]#CK", 18);
                                description = BitConverter.ToString(data1.ToArray()) + BitConverter.ToString(data2.ToArray()).Substring(0, (BitConverter.ToString(data2.ToArray()).Length - 4));
                            }
                            catch
                            {
                                description = "N/A";
                            }
                        }
                    }
                    return description;
                }
                return "N/A";
            }
        }
        /// <summary>
        /// Reads description text of the user sequence on the device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>A string with the description text of the user sequence.</returns>
        public static String GetSequenceDescription(CANOpenSystem system)
        {
            // Reads the whole user info object and concatenates four raw bytes from each text
            // subindex 0x02 to 0x08, 28 bytes in all, decoded as UTF-8. Nothing trims the result,
            // so zero bytes remain in the string as '\0' characters.
            CANOpenDrive canDrive = GetCanOpenDrive(system);
            lock (canDrive)
            {
                if (canDrive != null)
                {
                    SDOTable canTable = null;
                    canTable = canDrive.SDOList[_CANOPEN_SDO_INDEX_ZALRETEC_USER_C_INFO];
                    canTable?.Update();
                    List<byte> lstDscription = new List<byte>();
                    for (var i = _CANOPEN_SUBINDEX_ZALRETEC_TEXT_1_4; i <= _CANOPEN_SUBINDEX_ZALRETEC_TEXT_25_28_; i++)
                    {
                        lstDscription.Add(canTable[i].RawValue[0]);
                        lstDscription.Add(canTable[i].RawValue[1]);
                        lstDscription.Add(canTable[i].RawValue[2]);
                        lstDscription.Add(canTable[i].RawValue[3]);
                    }
                    byte[] textRaw = lstDscription.ToArray();
                    return Encoding.UTF8.GetString(textRaw);
                }
                return "N/A";
            }
        }

        /// <summary>
        /// Reads actual position of rotary device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>A double value with the position.</returns>
        public static double? GetActualPosition(SerialSystem system)
        {
            // Refreshes the R1#0D online table and returns data point 5, the same position slot
            // GetDeviceLiveData uses. Returns null when the drive or the table is missing. The
            // cast unboxes, so the point's Value must hold a boxed double.
            lock (_SerialDrivesDictionary)
            {
                SerialDrive serialDrive = GetSerialDrive(system);
                if (serialDrive != null)
                {
                    OnlineTable readStateTable = serialDrive.OnlineList.FirstOrDefault(data => data.Command == "R1#0D");
                    if (readStateTable != null)
                    {
                        readStateTable.Update();
                        return (double)readStateTable[5].Value;
                    }
                }
                return default;
            }
        }
        /// <summary>
        /// Reads actual position of device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>A double value with the position.</returns>
        public static double? GetActualPosition(ConverterSystem system, Int32 identifier)
        {
            // Takes a converter plus a node identifier rather than a CANOpenSystem. The identifier
            // is cast to byte, so values above 255 wrap, and 256 addresses node 0. The
            // actual-position object is found with FirstOrDefault, so a drive without it yields
            // null, and any refresh or unboxing failure also yields null.
            lock (_ConverterDictionary)
            {
                CANOpenConverter converter = GetConverter(system) as CANOpenConverter;
                if (converter != null)
                {
                    SDOTable canTable = converter[(byte)identifier].SDOList.FirstOrDefault(s => s.Key == _CANOPEN_SDO_INDEX_ACTUAL_POSITION).Value;
                    if (canTable != null)
                    {
                        try
                        {
                            canTable.Update();
                            return (double)canTable[0].Value;
                        }
                        catch (Exception ex)
                        {
                            return default(double?);
                        }
                    }
                }
                return default(double?);
            }
        }

        #endregion

        #region Structure Read

        /// <summary>
        /// Gets a list of data points that are displayed in the data panel.
        /// </summary>
        /// <param name="currentSystem">The identifier of the active serial/converter system.</param>
        /// <returns>The list of data points.</returns>
        public static List<DriverData> GetTrackingAndOnlineData(KMSystem currentSystem)
        {
            // Dispatches on the system's runtime type: an exact SerialSystem match first, then
            // ConverterSystem and CANOpenSystem through as-casts. Serial and converter systems get
            // the same table copying as at search time, with fresh values. A CANopen system gets
            // one entry built from its identity object, and any other type returns an empty list.
            List<DriverData> driverDataList = new List<DriverData>();
            if (currentSystem.GetType() == typeof(SerialSystem))
            {
                lock (_SerialDrivesDictionary)
                {
                    SerialDrive serialDrive = GetSerialDrive(currentSystem);
                    foreach (TrackingTable table in serialDrive.TrackingList)
                    {
                        table.Update();
                        DriverData data = new DriverData()
                        {
                            Command = table.Command,
                            Name = table.Information,
                            UserLevel = CastUserLevel(table.UserLevel),
                            DataPoints = new List<DataPoint>(),
                        };
                        foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                        {
                            DataPoint dataPoint = new DataPoint()
                            {
                                Name = point.Name,
                                Value = point.Value,
                                Digits = point.Digits ?? 0,
                                Unit = point.Unit,
                                UserLevel = CastUserLevel(point.UserLevel)
                            };
                            switch (point.Type)
                            {
                                case DataType.TextBox:
                                    dataPoint.Type = DataPointType.TextBox;
                                    break;
                                case DataType.ComboBox:
                                    dataPoint.Type = DataPointType.ComboBox;
                                    break;
                                case DataType.SpinBox:
                                    dataPoint.Type = DataPointType.SpinBox;
                                    break;
                                default:
                                    dataPoint.Type = DataPointType.TextOut;
                                    break;
                            }
                            data.DataPoints.Add(dataPoint);
                        }
                        driverDataList.Add(data);
                    }
                    // Online tables that time out are left out, so the result can be shorter than
                    // the drive's OnlineList.
                    foreach (OnlineTable table in serialDrive.OnlineList)
                    {
                        try
                        {
                            table.Update();
                        }
                        catch (TimeoutException) // if table will not be updated, which can happen, because "Test Communication" is off
                        {
                            continue;
                        }
                        DriverData data = new DriverData()
                        {
                            Command = table.Command,
                            Name = table.Information,
                            UserLevel = CastUserLevel(table.UserLevel),
                            DataPoints = new List<DataPoint>(),
                        };
                        foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                        {
                            DataPoint dataPoint = new DataPoint()
                            {
                                Name = point.Name,
                                Value = point.Value,
                                Unit = point.Unit,
                                UserLevel = CastUserLevel(point.UserLevel)
                            };
                            switch (point.Type)
                            {
                                case DataType.ComboBox:
                                    dataPoint.Type = DataPointType.ComboBox;
                                    break;
                                case DataType.TextBox:
                                    dataPoint.Type = DataPointType.TextBox;
                                    break;
                                default:
                                    dataPoint.Type = DataPointType.TextOut;
                                    break;
                            }
                            data.DataPoints.Add(dataPoint);
                        }
                        driverDataList.Add(data);
                    }
                }
            }
            else if (currentSystem as ConverterSystem != null)
            {
                lock (_ConverterDictionary)
                {
                    Converter converter = GetConverter(currentSystem as ConverterSystem);
                    foreach (TrackingTable table in converter.TrackingList)
                    {
                        table.Update();
                        DriverData data = new DriverData()
                        {
                            Command = table.Command,
                            Name = table.Information,
                            UserLevel = CastUserLevel(table.UserLevel),
                            DataPoints = new List<DataPoint>(),
                        };
                        foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                        {
                            DataPoint dataPoint = new DataPoint()
                            {
                                Name = point.Name,
                                Value = point.Value,
                                Digits = point.Digits ?? 0,
                                Unit = point.Unit,
                                UserLevel = CastUserLevel(point.UserLevel)
                            };
                            switch (point.Type)
                            {
                                case DataType.TextBox:
                                    dataPoint.Type = DataPointType.TextBox;
                                    break;
                                case DataType.ComboBox:
                                    dataPoint.Type = DataPointType.ComboBox;
                                    break;
                                case DataType.SpinBox:
                                    dataPoint.Type = DataPointType.SpinBox;
                                    break;
                                default:
                                    dataPoint.Type = DataPointType.TextOut;
                                    break;
                            }
                            data.DataPoints.Add(dataPoint);
                        }
                        driverDataList.Add(data);
                    }
                    foreach (OnlineTable table in converter.OnlineList)
                    {
                        try
                        {
                            table.Update();
                        }
                        catch (TimeoutException) // if table will not be updated, which can happen, because "Test Communication" is off
                        {
                            continue;
                        }
                        DriverData data = new DriverData()
                        {
                            Command = table.Command,
                            Name = table.Information,
                            UserLevel = CastUserLevel(table.UserLevel),
                            DataPoints = new List<DataPoint>(),
                        };
                        foreach (Zalretec.KMAPI.HAL.Model.DataPoint point in table)
                        {
                            DataPoint dataPoint = new DataPoint()
                            {
                                Name = point.Name,
                                Value = point.Value,
                                Unit = point.Unit,
                                UserLevel = CastUserLevel(point.UserLevel)
                            };
                            switch (point.Type)
                            {
                                case DataType.ComboBox:
                                    dataPoint.Type = DataPointType.ComboBox;
                                    break;
                                case DataType.TextBox:
                                    dataPoint.Type = DataPointType.TextBox;
                                    break;
                                default:
                                    dataPoint.Type = DataPointType.TextOut;
                                    break;
                            }
                            data.DataPoints.Add(dataPoint);
                        }
                        driverDataList.Add(data);
                    }
                }
            }
            else if (currentSystem as CANOpenSystem != null)
            {
                // Only the names come from the refreshed identity object, from subindexes 3, 2 and
                // 4. The values are the article numbers and serial number stored on the model at
                // search time. ArticleIndex is padded to three digits, so article 12345 with index
                // 7 shows as "12345.007".
                lock (_ConverterDictionary)
                {
                    SDOTable driverIdTable = GetCanOpenDrive(currentSystem as CANOpenSystem).SDOList[_CANOPEN_SDO_INDEX_IDENTIFY_OBJECT];
                    driverIdTable.Update();
                    DriverData driverData = new DriverData
                    {
                        Command = driverIdTable.ToString(),
                        Name = driverIdTable.Name,
                        UserLevel = UserLevel.USER | UserLevel.OEM | UserLevel.SUPPORT,
                        DataPoints = new List<DataPoint>(new DataPoint[]
                        {
                            new DataPoint()
                            {
                                Name = driverIdTable[3].Name,
                                Value = String.Format("{0}.{1}", (currentSystem as CANOpenSystem).ArticleNumber, (currentSystem as CANOpenSystem).ArticleIndex.ToString("D3")),
                                Digits = 3,
                                Unit = "E",
                                UserLevel = UserLevel.USER | UserLevel.OEM | UserLevel.SUPPORT
                            },
                            new DataPoint()
                            {
                                Name = driverIdTable[2].Name,
                                Value = String.Format("{0}.{1}", (currentSystem as CANOpenSystem).Driver.ArticleNumber, (currentSystem as CANOpenSystem).Driver.ArticleIndex.ToString("D3")),
                                Digits = 3,
                                Unit = "E",
                                UserLevel = UserLevel.USER | UserLevel.OEM | UserLevel.SUPPORT
                            },
                            new DataPoint()
                            {
                                Name = driverIdTable[4].Name,
                                Value = (currentSystem as CANOpenSystem).SerialNumber.ToString(),
                                Digits = 0,
                                Unit = "E",
                                UserLevel = UserLevel.USER | UserLevel.OEM | UserLevel.SUPPORT
                            }
                        })
                    };
                    driverDataList.Add(driverData);
                }
            }
            return driverDataList;
        }

        #endregion

        #endregion

        #region Motor Control

        /// <summary>
        /// Moves rotary or linear axes of connected device to the desired position.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="positionPlaceholder">Target position for connected actuation device (depends on settings on device). In rotary mode: 0.1° each digit; in linear mode: 1µm each digit.</param>
        /// <returns>Returns true if operation was successful, false if problems occured.</returns>
        public static bool GoToPosition(SerialSystem system, string positionPlaceholder)
        {
            // Prefers the table command starting with Dp#0D#01#XL4[$ that has one placeholder.
            // Otherwise it builds the frame by hand with the position text spliced in, takes the
            // expected reply length from the first Dh#0D command, and returns true without
            // checking the reply. In rotary mode, 900 means 90°.
            SerialDrive serialDrive = GetSerialDrive(system);
            CommandTable goToPositionCommand = serialDrive.CommandsList.Where(cmd => cmd.Command.StartsWith("Dp#0D#01#XL4[$") && cmd.Placeholders.Length == 1).FirstOrDefault();
            if (goToPositionCommand == null)
            {
                goToPositionCommand = serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.StartsWith("Dh#0D"));
                serialDrive.Send("Dp#0D#01#XL4[" + positionPlaceholder + "]#CK", (byte)goToPositionCommand.ByteSize);
                return true;
            }
            return goToPositionCommand.Send(positionPlaceholder);
        }
        /// <summary>
        /// Moves rotary or linear axes of connected device to the desired position.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="position0_1Grade">Target position for connected actuation device.</param>
        /// <returns>Returns true if operation was successful, false if problems occured.</returns>
        public static bool GoToPosition(ConverterSystem system, Int32 identifier, int position0_1Grade)
        {
            // Writes the target into subindex 0x00 of the target-position object of the drive at
            // that node. The method returns true whether or not a write happened, including for a
            // converter that is not CANopen.
            CANOpenConverter canConverter = GetConverter(system) as CANOpenConverter;
            if (canConverter != null)
            {
                SDOTable canTable = canConverter[(byte)identifier].SDOList[_CANOPEN_SDO_INDEX_TARGET_POSITION];
                if (canTable != null)
                {
                    canTable.Write(0x00, position0_1Grade);
                }
            }
            return true;
        }

        /// <summary>
        /// Moves rotary or linear axes of device in speed mode.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="speedPlaceholder">Device will continously rotate/move in defined speed. In rotary mode: 0.1rpm each digit; in linear mode: 0.1mm/s each digit.</param>
        /// <returns>Returns true if operation was successful, false if problems occured.</returns>
        public static bool Rotate(SerialSystem system, string speedPlaceholder)
        {
            // Same fallback scheme as GoToPosition, with the Dr#0D#XL2 frame and the reply length
            // again taken from the first Dh#0D command. The speed is sent as text, so 150 means 15
            // rpm in rotary mode.
            SerialDrive serialDrive = GetSerialDrive(system);
            CommandTable goToRotatingCommand = serialDrive.CommandsList.Where(cmd => cmd.Command.StartsWith("Dr#0D#XL2[$") && cmd.Placeholders.Length == 1).FirstOrDefault();
            if (goToRotatingCommand == null)
            {
                goToRotatingCommand = serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.StartsWith("Dh#0D"));
                serialDrive.Send("Dr#0D#XL2[" + speedPlaceholder + "]#CK", (byte)goToRotatingCommand.ByteSize);
                return true;
            }
            return goToRotatingCommand.Send(speedPlaceholder);
        }
        /// <summary>
        /// Moves rotary or linear axes of device in speed mode.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="speed01Rpm">Device will continously rotate/move in defined speed. In rotary mode: 0.1rpm each digit; in linear mode: 0.1mm/s each digit.</param>
        /// <returns>Returns true if operation was successful, false if problems occured.</returns>
        public static bool Rotate(ConverterSystem system, Int32 identifier, int speed01Rpm)
        {
            // Writes the speed into TARGET_SPEED of the motor control object in 0.1 rpm steps, so
            // 150 requests 15 rpm. Returns true whether or not a write happened.
            CANOpenConverter canConverter = GetConverter(system) as CANOpenConverter;
            if (canConverter != null)
            {
                SDOTable canTable = canConverter[(byte)identifier].SDOList[_CANOPEN_SDO_INDEX_MOTOR_CONTROL];
                if (canTable != null)
                {
                    canTable.Write(_CANOPEN_SUBINDEX_MOTOR_CONTROL_TARGET_SPEED, speed01Rpm);
                }
            }
            return true;
        }

        /// <summary>
        /// Homes device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="inputPlaceholder">Input to use as homing trigger.</param>
        /// <param name="timeoutPlaceholder">Timeout until homing will quit.</param>
        /// <param name="directionSpeedPlaceholder">Direction and speed of rotary or monolinear stage. Positive integers will set direction clockwise, negative integers will set direction to counter clockwise. In rotary mode: 0.1rpm each digit; in linear mode: 1mm/s each digit.</param>
        /// <returns>Returns true if operation was successful, false if problems occured.</returns>
        public static bool DoHoming(SerialSystem system, string inputPlaceholder, string timeoutPlaceholder, string directionSpeedPlaceholder)
        {
            // The three placeholders come in the order input, timeout, direction-and-speed, and
            // the hand-built fallback frame places them in the same order. That frame also borrows
            // its reply length from the first Dh#0D command and returns true unchecked.
            SerialDrive serialDrive = GetSerialDrive(system);
            CommandTable homingCommand = serialDrive.CommandsList.Where(cmd => cmd.Command.StartsWith("Dh#0D#XL1[$") && cmd.Placeholders.Length == 3).FirstOrDefault();
            if (homingCommand == null)
            {
                homingCommand = serialDrive.CommandsList.FirstOrDefault(cmd => cmd.Command.StartsWith("Dh#0D"));
                serialDrive.Send("Dh#0D#XL1[" + inputPlaceholder + "]#XL2[" + timeoutPlaceholder + "]#XL1[" + directionSpeedPlaceholder + "]#CK", (byte)homingCommand.ByteSize);
                return true;
            }
            return homingCommand.Send(inputPlaceholder, timeoutPlaceholder, directionSpeedPlaceholder);
        }
        /// <summary>
        /// Homes device.
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <param name="mode">Input to use as homing trigger.</param>
        /// <param name="timeout">Timeout until homing will quit.</param>
        /// <param name="directionSpeed">Direction and speed of rotary or monolinear stage. Positive integers will set direction clockwise, negative integers will set direction to counter clockwise. In rotary mode: 0.1rpm each digit; in linear mode: 1mm/s each digit.</param>
        /// <returns>Returns true if operation was successful, false if problems occured.</returns>
        public static bool DoHoming(ConverterSystem system, Int32 identifier, int mode, uint timeout, int directionSpeed)
        {
            // Writes timeout, then speed, then mode, with a 50 ms pause between writes, so mode
            // arrives last after its settings are in place. The uint timeout is cast to int, so
            // values above int.MaxValue become negative.
            CANOpenConverter canConverter = GetConverter(system) as CANOpenConverter;
            if (canConverter != null)
            {
                SDOTable canTable = canConverter[(byte)identifier].SDOList[_CANOPEN_SDO_INDEX_HOMING_CONTROL];
                if (canTable != null)
                {
                    canTable.Write(_CANOPEN_SUBINDEX_HOMING_CONTROL_TIMEOUT, (int)timeout);
                    Task.Delay(50).Wait();
                    canTable.Write(_CANOPEN_SUBINDEX_HOMING_CONTROL_SPEED, directionSpeed);
                    Task.Delay(50).Wait();
                    canTable.Write(_CANOPEN_SUBINDEX_HOMING_CONTROL_MODE, mode);
                }
            }
            return true;
        }

        /// <summary>
        /// Sets actual position of connected rotary actuation device 
        /// </summary>
        /// <param name="system">The selected <see cref="KMSystem"/>.</param>
        /// <returns>Returns true if operation was successful, false if problems occured.</returns>
        public static bool SetActualPosAsHome(ConverterSystem system, Int32 identifier)
        {
            // Writes the SET_ACT_POS_AS_HOME command code as the value of subindex 0x00 of the
            // command-and-setting object, the same slot StoreDriveParameters(CANOpenSystem) uses
            // for its store code. Returns true whether or not a CANopen converter was found.
            CANOpenConverter canConverter = GetConverter(system) as CANOpenConverter;
            if (canConverter != null)
            {
                SDOTable canTable = canConverter[(byte)identifier].SDOList[_CANOPEN_SDO_INDEX_COMMAND_AND_SETTING];
                if (canTable != null)
                {
                    canTable.Write(0x00, _CANOPEN_COMMAND_AND_SETTING_CMD_SET_ACT_POS_AS_HOME);
                }
            }
            return true;
        }

        #endregion

        #endregion

        #endregion
    }
}
