/*
 * Identifies a CANopen device and loads its communication description into a CANOpenDriver.
 * Identify reads a packed firmware code and version over SDO, looks the article number up in the
 * device list XML, and passes the named description file to AssignCommunicationDescriptionFile.
 * That method runs a fixed sequence: file info, version-table selection, SDO tables, PDO tables,
 * settings, and finally identity completion from the freshly loaded 0x1018 SDO table. The selected
 * version table supplies the SdoNr, PdoNr and StgNr numbers that tell each reader which XML group
 * to load. The class keeps no state of its own; every result is written onto the driver.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Zalretec.Framework;
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KMAPI.BAL.Enumerations;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Model.SettingPoints;

#nullable enable
namespace Zalretec.KMAPI.BAL.CANOpen
{
    /// <summary>
    /// Every method is static and reads XML or the device, writing its results onto the
    /// CANOpenDriver passed in.
    /// </summary>
    internal static class CANOpenManager
    {
        #region FIELDS

        /// <summary>
        /// Element names of the groups in the communication description file; each group carries a
        /// number attribute (see below) that links it to the selected VerTable.
        /// </summary>
        internal const string XML_ELEMENT_SERVICEDATAOBJECTS = "ServiceDataObjects";
        internal const string XML_ELEMENT_SDOTABLE = "SDOTable";
        
        internal const string XML_ELEMENT_PROCESSDATAOBJECTS = "ProcessDataObjects";
        internal const string XML_ELEMENT_PDORXTABLE = "PdoRXTable";
        internal const string XML_ELEMENT_PDOTXTABLE = "PdoTXTable";
        
        internal const string XML_ELEMENT_SETTINGSDATA = "SettingsData";
        internal const string XML_ELEMENT_SETTINGSPOINT = "Setting";
        
        /// <summary>
        /// These attribute names appear both on a VerTable element and on the group elements:
        /// ReadVersionTable reads the numbers from the VerTable, and each reader picks the group
        /// whose attribute holds the same number.
        /// </summary>
        internal const string XML_ATTRIBUTE_SDO_NUMBER      = "SdoNr";
        internal const string XML_ATTRIBUTE_PDO_NUMBER      = "PdoNr";
        internal const string XML_ATTRIBUTE_SETTINGS_NUMBER = "StgNr";

        /// <summary>
        /// This object dictionary index is read twice: directly over SDO by FirmwareIdentification,
        /// and later from the loaded SDO table by CompleteIdentification.
        /// </summary>
        private const UInt16  _IDENTIFY_SDO_INDEX = 0x1018;
        /// <summary>
        /// Subindex 6 yields the packed article number and index, subindex 5 the packed firmware
        /// version; FirmwareIdentification shows the bit layout.
        /// </summary>
        private const Byte _FIRMWARE_NUMBER_SUBINDEX  = 0x6;
        private const Byte _FIRMWARE_VERSION_SUBINDEX = 0x5;

        #endregion

        #region METHODS

        /// <summary>
        /// Returns the DeviceList element of the device list document, or null when GetXmlFile
        /// returns null.
        /// </summary>
        private static XElement? GetCanOpenDeviceList()
        {
            return BALManager.GetXmlFile(BALDocument.CANOpenDeviceList)?.Element("DeviceList");
        }

        /// <summary>
        /// Reads two raw values over SDO and unpacks them into driver.Firmware; Identify calls it
        /// first because the device lookup and ReadVersionTable both depend on Firmware.
        /// </summary>
        private static void FirmwareIdentification(CANOpenDriver driver)
        {
            try
            {
                var firmwareCode = driver.ReadSDO(_IDENTIFY_SDO_INDEX, _FIRMWARE_NUMBER_SUBINDEX);
                var firmareVersion = driver.ReadSDO(_IDENTIFY_SDO_INDEX, _FIRMWARE_VERSION_SUBINDEX);

                // The code's upper bits are the article number and its low byte the index, e.g.
                // 0x00123405 gives ArticleNumber 0x1234 and ArticleIndex 0x05. The version packs
                // major in bits 12 to 15, minor in bits 8 to 11 and build in the low byte, e.g.
                // 0x1203 gives 1.2.3.
                driver.Firmware = new Firmware()
                {
                    ArticleNumber = (Int32) (firmwareCode >> 8),
                    ArticleIndex  = (Byte) firmwareCode,
                    Version = new Version((Int32) ((firmareVersion >> 0xC) & 0xF),
                                          (Int32) ((firmareVersion >> 8)   & 0xF),
                                          (Byte) firmareVersion)
                };
            }
            catch (Exception exception)
            {
                // Any failure in the two reads or the unpacking is reported as an unknown device,
                // with the driver identifier as message and the original exception as inner
                // exception.
                throw new UnknownDeviceException(driver.Identifier.ToString(), exception);
            }
        }

        /// <summary>
        /// Builds one SDOTable from an SDO element: each SubSDO child becomes a point keyed by its
        /// subindex, then the element's own attributes fill the table. When there are no SubSDO
        /// children the object is treated as a single value at subindex 0, and the element
        /// attributes describe that point instead.
        /// </summary>
        private static void ParseDataObject(out SDOTable sdoTable, XElement xSdoElement)
        {
            sdoTable = new SDOTable();
            // Set only when the element has no SubSDO children; it steers the element-attribute
            // loop further down.
            var noIndex = false;
            foreach (var subSdo in xSdoElement.Elements("SubSDO"))
            {
                var point = new SDOPoint();
                foreach (var attribute in subSdo.Attributes())
                {
                    // Attribute names are matched case-insensitively; unknown attributes are
                    // ignored.
                    switch (attribute.Name.LocalName.ToLower())
                    {
                        case "subindex":
                            // Only a lowercase "0x" prefix switches to hex: "0x1A" and "26" both
                            // give 26. Anything else goes to decimal Byte.Parse, which throws on
                            // non-numeric text or values above 255.
                            point.Index = attribute.Value.StartsWith("0x") ?
                                Byte.Parse(attribute.Value.Substring(2
                                                                    ), System.Globalization.NumberStyles.HexNumber
                                          ) :
                                Byte.Parse(attribute.Value
                                          );
                            break;
                        case "name":
                            point.Name = attribute.Value;
                            break;
                        case "type":
                            // An unknown type name aborts the whole parse with FormatException.
                            if (!Enum.TryParse(attribute.Value, out DataType dataType))
                                throw new FormatException("Can't parse size of SDOTable! was \"" +
                                                          attribute.Value +
                                                          "\""
                                                         );
                            point.Type = dataType;
                            break;
                        case "access":
                            // Only "ro" and "rw" (any case) set Access; other values leave it at
                            // its default.
                            if (attribute.Value.ToLower() == "ro")
                                point.Access = AccessType.ReadOnly;
                            else if (attribute.Value.ToLower() == "rw")
                                point.Access = AccessType.ReadWrite;

                            break;
                        case "description":
                            point.Description = attribute.Value;
                            break;
                        case "list":
                            point.List = new Dictionary<Int32, String>();
                            // The format is "key:text" pairs separated by ';', e.g. "0:Off;1:On"
                            // gives {0:"Off", 1:"On"}. Pairs without ':' are skipped, for "2:a:b"
                            // the text is "a", and a repeated key makes Dictionary.Add throw.
                            var splits = attribute.Value.Split(new[]
                                                               {
                                                                   ';'
                                                               }
                                                              );
                            for (var i = 0; i < splits.Length; i++)
                            {
                                var split = splits[i];
                                if (!split.Contains(':'))
                                    continue;
                                point.List.Add(Int32.Parse(split.Split(':')[0]), split.Split(':')[1]);
                            }
                            break;
                        case "kmmtag":
                            // An unrecognised tag leaves KMMTag null instead of failing.
                            point.KMMTag = Enum.TryParse(attribute.Value, out KMMTag tag) ? tag : null;
                            break;
                        case "factor":
                            // Invariant culture makes "0.1" read as one tenth whatever the machine
                            // locale; an unparseable factor leaves Factor unchanged.
                            if (float.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float factor))
                                point.Factor = factor;
                            break;
                        case "unit":
                            point.Unit = attribute.Value;
                            break;
                    }
                }
                // SDOTable.Add refuses a second point with the same subindex, so a duplicate
                // SubSDO is dropped silently and the first one wins.
                sdoTable.Add(point);
            }

            // This must run before the element-attribute loop, which uses noIndex to decide
            // whether type, access, list, kmmtag and description go to the single point, are
            // ignored, or go to the table.
            if (sdoTable.Count == 0)
            {
                noIndex = true;
                // Example: an element with index 0x2000 and no SubSDO children yields a table with
                // one point at subindex 0 carrying the element's name, type, access, description,
                // list and kmmtag.
                sdoTable.Add(new SDOPoint
                             {
                                 Index = 0x00
                             }
                            );
            }
           
            foreach (var attribute in xSdoElement.Attributes())
            {
                switch (attribute.Name.LocalName.ToLower())
                {
                    case "index":
                        // Without an index attribute the table keeps Index 0;
                        // ReadServiceDataObjects uses this value as the dictionary key.
                        sdoTable.Index = attribute.Value.StartsWith("0x") ?
                            UInt16.Parse(attribute.Value.Substring(2
                                                                  ), System.Globalization.NumberStyles.HexNumber
                                        ) :
                            UInt16.Parse(attribute.Value
                                        );
                        break;
                    case "name":
                        sdoTable.Name = attribute.Value;
                        // The name always goes to the table and, for a single-value object, also
                        // to its point.
                        if (noIndex)
                            sdoTable[0].Name = attribute.Value;
                        break;
                    case "type":
                        // With SubSDO children the element-level type, access, list and kmmtag are
                        // ignored, since those belong to the children.
                        if (!noIndex)
                            break;
                        if (!Enum.TryParse(attribute.Value, out DataType dataType))
                            throw new FormatException("Can't parse size of SDOTable! was \"" +
                                                      attribute.Value +
                                                      "\""
                                                     );
                        sdoTable[0].Type = dataType;
                        break;
                    case "access":
                        if (!noIndex)
                            break;
                        if (attribute.Value.ToLower() == "ro")
                            sdoTable[0].Access = AccessType.ReadOnly;
                        else if (attribute.Value.ToLower() == "rw")
                            sdoTable[0].Access = AccessType.ReadWrite;

                        break;
                    case "description":
                        // The description goes either to the point or to the table, never to both.
                        if (noIndex)
                            sdoTable[0].Description = attribute.Value;
                        else
                            sdoTable.Description = attribute.Value;
                        break;
                    case "list":
                        if (!noIndex)
                            break;
                        sdoTable[0].List = new Dictionary<Int32, String>();
                        var splits = attribute.Value.Split(new[]
                                                           {
                                                               ';'
                                                           }
                                                          );
                        for (var i = 0; i < splits.Length; i++)
                        {
                            var split = splits[i];
                            if (!split.Contains(':'))
                                continue;
                            sdoTable[0].List.Add(Int32.Parse(split.Split(':')[0]), split.Split(':')[1]);
                        }
                        break;
                    case "kmmtag":
                        // Only a single-value object takes kmmtag from the element; an unknown tag
                        // gives null.
                        if (noIndex)
                            sdoTable[0].KMMTag = Enum.TryParse(attribute.Value, out KMMTag tag) ? tag : null;
                        break;
                }
            }
        }

        private static void ParseDataObject(out PDORXTable doTable, XElement xDo)
        {
            doTable = new PDORXTable();
        }
        private static void ParseDataObject(out PDOTXTable doTable, XElement xDo)
        {
            doTable = new PDOTXTable();

        }

        /// <summary>
        /// Builds a SettingPoint from a Setting element in two passes. The first finds the type and
        /// picks the subclass, and the second fills properties, so type-specific attributes such as
        /// factor or list work whatever the attribute order.
        /// </summary>
        internal static SettingPoint ParseSetting(XElement xSetting)
        {
            SettingPoint point = null!;

            // Stops at the first type attribute that parses as a DataType; type attributes that
            // fail to parse are skipped. The element needs such an attribute, because point is
            // only assigned in this loop.
            foreach (var attribute in xSetting.Attributes())
            {
                if (attribute.Name.LocalName.ToLower() != "type" ||
                    !Enum.TryParse(attribute.Value, out DataType result))
                {
                    continue;
                }

                switch (result)
                {
                    case DataType.Int8:
                    case DataType.UInt8:
                    case DataType.Int16:
                    case DataType.UInt16:
                    case DataType.Int32:
                    case DataType.UInt32:

                        // All six integer types share NumericSettingPoint; DataType records which
                        // one.
                        point = new NumericSettingPoint
                                {
                                    DataType = result
                                };
                        break;
                    case DataType.Enum:
                        point = new EnumSettingPoint
                                {
                                    DataType = result
                                };
                        break;
                    case DataType.Bitfield8:
                    case DataType.Bitfield16:
                    case DataType.Bitfield32:
                        point = new BitfieldSettingPoint
                                {
                                    DataType = result
                                };
                        break;
                    // Any parseable DataType other than the integer, Enum and Bitfield kinds
                    // listed above throws ApplicationException.
                    default:
                        throw new ApplicationException(String.Format("{0} is an invalid type for a setting point!", result));
                }
                break;
            }

            foreach (var attribute in xSetting.Attributes())
            {
                switch (attribute.Name.LocalName.ToLower())
                {
                    case "name":
                        point.Name = attribute.Value;
                        break;
                    case "index":
                        // Parsed as UInt16 and then widened, so indexes are limited to 0..0xFFFF;
                        // "0x2001" gives 8193.
                        point.Index = (Int32)(attribute.Value.StartsWith("0x") ?
                               UInt16.Parse(attribute.Value.Substring(2),
                                            System.Globalization.NumberStyles.HexNumber
                               ) :
                               UInt16.Parse(attribute.Value));
                        break;
                    case "subindex":
                        // Same hex or decimal rule as index, limited to 0..255.
                        point.SubIndex = attribute.Value.StartsWith("0x") ?
                            Byte.Parse(attribute.Value.Substring(2), System.Globalization.NumberStyles.HexNumber) :
                            Byte.Parse(attribute.Value);
                        break;
                    case "factorycolumn":
                        point.FactorySettingColumn = attribute.Value;
                        break;
                    case "unit":
                        point.Unit = attribute.Value;
                        break;
                    case "reset":
                        // Only "yes" or "y" (any case) mean true; any other value, including
                        // "true", gives false.
                        point.NeedsReset = attribute.Value.ToLower() == "yes" ||
                                           attribute.Value.ToLower() == "y";
                        break;
                    case "factor":
                        // factor, digits and formula apply only to numeric points and are ignored
                        // on other kinds; factor uses invariant culture like the SDO parser.
                        if (!(  point is NumericSettingPoint numericSetting &&
                              float.TryParse(attribute.Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float factor)
                           ))
                            break;
                        numericSetting.Factor = factor;
                        break;
                    case "digits":
                        // digits is read as a decimal byte; an unparseable value leaves Digits
                        // unchanged.
                        if (!(  point is NumericSettingPoint numericSetting2 &&
                              Byte.TryParse(attribute.Value, out Byte digits)
                           ))
                            break;
                        numericSetting2.Digits = digits;
                        break;
                    case "formula":
                        if (!(point is NumericSettingPoint numericSetting3))
                            break;
                        numericSetting3.Formula = attribute.Value;
                        break;
                    case "access":
                        // The value is compared with the descriptions of the enum values. Only
                        // read-write and write-only are recognised; anything else leaves Access at
                        // its default.
                        if (attribute.Value.ToLower() == AccessType.ReadWrite.GetDescription().ToLower())
                        {
                            point.Access = AccessType.ReadWrite;
                        }
                        else if (attribute.Value.ToLower() == AccessType.WriteOnly.GetDescription().ToLower())
                        {
                            point.Access = AccessType.WriteOnly;
                        }
                        break;
                    case "list":
                        // For enum points the pairs have UInt32 keys, e.g. "0:Off;1:On". Entries
                        // that do not split into exactly two parts or whose key is not numeric are
                        // skipped.
                        if (point is EnumSettingPoint listSetting)
                        {
                            var splits = attribute.Value.Split(';');
                            for (var i = 0; i < splits.Length; i++)
                            {
                                var split = splits[i];
                                if (split.Split(':').Length == 2 &&
                                    UInt32.TryParse(split.Split(':')
                                                         .First(), out var key))
                                {
                                    listSetting.ListValues.Add(key,
                                                               split.Split(':')
                                                                    .Last());
                                }
                            }
                            break;
                        }
                        // Bitfield points take the same pair format with Byte keys into
                        // FlagsDictionary; all other point kinds ignore list.
                        if (!(point is BitfieldSettingPoint bitfieldSetting))
                            break;
                        var flagSplits = attribute.Value.Split(';');
                        for (var i = 0; i < flagSplits.Length; i++)
                        {
                            var split = flagSplits[i];
                            if (split.Split(':').Length != 2 ||
                                !Byte.TryParse(split.Split(':')
                                                  .First(), out var key))
                                continue;
                            bitfieldSetting.FlagsDictionary.Add(key,
                                                                split.Split(':')
                                                                     .Last());
                        }
                        break;
                    case "kmmtag":
                        point.KMMTag = Enum.TryParse(attribute.Value, out KMMTag tag) ? tag : null;
                        break;
                }
            }

            return point;
        }

        #endregion

        #region METHODS - PRIVATE

        /// <summary>
        /// Reads information from comXML for <paramref name="driver"/> located in the
        /// element with name &lt;FileInfo/&gt;.
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="xCanOpen"></param>
        private static void ReadFileInfo(CANOpenDriver driver, XElement xCanOpen)
        {
            BALManager.Debug(String.Format("Read element <{0}/> from comXML for {1}", "FileInfo", driver), null);

            var fileInfo = xCanOpen.Element("FileInfo");
            // Requires a FileInfo element with a Device child. Its text becomes the driver's
            // ArticleDesignation, separate from Firmware.ArticleDesignation set in Identify.
            driver.ArticleDesignation = fileInfo.Element("Device").Value;
        }

        /// <summary>
        /// Given <paramref name="xCanOpen"/>, returno the corresponding version information,
        /// accounting for available firmware revisions and the detected one in <paramref name="driver"/>.
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="xCanOpen"></param>
        /// <returns></returns>
        private static VersionTable ReadVersionTable(CANOpenDriver driver, XElement xCanOpen)
        {
            BALManager.Debug(String.Format("Read element <{0}/> from comXML for {1}", "VersionCNTRL", driver), null);

            // Stays null until a VerTable qualifies.
            var versionTable = (XElement) null!;
            // Cleared first so a repeated identification rebuilds the list of flashable versions
            // instead of adding to it.
            driver.Firmware.AvailableFWVersions.Clear();
            foreach (var tableElement in xCanOpen.Element("VersionCNTRL")
                                                   .Elements("VerTable"))
            {
                // VersionHex is hex text decoded like the device version: "1203" gives 0x1203 and
                // version 1.2.3.
                var version = Convert.ToInt32(tableElement.Attribute("VersionHex").Value, 16);
                var firmware = new Version((version & 0xF000) >> 12, (version & 0xF00) >> 8, (version & 0xFF));
                var fileAttribute = tableElement.Attribute("SourceFWFile");
                
                // A VerTable names a flashable firmware file only when SourceFWFile is present,
                // non-empty and not "na" (any case).
                if (fileAttribute is not null && 
                    !string.IsNullOrEmpty(fileAttribute.Value) && 
                    fileAttribute.Value.ToLower() != "na")
                {
                    driver.Firmware.AvailableFWVersions.Add(firmware, fileAttribute.Value);
                }

                // Every table at or below the detected version overwrites the previous choice, so
                // the last qualifying one in document order wins. Example: detected 1.2.3 with
                // tables 1.0.0, 1.2.0 and 2.0.0 in that order selects 1.2.0.
                if (firmware <= driver.Firmware.Version)
                {
                    versionTable = tableElement;
                }
            }

            // No table at or below the detected version means the device firmware is older than
            // every described version.
            if (versionTable == null)
            {
                throw new VersionNotFoundException(
                    $"Firmware version {driver.Firmware.Version} of firmware {driver.Firmware.ArticleNumber} is not supported!");
            }

            // A missing Bootloader attribute gives an empty file name rather than null.
            driver.Bootloader = new Bootloader()
            {
                FileName = versionTable.Attribute("Bootloader")?.Value ?? string.Empty
            };

            // Each number may be null; a reader whose number is null logs a warning and loads
            // nothing.
            return new VersionTable
                             {
                                 SdoNr = HALManager.ConvertValueAttribute(versionTable, XML_ATTRIBUTE_SDO_NUMBER),
                                 PdoNr = HALManager.ConvertValueAttribute(versionTable, XML_ATTRIBUTE_PDO_NUMBER),
                                 StgNr = HALManager.ConvertValueAttribute(versionTable, XML_ATTRIBUTE_SETTINGS_NUMBER)
                             };
        }
        
        /// <summary>
        /// Reads and assigns SDOs from com xml file for <paramref name="driver"/>. Depends on
        /// <paramref name="xCanOpen"/> and <paramref name="table"/> for correct data entries.
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="xCanOpen"></param>
        /// <param name="table"></param>
        private static void ReadServiceDataObjects(CANOpenDriver driver, XElement xCanOpen, VersionTable table)
        {
            if (table.SdoNr != null)
            {
                BALManager.Debug(String.Format("Read element <{0}/> from comXML for {1}", XML_ELEMENT_SDOTABLE, driver),
                                 null);
                
                // Picks the first SDOTable group whose SdoNr attribute parses and equals the
                // selected number. If none matches, nothing is loaded and nothing is logged.
                var xSDOTables = xCanOpen.Element(XML_ELEMENT_SERVICEDATAOBJECTS)
                                         .Elements(XML_ELEMENT_SDOTABLE)
                                         .FirstOrDefault(element =>
                                                             int.TryParse(
                                                                     element.Attribute(XML_ATTRIBUTE_SDO_NUMBER)
                                                                        .Value,
                                                                     out var result)   &&
                                                             result   == table.SdoNr);
                if (xSDOTables != null)
                {
                    // Every child element is parsed as an SDO, whatever its name.
                    foreach (var xDo in xSDOTables.Elements())
                    {
                        ParseDataObject(out SDOTable sdoTable, xDo);   
                        
                        // Points added during parsing got no read or write functions because the
                        // table had none yet; AssignDrive binds the table and all of its current
                        // points to the driver.
                        sdoTable.AssignDrive(driver);
                        // Keyed by the object dictionary index, which is how
                        // CompleteIdentification finds 0x1018.
                        driver.SDODictionary.Add(sdoTable.Index, sdoTable);
                    }
                }
            }
            else
            {
                BALManager.Warning(
                                   String.Format("No valid {0} for {1} in comXML!", XML_ATTRIBUTE_SDO_NUMBER, driver),
                                   null);
            }
        }

        /// <summary>
        /// Reads and assigns PDOs data from com xml file for <paramref name="driver"/>. Depends on
        /// <paramref name="xCanOpen"/> and <paramref name="table"/> for correct data entries.
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="xCanOpen"></param>
        /// <param name="table"></param>
        private static void ReadProcessDataObjects(CANOpenDriver driver, XElement xCanOpen, VersionTable table)
        {
             if (table.PdoNr != null)
            {
                // Uses the same matching rule as for SDOs, applied separately to the RX and TX
                // groups with the same PdoNr. A missing RX group is logged and the TX group is
                // still read.
                var xPdoRxTables = xCanOpen.Element(XML_ELEMENT_PROCESSDATAOBJECTS)
                                           .Elements(XML_ELEMENT_PDORXTABLE)
                                           .FirstOrDefault(element =>
                                                               int.TryParse(element.Attribute(XML_ATTRIBUTE_PDO_NUMBER)
                                                                                .Value,
                                                                            out var result) &&
                                                               result == table.PdoNr);
                if (xPdoRxTables != null)
                {
                    BALManager.Debug(
                                     String.Format("Read element <{0}/> from comXML for {1}", XML_ELEMENT_PDORXTABLE,
                                                   driver), null);
                    foreach (var xDo in xPdoRxTables.Elements())
                    {
                        ParseDataObject(out PDORXTable pdoRxTable, xDo);
                        pdoRxTable.AssignDrive(driver);
                        // Keys are insertion positions 0, 1, 2 and so on, not PDO numbers.
                        driver.PDORXDictionary.Add(driver.PDORXDictionary.Count, pdoRxTable);
                    }
                }
                else
                {
                    BALManager.Information(
                                           String.Format("No {0}s found for for {1}", XML_ELEMENT_PDORXTABLE,
                                                         driver), null);
                }

                var xPdoTxTables = xCanOpen.Element(XML_ELEMENT_PROCESSDATAOBJECTS)
                                           .Elements(XML_ELEMENT_PDOTXTABLE)
                                           .FirstOrDefault(element =>
                                                               int.TryParse(element.Attribute(XML_ATTRIBUTE_PDO_NUMBER)
                                                                                .Value,
                                                                            out var result) &&
                                                               result == table.PdoNr);
                if (xPdoTxTables != null)
                {
                    BALManager.Debug(
                                     String.Format("Read element <{0}/> from comXML for {1}", XML_ELEMENT_PDOTXTABLE,
                                                   driver),
                                     null);
                    foreach (var xDo in xPdoTxTables.Elements())
                    {
                        ParseDataObject(out PDOTXTable pdoTxTable, xDo);
                        pdoTxTable.AssignDrive(driver);
                        driver.PDOTXDictionary.Add(driver.PDOTXDictionary.Count, pdoTxTable);
                    }
                }
                else
                {
                    BALManager.Information(
                                           String.Format("No {0}s found for for {1}", XML_ELEMENT_PDOTXTABLE,
                                                         driver),
                                           null);
                    return;
                }
            }
            else
            {
                BALManager.Warning(
                                   String.Format("No valid {0} for {1} in comXML!", XML_ATTRIBUTE_PDO_NUMBER, driver),
                                   null);
            }
        }

        /// <summary>
        /// Reads and assigns Settings from com xml file for <paramref name="canOpenDriver"/>.
        /// Depends on <paramref name="xCanOpen"/> and <paramref name="versionTable"/> for correct data entries.
        /// </summary>
        /// <param name="canOpenDriver"></param>
        /// <param name="xCanOpen"></param>
        /// <param name="versionTable"></param>
        private static void ReadSettingsData(CANOpenDriver   canOpenDriver, XElement xCanOpen,
                                             VersionTable versionTable)
        {
            if (versionTable.StgNr != null)
            {
                BALManager.Debug(
                                 String.Format("Read element <{0}/> from comXML for {1}", XML_ELEMENT_SETTINGSDATA,
                                               canOpenDriver), null);
                // Unlike the SDO and PDO lookups this uses int.Parse, so any SettingsData element
                // with a missing or non-numeric StgNr throws. Every matching group is read, not
                // just the first.
                foreach (var settingsDataElement in xCanOpen.Elements(XML_ELEMENT_SETTINGSDATA)
                                                            .Where(node => int.Parse(
                                                                       node.Attribute(XML_ATTRIBUTE_SETTINGS_NUMBER)
                                                                           .Value) == versionTable.StgNr))
                {
                    foreach (var xSetting in settingsDataElement.Elements(XML_ELEMENT_SETTINGSPOINT))
                    {
                        var point = ParseSetting(xSetting);
                        // The key is (index, subindex), with a missing subindex stored as 0.
                        canOpenDriver._Settings._SettingPointsDictionary.Add(new Tuple<Int32, Int32>(
                            point.Index,
                            point.SubIndex.GetValueOrDefault()), point);
                    }
                }

                // Called once, after all points are in the dictionary.
                canOpenDriver._Settings.AssignConnection(canOpenDriver);
            }
            else
            {
                BALManager.Warning(
                                   String.Format("No valid {0} for {1} in comXML!", XML_ATTRIBUTE_SETTINGS_NUMBER,
                                                 canOpenDriver), null);
            }
        }

        /// <summary>
        ///     Completes the identification of the device. Called after communication description has been loaded into
        ///     <paramref name="driver" />.
        /// </summary>
        /// <param name="driver">Driver</param>
        /// <exception cref="DataMisalignedException">Firmware number could not be inferred.</exception>
        /// <exception cref="IOException">Object dictionary not complete.</exception>
        private static void CompleteIdentification(CANOpenDriver driver)
        {
            BALManager.Debug(String.Format("Complete identification of {0}", driver), null);

            // Check whether SDODictionary has SDO table 1018... If so, update the values and assign proper firmware number.
            if (driver.SDODictionary.TryGetValue(_IDENTIFY_SDO_INDEX, out var identity) && identity is SDOTable table)
            {
                // Refreshes every point through Update before the values below are read.
                table.ForEach(s => s.Update());
                try
                {
                    // Subindex 2 is split like the firmware code: 0x00123405 gives ArticleNumber
                    // 0x1234 and ArticleIndex 0x05, and subindex 4 is the serial number. These set
                    // the driver's own properties, not driver.Firmware.
                    driver.ArticleNumber = (Int32) (table[0x2].Value >> 0x8);
                    driver.ArticleIndex  = (Byte) table[0x2].Value;

                    driver.SerialNumber = (UInt32) table[0x4].Value;
                }
                catch (Exception exception)
                {
                    // A missing subindex 2 or 4, which makes the table indexer throw
                    // KeyNotFoundException, or any other failure in the block is wrapped here.
                    throw new DataMisalignedException("Data of SDO 0x1018 invalid!", exception);
                }
            }
            else
            {
                // Logged as an error and then thrown, so the same exception object appears in the
                // log and reaches the caller.
                var missingIdentityException = new IOException("SDO 0x1018 not available!");
                BALManager.Error(String.Format("SDO 0x1018 not found for {0}", driver), missingIdentityException);
                throw missingIdentityException;
            }
        }

        /// <summary>
        /// Reads the contents com xml file <paramref name="canOpenComFile"/> and assign
        /// them to the <paramref name="driver"/>.
        /// </summary>
        /// <param name="driver"></param>
        /// <param name="canOpenComFile"></param>
        private static void AssignCommunicationDescriptionFile(CANOpenDriver driver, String canOpenComFile)
        {
            // The order is required. ReadVersionTable needs driver.Firmware from
            // FirmwareIdentification and yields the numbers the three readers use, and
            // CompleteIdentification needs the SDO table loaded by ReadServiceDataObjects.
            var xCanOpen = BALManager.GetXmlFile(BALDocument.CANOpenComXML, canOpenComFile);
            ReadFileInfo(driver, xCanOpen);
            var table = ReadVersionTable(driver, xCanOpen);
            ReadServiceDataObjects(driver, xCanOpen, table);
            ReadProcessDataObjects(driver, xCanOpen, table);
            ReadSettingsData(driver, xCanOpen, table);
            CompleteIdentification(driver);
        }

        #endregion

        #region SUPPORT - INFRASTRUCTURE

        /// <summary>
        ///     Reads <see cref="HAL.Firmware.ArticleNumber" /> and <see cref="HAL.Communicator.SerialNumber" />.
        /// </summary>
        /// <param name="driver">Driver</param>
        /// <exception cref="Exception"><paramref name="driver" /> not identified.</exception>
        internal static void Identify(CANOpenDriver driver)
        {
            // read firmware and map to communication description
            FirmwareIdentification(driver);
            // Matches the first DeviceList child whose SwCodeNbr parses as decimal and equals the
            // firmware article number, e.g. SwCodeNbr "4660" matches article number 0x1234.
            var deviceList = GetCanOpenDeviceList();

            var deviceEntry = deviceList.Elements().FirstOrDefault(x =>
                                                                   {
                                                                       var attr = x.Attribute("SwCodeNbr");

                                                                       return attr != null &&
                                                                              Int32.TryParse(attr.Value, out var nbr) &&
                                                                              nbr == driver.Firmware.ArticleNumber;
                                                                   });

            if (deviceEntry != null)
            {
                var attribute = deviceEntry.Attribute("DescrFile");
                if (attribute != null)
                {
                    var comfile = attribute.Value;
                    // The description file name without its extension becomes the designation,
                    // e.g. "Drive.xml" gives "Drive".
                    driver.Firmware.ArticleDesignation = Path.GetFileNameWithoutExtension(comfile);
                    AssignCommunicationDescriptionFile(driver, comfile);
                    // Success returns here; a missing entry and an entry without DescrFile both
                    // fall through to the error below.
                    return;
                }
            }

            // no suitable device and com description found: error handling
            var deviceNotFound = new KeyNotFoundException(
                                                          $"Entry \"{driver.Firmware.ArticleNumber}\" in DeviceListCanOpen.xml not found or invalid!");
            // Logged and then thrown, as in the missing 0x1018 case.
            BALManager.Error(
                             $"Entry \"{driver.Firmware.ArticleNumber}\" in DeviceListCanOpen.xml not found or invalid!",
                             deviceNotFound);
            throw deviceNotFound;
        }

        #endregion
    }
}
