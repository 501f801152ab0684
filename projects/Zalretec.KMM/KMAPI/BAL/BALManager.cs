/*
 * Finds and identifies drives and bus converters on serial ports, and loads the XML device
 * descriptions that decide which kind of device each port holds. SearchDevices opens a
 * SerialDriver on each port. CheckBusDefinition has HALManager read that driver's firmware, looks
 * up the article number in the device list, and lets the bus type in the linked description file
 * choose between a plain serial drive and a CANOpenConverter. GetXmlFile gets those files through
 * FileLoader into HALManager.StorePath and keeps each parsed root in a static cache, so later
 * lookups of the same file reuse it. The two flag properties are also set on HALManager, and
 * HALManager's log events are passed on through LogEvent.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.BAL.Enumerations;
using Zalretec.KMAPI.HAL;
using Zalretec.Loader;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Zalretec.KMAPI.BAL
{
    public static class BALManager
    {
        #region private fields

        private const string _RS232_IDENTIFY_STRING = "ID#0D";
        private const int _RS232_IDENTIFY_RESP_LENGTH = 9;
        private const string _READ_DEVICE_INFO_STRING = "RI#0D";

        /// <summary>
        /// Full location of the serial device list: the folder below plus the file name. It is
        /// built again on each access from the current download setting.
        /// </summary>
        private static string _RS232_DEVICE_LIST_XML_URL => _RS232_COM_XML_FILES_FOLDER_URL + _RS232_DEVICE_LIST_XML_NAME;
        private const string _RS232_DEVICE_LIST_XML_NAME = "DeviceList.xml";
        // download folder: setting KMM_BAL_DOWNLOAD_URL (environment variable, else appSettings entry), else the maker's server
        private static string _RS232_COM_XML_FILES_FOLDER_URL => Environment.GetEnvironmentVariable("KMM_BAL_DOWNLOAD_URL") ?? System.Configuration.ConfigurationManager.AppSettings["KMM_BAL_DOWNLOAD_URL"] ?? "https://devices.example/download/comwatchtool/updatedata/";

        internal static string _CANOPEN_DEVICE_LIST_XML_URL => _CANOPEN_COM_XML_FILES_FOLDER_URL + _CANOPEN_DEVICE_LIST_XML_NAME;
        internal const string _CANOPEN_DEVICE_LIST_XML_NAME = "DeviceListCanOpen.xml";
        /// <summary>
        /// The CANOpen files sit in a CANOpen subfolder of the serial folder, so both sets follow
        /// the same download setting.
        /// </summary>
        internal static string _CANOPEN_COM_XML_FILES_FOLDER_URL => _RS232_COM_XML_FILES_FOLDER_URL + "CANOpen/";
        #endregion private fields

        #region public properties

        /// <summary>
        /// The setter stores the value here and also sets HALManager.PreventDownloading. The getter
        /// returns only the local copy, which starts as false because the static constructor does
        /// not read it from HALManager. GetXmlFile passes this value to FileLoader.
        /// </summary>
        public static bool PreventDownloading
        {
            get { return _PreventDownloading; }
            set
            {
                _PreventDownloading = value;
                HALManager.PreventDownloading = value;
            }
        }

        /// <summary>
        /// Set on both layers like PreventDownloading, but its starting value is copied from
        /// HALManager in the static constructor. When true, SearchDevices skips a port that raises
        /// UnknownDeviceException instead of ending the whole search.
        /// </summary>
        public static bool SuppressUnknownDeviceExceptions
        {
            get { return _SuppressUnknownDeviceExceptions; }
            set
            {
                _SuppressUnknownDeviceExceptions = value;
                HALManager.SuppressUnknownDeviceExceptions = value;
            }
        }

        public static string[] AvailablePorts => HALManager.AvailablePorts;

        #endregion public properties

        #region Internal static constructor

        /// <summary>
        /// Runs before BALManager is first used. From then on, each HALManager log event is raised
        /// again on LogEvent with HALManager's own sender, so LogEvent subscribers receive messages
        /// from both layers.
        /// </summary>
        static BALManager()
        {
            _SuppressUnknownDeviceExceptions = HALManager.SuppressUnknownDeviceExceptions;

            // forward log events from halmanager
            HALManager.LogEvent += (object sender, LogEventArgs args) => LogEvent?.Invoke(sender, args);
        }

        #endregion Internal static constructor


        #region Internal methods

        /// <summary>
        /// Decides whether the device behind a communicator is a plain serial drive or a CANOpen
        /// converter, and throws KeyNotFoundException when the device list has no usable entry for
        /// its article number.
        /// </summary>
        private static BusDefinition CheckBusDefinition(SerialCommunicator serialCommunicator)
        {
            // try to identify the firmware and update the firmware information in the communicator
            HALManager.FirmwareIdentification(serialCommunicator);

            // get the device information
            var deviceInfo = GetSerialDeviceList().Elements().FirstOrDefault(x =>
            {
                // Entries without a SwCodeNbr attribute, or with a non-numeric one, never match.
                // The first entry whose number equals the firmware article number read by
                // HALManager is used.
                var attribute = x.Attribute("SwCodeNbr");
                return attribute != null && int.TryParse(attribute.Value, out int code) &&
                code == serialCommunicator.Firmware.ArticleNumber;
            });

            // test if the device contains canopen or canapplication
            if (deviceInfo != null)
            {
                // DescrFile names the description file of the device. An entry without it ends in
                // the KeyNotFoundException below, just like no entry at all.
                var attribute = deviceInfo.Attribute("DescrFile");

                if (attribute != null)
                {
                    var devXML = GetXmlFile(BALDocument.RS232ComXML, attribute.Value);

                    // The bus type is lowercased before the substring test, so for example
                    // "CANopen" gives CANOpen. Any other value, or a missing DeviceDef, BusConfig
                    // or Type, gives Serial.
                    if (((devXML.Element("DeviceDef")?.Element("BusConfig")?.Attribute("Type")?.Value?.ToLower()) ?? string.Empty).Contains("canopen"))
                        return BusDefinition.CANOpen;
                    else
                        return BusDefinition.Serial;
                }
            }

            throw new KeyNotFoundException(string.Format("Entry \"{0}\" in DeviceList.xml not found or invalid!",
                serialCommunicator.Firmware.ArticleNumber));
        }

        /// <summary>
        /// Each of these log helpers raises LogEvent with BALManager's type as sender and its own
        /// level. With no subscriber, the call does nothing.
        /// </summary>
        internal static void Verbose(string message, Exception exception = null) =>
        LogEvent?.Invoke(typeof(BALManager), new LogEventArgs(LogLevel.Verbose, message, exception));

        internal static void Debug(string message, Exception exception = null) =>
        LogEvent?.Invoke(typeof(BALManager), new LogEventArgs(LogLevel.Debug, message, exception));

        internal static void Information(string message, Exception exception = null) =>
        LogEvent?.Invoke(typeof(BALManager), new LogEventArgs(LogLevel.Information, message, exception));

        internal static void Warning(string message, Exception exception = null) =>
        LogEvent?.Invoke(typeof(BALManager), new LogEventArgs(LogLevel.Warning, message, exception));

        internal static void Error(string message, Exception exception = null) =>
        LogEvent?.Invoke(typeof(BALManager), new LogEventArgs(LogLevel.Error, message, exception));

        internal static void Fatal(string message, Exception exception = null) =>
        LogEvent?.Invoke(typeof(BALManager), new LogEventArgs(LogLevel.Fatal, message, exception));


        /// <summary>
        /// Methote zum laden eines Xml Files.
        /// </summary>
        /// <param name="document">Specifies the file to load.</param>
        /// <param name="name">Internal variable for the name of the deviceList.</param>
        /// <returns>return thr root element of the XElement vector</returns>
        /// <exception cref="FileNotFoundException">No file found.</exception>
        internal static XElement GetXmlFile(BALDocument document, string name = null)
        {
            // The file name is appended directly to HALManager.StorePath, with no separator added.
            string path = HALManager.StorePath;

            // The cache is checked before the name check below and is keyed by document kind and
            // name. The two device lists use a null name, so each has one entry.
            if (_LoadedDocuments.ContainsKey((document, name)))
            {
                Debug($"{document} already loaded from network.");
                return _LoadedDocuments[(document, name)];
            }

            // add filename to path and representive URL from File
            string URL;
            switch (document)
            {
                case BALDocument.RS232DeviceList:
                    path += _RS232_DEVICE_LIST_XML_NAME;
                    URL = _RS232_DEVICE_LIST_XML_URL;
                    break;
                case BALDocument.RS232ComXML:
                    // A description file needs a name; without one, nothing is loaded and null is
                    // returned.
                    if (name == null)
                        return null;
                    path += name;
                    URL = _RS232_COM_XML_FILES_FOLDER_URL + name;
                    break;
                case BALDocument.CANOpenDeviceList:
                    path += _CANOPEN_DEVICE_LIST_XML_NAME;
                    URL = _CANOPEN_DEVICE_LIST_XML_URL;
                    break;
                case BALDocument.CANOpenComXML:
                    if (name == null)
                        return null;
                    path += name;
                    URL = _CANOPEN_COM_XML_FILES_FOLDER_URL + name;
                    break;
                default:
                    // Reached only for a value outside the four BALDocument members handled above.
                    // The error is logged before it is thrown.
                    var e1 = new SystemException($"Invalid enumeration value {document} for {nameof(BALDocument)}!");
                    Error($"Invalid enumeration value {document} for {nameof(BALDocument)}!", e1);
                    throw e1;
            }

            // check if File is still availiable and if it is loadable
            if (FileLoader.LoadFile(path, URL, PreventDownloading) != Status.Error)
            {
                // Reached when FileLoader reports any status other than Error for this path and
                // URL. Downloading is governed by PreventDownloading.
                try
                {
                    string encodingString;
                    System.Text.Encoding encoding;

                    // read the encoding in the file if none is found use standart from the file
                    try
                    {
                        // If no encoding is declared, or GetEncoding rejects the name, the check
                        // below falls back to a plain StreamReader. That reader detects a byte
                        // order mark and otherwise reads UTF-8.
                        encodingString = FindXmlEncoding(path);
                        encoding = System.Text.Encoding.GetEncoding(encodingString);
                    }
                    catch (Exception)
                    {
                        encodingString = null;
                        encoding = null;
                    }

                    XElement loadedDocument;

                    // read xml with encoding 
                    using (var xmlReader = (encodingString != null) && (encoding != null) ? new StreamReader(path, encoding) : new StreamReader(path))
                    {
                        loadedDocument = XElement.Load(xmlReader);
                    }

                    // Only a successfully parsed file is cached, so after a parse failure the next
                    // call reads the file again.
                    _LoadedDocuments.Add((document, name), loadedDocument);
                }
                catch (XmlException e)
                {
                    // Parse errors are rethrown with the file name added. Other exceptions, such
                    // as I/O errors, pass through unchanged.
                    throw new XmlException("Error in parsing " + Path.GetFileName(path) + "!", e);
                }

                return _LoadedDocuments[(document, name)];
            }
            else
            {
                // FileLoader returned Error. The warning records the PreventDownloading setting,
                // and the caller gets FileNotFoundException carrying only the file name.
                Warning($"Can't load file {Path.GetFileName(path)}. {nameof(PreventDownloading)} is {PreventDownloading}.");
                throw new FileNotFoundException(Path.GetFileName(path) + " not available!");
            }
        }

        /// <summary>
        /// Returns the declared encoding, for example "ISO-8859-1" for &lt;?xml version="1.0"
        /// encoding="ISO-8859-1"?&gt;, or null if none appears before the first element. Reading
        /// stops at the first element, and with XmlResolver set to null no external resources are
        /// resolved.
        /// </summary>
        internal static string FindXmlEncoding(string path)
        {
            using (var reader = new XmlTextReader(path) { XmlResolver = null })
            {
                while (reader.Read())
                {
                    if ((reader.NodeType == XmlNodeType.XmlDeclaration) || (reader.NodeType == XmlNodeType.ProcessingInstruction))
                    {
                        while (reader.MoveToNextAttribute())
                        {
                            if (reader.Name == "encoding")
                                return reader.Value;
                        }
                    }
                    else if (reader.NodeType == XmlNodeType.Element)
                        break;
                }
            }
            return null;
        }


        /// <summary>
        /// Returns the DeviceList child of the serial device list's root. For this document
        /// GetXmlFile throws rather than returning null, and a file without that child yields null.
        /// </summary>
        internal static XElement GetSerialDeviceList()
        {
            var x = GetXmlFile(BALDocument.RS232DeviceList);

            if (x != null)
                return x.Element("DeviceList");
            else return null;
        }

        /// <summary>
        /// Identify the device and generate a converter object filling the object with the inofrmation from the HALmanager, alter the firmware information according to the device if not done earlier
        /// </summary>
        /// <param name="converter"></param>
        /// <param name="baseDrive"></param>
        internal static void Identify(Converter converter, SerialCommunicator baseDrive)
        {
            // A new Firmware object receives copies of the article number and version, so the
            // converter and the probing drive do not share one instance. SearchDevices calls this
            // after disposing baseDrive, and only these values, stored before that, are read from
            // it.
            converter.Firmware = new Firmware { ArticleNumber = baseDrive.Firmware.ArticleNumber, Version = baseDrive.Firmware.Version };
            HALManager.Identify(converter);
        }

        /// <summary>
        /// Builds a simulated device on a SimConnection that answers requests from the given byte
        /// map, then runs the same bus check as SearchDevices. For a CANOpen result the converter
        /// is built on the same connection object, and the probing driver is not disposed.
        /// </summary>
        internal static ISerialCommunicator SimulateDevice(Dictionary<List<byte>, Func<List<byte>>> responseDictionary)
        {
            var con = new SimConnection(responseDictionary);
            var drive = new SerialDriver(con);

            // identfy the bus system and accordingly identify and set port 
            switch (CheckBusDefinition(drive))
            {
                case BusDefinition.Serial:
                    HALManager.Identify(drive);
                    return drive;
                case BusDefinition.CANOpen:
                    var converter = new CANOpenConverter(con);
                    HALManager.Identify(converter);
                    return converter;
            }
            return null;
        }
        #endregion


        #region public methods

        /// <summary>
        /// Searches every port that HALManager currently reports.
        /// </summary>
        public static void SearchDevices(out List<ISerialDriver> serialDrives, out List<IConverter> converters)
        {
            SearchDevices(out serialDrives, out converters, HALManager.AvailablePorts);
        }

        /// <summary>
        /// Probes the ports in order and sorts the devices found into the two lists. Any failure
        /// other than a suppressed UnknownDeviceException disposes the current driver and every
        /// device found so far, then rethrows, so a search either finishes or leaves nothing open.
        /// </summary>
        public static void SearchDevices(out List<ISerialDriver> serialDrives, out List<IConverter> converters, params string[] ports)
        {
            Verbose("Start device search.");
            serialDrives = new List<ISerialDriver>();
            converters = new List<IConverter>();

            // go through every port in the availble ports and try connecting
            foreach (var port in ports)
            {
                // Each port gets its own probing driver, which CheckBusDefinition uses to read the
                // firmware.
                var newDrive = new SerialDriver(port);

                // identfy the bus system and accordingly identify and set port 
                try
                {
                    switch (CheckBusDefinition(newDrive))
                    {
                        case BusDefinition.Serial:
                            Verbose($"Serial device found on COM{newDrive.Identifier}.");
                            HALManager.Identify(newDrive);
                            serialDrives.Add(newDrive);
                            break;

                        case BusDefinition.CANOpen:
                            Verbose($"CANOpen device found on COM{newDrive.Identifier}.");
                            // The probing driver is disposed before a CANOpenConverter is created
                            // for the same port name. If identification fails, the converter is
                            // disposed first, and the outer handler then cleans up everything
                            // else.
                            newDrive.Dispose();
                            var converter = new CANOpenConverter(port);
                            try
                            {
                                Identify(converter, newDrive);
                            }
                            catch
                            {
                                converter.Dispose();
                                throw;
                            }
                            converters.Add(converter);
                            break;

                        default:
                            var e = new SystemException("Invalid bus type!");
                            Error("Invalid bus type!", e);
                            throw e;
                    }
                }
                // if found any of the exceptions bite and handle said exception
                catch (UnknownDeviceException e) when (SuppressUnknownDeviceExceptions)
                {
                    // The filter turns an unknown device into a skipped port only while
                    // SuppressUnknownDeviceExceptions is true. Otherwise the exception reaches the
                    // general handler below and ends the whole search.
                    newDrive.Dispose();
                    Information("Unknown device on port " + port + ".", e);
                }
                // if any execption happend close all devieces leave the function and pass the exception
                catch (Exception e)
                {
                    Error("Unexpected exception during device search!", e);

                    newDrive.Dispose();
                    // Devices from earlier ports are disposed too. The bare throw then rethrows
                    // the original exception with its stack trace.
                    foreach (var SerialDrive in serialDrives)
                    {
                        SerialDrive.Dispose();
                    }
                    foreach (var converter in converters)
                    {
                        converter.Dispose();
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Searches devices on all available ports beside the stated ones.
        /// </summary>
        /// <param name="serialDrives">Lists of found devices.</param>
        /// <param name="converters">Lists of found converters.</param>
        /// <param name="ports">List of ports to exclude.</param>
        /// <exception cref="UnknownDeviceException">Unknown device found.</exception>
        public static void SearchDevicesBesideStatedPorts(out List<ISerialDriver> serialDrives, out List<IConverter> converters, params string[] ports)
        {
            // Ports are excluded by exact string match. For example, with COM1, COM3 and COM4
            // available and COM3 given, only COM1 and COM4 are searched.
            SearchDevices(out serialDrives, out converters, AvailablePorts.Where(p => !ports.Contains(p)).ToArray());
        }

        public static List<ISerialDriver> SearchSerialDrives()
        {
            return SearchSerialDrives(AvailablePorts);
        }

        public static List<ISerialDriver> SearchSerialDrives(params string[] ports)
        {
            // This runs the full search, so converters are also opened and identified. They are
            // disposed on a background task that is not awaited, so the method returns before they
            // are closed, and exceptions from Dispose do not reach the caller.
            SearchDevices(out List<ISerialDriver> drives, out List<IConverter> converters, ports);

            // disposing the converters in own task since the main task is beeing blocking
            Task.Factory.StartNew(() =>
            {
                foreach (var converter in converters)
                {
                    converter.Dispose();
                }
            });

            return drives;
        }

        public static List<IConverter> SearchConverters()
        {
            return SearchConverters(AvailablePorts);
        }

        public static List<IConverter> SearchConverters(params string[] ports)
        {
            // Works like SearchSerialDrives the other way round: the drives are disposed in the
            // background and only the converters are returned.
            SearchDevices(out List<ISerialDriver> drives, out List<IConverter> converters, ports);

            // disposing the drives in own task since the main task is beeing blocking
            Task.Factory.StartNew(() =>
            {
                foreach (var drive in drives)
                {
                    drive.Dispose();
                }
            });

            return converters;
        }


        #endregion public methods


        #region private fields

        private static bool _PreventDownloading;
        private static bool _SuppressUnknownDeviceExceptions;

        /// <summary>
        /// Parsed root elements keyed by document kind and file name. This class only adds entries,
        /// so a document stays cached until the process ends.
        /// </summary>
        private static Dictionary<(BALDocument, string), XElement> _LoadedDocuments = new Dictionary<(BALDocument, string), XElement>();

        #endregion

        /// <summary>
        /// A plain delegate field rather than an event. It is raised by the log helpers above and
        /// by the forwarding set up in the static constructor.
        /// </summary>
        internal static LogEventHandler LogEvent;
    }
}
