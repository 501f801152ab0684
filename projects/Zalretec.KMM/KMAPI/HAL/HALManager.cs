/*
 * Finds devices on serial ports, identifies them, and builds each device's model from XML
 * description files. SearchDevices creates a SerialCommunicator for each port and calls Identify.
 * Identify reads the firmware article number and version over the port, looks that number up in
 * the device list, and passes the named description file to AssignCommunicationDescriptionFile.
 * That method fills the communicator's tracking, online, event, command and settings tables,
 * choosing the sets that match the firmware version. Parsed XML documents are kept for the whole
 * process in one static cache, keyed by document kind and file name. Log messages go out through
 * the LogEvent delegate.
 */
using Zalretec.Framework;
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.HAL.Enumerations;
using Zalretec.KMAPI.HAL.Model;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KMAPI.HAL.Model.Tables;
using Zalretec.Loader;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using DataType = Zalretec.KM.Framework.Enumerations.DataType;
using DataTable = Zalretec.KMAPI.HAL.Model.Tables.DataTable;

namespace Zalretec.KMAPI.HAL
{
	/// <summary>
	/// Manages the FORMULATOR(tm) HAL. Allows accessing devices, that can be controlled using Communication Description Files (comXML).
	/// </summary>
	public static class HALManager
	{
		/// <summary>
		/// Element names used to navigate a description file. The grouping elements hold several
		/// numbered sets, and only one set per kind is read for a given firmware.
		/// </summary>
		internal const string XML_ELEMENT_FILEINFO = "FileInfo";
		internal const string XML_ELEMENT_VERSION_TABLE = "VersionCNTRL";
		internal const string XML_ELEMENT_DIAGDATA = "DiagData";
		internal const string XML_ELEMENT_TRACKDATA = "TrackData";
		internal const string XML_ELEMENT_ONLINEDATA = "OnlineData";
		internal const string XML_ELEMENT_EVENTCOMMANDDATA = "EventCMDData";
		internal const string XML_ELEMENT_EVENTDATA = "EventData";
		internal const string XML_ELEMENT_CONTROLSDATA = "ControlsData";
		internal const string XML_ELEMENT_COMMANDDATA = "CommandData";
		internal const string XML_ELEMENT_SETTINGSDATA = "SettingsData";
		internal const string XML_ELEMENT_SETTINGSPOINT = "Setting";

		/// <summary>
		/// Attribute names carried by the version table entry. Their integer values choose which
		/// numbered set of each table kind applies to the detected firmware version.
		/// </summary>
		internal const string XML_ATTRIBUTE_IDT_NUMBER = "IdtNr";
		internal const string XML_ATTRIBUTE_IDD_NUMBER = "IddNr";
		internal const string XML_ATTRIBUTE_IDEVENT_NUMBER = "IdEveNr";
		internal const string XML_ATTRIBUTE_IDCOMMAND_NUMBER = "IdCmdNr";
		internal const string XML_ATTRIBUTE_SETTING_NUMBER = "StgNr";

		/// <summary>
		/// Cache of parsed documents, keyed by (kind, file name). The device list is stored under a
		/// null name. Nothing ever removes an entry, so each file is loaded and parsed at most once
		/// per process, and every caller gets the same XElement instance.
		/// </summary>
		private static Dictionary<(HALDocument, string), XElement> _LoadedDocuments = new Dictionary<(HALDocument, string), XElement>();
		/// <summary>
		/// Gets and sets if unknown device exceptions should be suppressed (no exceptions thrown if an unknown device is encountered).
		/// </summary>
		public static bool SuppressUnknownDeviceExceptions { get; set; } = true; //for usability wrappers
		/// <summary>
		/// Raised by the log wrappers below with typeof(HALManager) as the sender. When nothing is
		/// subscribed, messages are dropped.
		/// </summary>
		internal static LogEventHandler LogEvent;

		/// <summary>
		/// Command sent to every searched port by FirmwareIdentification. The reply must supply at
		/// least the 8 bytes decoded there.
		/// </summary>
		private const string _IDENTIFY_STRING = "ID#0D";
		/// <summary>
		/// Passed to Send as the number of reply bytes to wait for.
		/// </summary>
		private const int _IDENTIFY_RESP_LENGTH = 9;
		/// <summary>
		/// Used to find, among the tracking tables, the table that CompleteIdentification decodes
		/// into article and serial numbers.
		/// </summary>
		private const string _READ_DEVICE_INFO_STRING = "RI#0D";
		private static string _DEVICE_LIST_XML_URL => _COM_XML_FILES_FOLDER_URL + _DEVICE_LIST_XML_NAME;
		private const string _DEVICE_LIST_XML_NAME = "DeviceList.xml";
		// download folder: setting KMM_HAL_DOWNLOAD_URL (environment variable, else appSettings entry), else the maker's server
		private static string _COM_XML_FILES_FOLDER_URL => Environment.GetEnvironmentVariable("KMM_HAL_DOWNLOAD_URL") ?? System.Configuration.ConfigurationManager.AppSettings["KMM_HAL_DOWNLOAD_URL"] ?? "https://updates.example/download/comwatchtool/updatedata/";

		/// <summary>
		/// Returns the current internal storage path of the HALManager.
		/// </summary>
		public static string StorePath
		{
			// The trailing separator matters because GetXmlFile appends file names to this path by
			// plain string concatenation.
			get => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Adlos", "KannMOTION", "API") + Path.DirectorySeparatorChar;
		}
		/// <summary>
		/// Gets or sets if the HAL should prevent to download device lists and comXML-Files from the internet.
		/// </summary>
		public static bool PreventDownloading { get; set; }
		/// <summary>
		/// Returns the current available communication ports.
		/// </summary>
		public static string[] AvailablePorts { get => SerialPort.GetPortNames(); }

		#region Read/process comXML-file

		/// <summary>
		/// Returns the given document. Loads it if necessary.
		/// </summary>
		private static XElement GetXmlFile(HALDocument document, string name = null)
		{
			string path = StorePath;
			// On a cache hit the stored element is returned as is, so changes to it by any caller
			// are seen by all later callers.
			if (_LoadedDocuments.ContainsKey((document, name)))
			{
				Debug($"{document} already loaded from network.");
				return _LoadedDocuments[(document, name)];
			}

			string networPath;
			// Chooses both the local cache path and the download URL. The device list has a fixed
			// name; a description file takes its name from the caller.
			switch (document)
			{
				case HALDocument.DeviceList:
					path += _DEVICE_LIST_XML_NAME;
					networPath = _DEVICE_LIST_XML_URL;
					break;
				case HALDocument.ComXML:
					// A description-file request without a name returns null without logging or
					// caching anything.
					if (name == null) return null;
					path += name;
					networPath = _COM_XML_FILES_FOLDER_URL + name;
					break;
				default:
					SystemException ex = new SystemException($"Invalid enumeration value {document} for {nameof(HALDocument)}!");
					Error($"Invalid enumeration value {document} for {nameof(HALDocument)}!", ex);
					throw ex;
			}

			// Any status other than Skipped counts as a file that is present locally. Downloading
			// is disabled when PreventDownloading is set.
			if (FileLoader.LoadFile(path, networPath, useOnlyLocal: PreventDownloading) != Status.Skipped)
			{
				try
				{
					string encoding;
					Encoding enc;

					// A missing or unknown encoding declaration makes GetEncoding or
					// FindXmlEncoding fail. Parsing then falls back to the reader's default
					// decoding instead of aborting.
					try
					{
						encoding = FindXmlEncoding(path);
						enc = Encoding.GetEncoding(encoding);
					}
					catch (Exception)
					{
						encoding = null;
						enc = null;
					}

					XElement xDevice;
					// With a declared encoding, that encoding is forced. Otherwise StreamReader
					// uses its default, UTF-8 with byte-order-mark detection.
					using (StreamReader file = (encoding != null && enc != null)
						? new StreamReader(path, enc)
						: new StreamReader(path))
					{
						xDevice = XElement.Load(file);
					}
					// The cache entry is added only after a successful parse. A file that failed
					// to parse is therefore retried on the next call.
					_LoadedDocuments.Add((document, name), xDevice);
				}
				catch (XmlException ex)
				{
					Error(@"Error in parsing " + Path.GetFileName(path) + "!", ex);
					throw new XmlException(@"Error in parsing " + Path.GetFileName(path) + "!", ex);
				}

				return _LoadedDocuments[(document, name)];
			}
			// A Skipped status means the file is neither present nor downloadable. Callers receive
			// FileNotFoundException, which is not suppressed by SearchDevices.
			Warning($"Can't load file {Path.GetFileName(path)}. {nameof(PreventDownloading)} is {PreventDownloading}.");
			throw new FileNotFoundException(Path.GetFileName(path) + " not available!");
		}

		/// <summary>
		/// Returns the encoding named in the XML declaration, or null when there is none. Reading
		/// stops at the first element, because a declaration can only come before it. Setting
		/// XmlResolver to null keeps the reader from resolving external resources while scanning.
		/// </summary>
		internal static string FindXmlEncoding(string path)
		{
			using (XmlTextReader xtr = new XmlTextReader(path))
			{
				xtr.XmlResolver = null;
				while (xtr.Read())
				{
					if (xtr.NodeType == XmlNodeType.XmlDeclaration || xtr.NodeType == XmlNodeType.ProcessingInstruction)
					{
						// Iterate through attributes, looking for encoding
						while (xtr.MoveToNextAttribute())
						{
							if (xtr.Name == "encoding") return xtr.Value;
						}
					}

					if (xtr.NodeType == XmlNodeType.Element) break;
				}
			}
			return null;
		}

		/// <summary>
		/// Simple check and cleanup for read data points list. Returns <c>false</c> on check error. Also removes any invalid entries.
		/// </summary>
		private static bool CheckAndCleanUp(string command, IList<IDataPoint> dataPointsList)
		{
			// Rejects the table if its command string or any data point fails a basic shape check.
			// The caller then throws, which aborts parsing of the whole description file.
			if (string.IsNullOrEmpty(command) || string.IsNullOrWhiteSpace(command)) return false; //Return on invalid command string
			if (command.Length < 5) return false; //Return on too short command string ~ not possible
			// Characters 2 to 4 must be '#', '0' and 'D' or 'd', so "ID#0D" passes and "ID#1D"
			// fails.
			if ((command[2] != '#' || command[3] != '0') || (command[4] != 'D' && command[4] != 'd')) return false; //return on invalid command string
			foreach (IDataPoint point in dataPointsList)
			{
				if (string.IsNullOrEmpty(point.Name) || string.IsNullOrWhiteSpace(point.Name)) return false; //Return on invalid point
				// A string point needs a nonzero size and an enum point needs at least one entry,
				// since neither could hold a value otherwise.
				if (point is StringDataPoint stringDataPoint) if (stringDataPoint.Size == 0) return false; //Return because size 0
				if (point is EnumDataPoint enumDataPoint) if (enumDataPoint.Enumerations == null || enumDataPoint.Enumerations.Count == 0) return false; //Return because List null or empty
			}

			return true;
		}

		/// <summary>
		/// Throws NullReferenceException if the FileInfo element or its Device child is missing.
		/// </summary>
		private static void ReadFileInfo(SerialCommunicator serialCommunicator, XElement xComFile)
		{
			Debug($"Read element <{XML_ELEMENT_FILEINFO}/> from comXML for {serialCommunicator}");
			XElement xFileInfo = xComFile.Element(XML_ELEMENT_FILEINFO);
			serialCommunicator.ArticleDesignation = xFileInfo.Element("Device").Value;
		}

		/// <summary>
		/// Collects the firmware versions that have a source file, then picks the version entry
		/// that applies to the connected firmware and returns its table-set numbers.
		/// </summary>
		private static VersionTable ReadVersionTable(SerialCommunicator serialCommunicator, XElement xComFile)
		{
			Debug($"Read element <{XML_ELEMENT_VERSION_TABLE}/> from comXML for {serialCommunicator}");
			XElement xVersionInstruction = null;
			// Cleared first so that identifying the same communicator again does not keep stale
			// versions.
			serialCommunicator.Firmware.AvailableFWVersions.Clear();
			foreach (XElement xControlInstruction in xComFile.Element(XML_ELEMENT_VERSION_TABLE).Elements())
			{
				// The hex value packs the version as 4 bits major, 4 bits minor and 8 bits build.
				// For example "1203" gives 0x1203, which becomes 1.2.3, and "12A5" becomes
				// 1.2.165.
				int hex = Convert.ToInt32(xControlInstruction.Attribute("VersionHex").Value, 16);
				Version version = new Version((hex & 0xF000) >> 12, (hex & 0x0F00) >> 8, (hex & 0x00FF));

				XAttribute sourceFWAttribute = xControlInstruction.Attribute("SourceFWFile");
				// Entries whose source file is missing, empty or "na" (case-insensitive) are not
				// offered as available versions. A repeated version makes Dictionary.Add throw
				// ArgumentException.
				if (sourceFWAttribute != null && !String.IsNullOrEmpty(sourceFWAttribute.Value) && sourceFWAttribute.Value.ToLower() != "na")
					serialCommunicator.Firmware.AvailableFWVersions.Add(version, sourceFWAttribute.Value);

				// Keeps the last entry in document order whose version is at or below the
				// device's. With entries 1.0.0, 1.2.0, 2.0.0 and firmware 1.5.0, the result is
				// 1.2.0.
				if (version <= serialCommunicator.Firmware.Version)
				{
					xVersionInstruction = xControlInstruction;
				}
			}

			// If every entry is newer than the device firmware, the device counts as unsupported,
			// and identification stops with VersionNotFoundException.
			if (xVersionInstruction == null)
			{
				throw new VersionNotFoundException($"Firmware version {serialCommunicator.Firmware.Version} of firmware {serialCommunicator.Firmware.ArticleNumber} is not supported!");
			}

			// A missing Bootloader attribute yields an empty file name rather than null.
			serialCommunicator.Bootloader = new Bootloader { FileName = xVersionInstruction.Attribute("Bootloader")?.Value ?? string.Empty };

			// Each number is null when its attribute is absent or not an integer. A null number
			// makes the matching Read method skip that table kind with only a warning.
			return new VersionTable
			{
				IdtNr = ConvertValueAttribute(xVersionInstruction, XML_ATTRIBUTE_IDT_NUMBER),
				IddNr = ConvertValueAttribute(xVersionInstruction, XML_ATTRIBUTE_IDD_NUMBER),
				IdEveNr = ConvertValueAttribute(xVersionInstruction, XML_ATTRIBUTE_IDEVENT_NUMBER),
				IdCmdNr = ConvertValueAttribute(xVersionInstruction, XML_ATTRIBUTE_IDCOMMAND_NUMBER),
				StgNr = ConvertValueAttribute(xVersionInstruction, XML_ATTRIBUTE_SETTING_NUMBER)
			};
		}

		private static void ReadTrackingData(SerialCommunicator serialCommunicator, XElement xComFile, VersionTable versionTable)
		{
			if (versionTable.IdtNr != null)
			{
				Debug($"Read element <{XML_ELEMENT_TRACKDATA}/> from comXML for {serialCommunicator}");
				// Int32.Parse throws if any TrackData set lacks a valid IdtNr, even a set that
				// would not match.
				foreach (XElement xTrackInstructionSets in xComFile.Elements(XML_ELEMENT_DIAGDATA).Elements(XML_ELEMENT_TRACKDATA).Where(node => Int32.Parse(node.Attribute(XML_ATTRIBUTE_IDT_NUMBER).Value) == versionTable.IdtNr))
				{
					foreach (XElement xTrackInstructions in xTrackInstructionSets.Elements())
					{
						// Each child of the matching set becomes one table bound to this
						// communicator, so its Update reads through this connection.
						var dataTable = ParseDataTable<DataTable>(xTrackInstructions);
						dataTable.AssignConnection(serialCommunicator);
						serialCommunicator.TrackingList.Add(dataTable);
					}
				}
			}
			else
			{
				Warning($"No valid {XML_ATTRIBUTE_IDT_NUMBER} for {serialCommunicator} in comXML!");
			}
		}

		private static void ReadOnlineData(SerialCommunicator serialCommunicator, XElement xComFile, VersionTable versionTable)
		{
			if (versionTable.IddNr != null)
			{
				Debug($"Read element <{XML_ELEMENT_ONLINEDATA}/> from comXML for {serialCommunicator}");
				foreach (XElement xOnlineInstructionSets in xComFile.Elements(XML_ELEMENT_DIAGDATA).Elements(XML_ELEMENT_ONLINEDATA).Where(node => Int32.Parse(node.Attribute(XML_ATTRIBUTE_IDD_NUMBER).Value) == versionTable.IddNr))
				{
					foreach (XElement xOnlineInstructions in xOnlineInstructionSets.Elements())
					{
						// Tables tagged CANOpenGetNodes are built as SDODataTable; every other
						// online table is a plain DataTable.
						var dataTable = xOnlineInstructions.Attribute("KMMTag")?.Value == nameof(KMMTag.CANOpenGetNodes) ? ParseDataTable<SDODataTable>(xOnlineInstructions) : ParseDataTable<DataTable>(xOnlineInstructions);
						dataTable.AssignConnection(serialCommunicator);
						serialCommunicator.OnlineList.Add(dataTable);
					}
				}
			}
			else
			{
				Warning($"No valid {XML_ATTRIBUTE_IDD_NUMBER} for {serialCommunicator} in comXML!");
			}
		}

		private static void ReadEventData(SerialCommunicator serialCommunicator, XElement xComFile, VersionTable versionTable)
		{
			if (versionTable.IdEveNr != null)
			{
				Debug($"Read element <{XML_ELEMENT_EVENTDATA}/> from comXML for {serialCommunicator}");
				foreach (XElement xEventInstructionSets in xComFile.Elements(XML_ELEMENT_EVENTCOMMANDDATA).Elements(XML_ELEMENT_EVENTDATA).Where(node => Int32.Parse(node.Attribute(XML_ATTRIBUTE_IDEVENT_NUMBER).Value) == versionTable.IdEveNr))
				{
					foreach (XElement xEventInstructions in xEventInstructionSets.Elements())
					{
						var dataTable = ParseDataTable<EventTable>(xEventInstructions);
						// Event tables get the communicator's subscribe and unsubscribe delegates
						// instead of the communicator itself.
						dataTable.AssignConnection(serialCommunicator.SubscribeEvent, serialCommunicator.UnsubscribeEvent);
						serialCommunicator.EventsList.Add(dataTable);
					}
				}
			}
			else
			{
				Warning($"No valid {XML_ATTRIBUTE_IDEVENT_NUMBER} for {serialCommunicator} in comXML!");
			}
		}

		private static void ReadCommandData(SerialCommunicator serialCommunicator, XElement comFile, VersionTable versionTable)
		{
			if (versionTable.IdCmdNr != null)
			{
				Debug($"Read element <{XML_ELEMENT_COMMANDDATA}/> from comXML for {serialCommunicator}");
				foreach (XElement xCommandInstructionSets in comFile.Elements(XML_ELEMENT_CONTROLSDATA).Elements(XML_ELEMENT_COMMANDDATA).Where(node => Int32.Parse(node.Attribute(XML_ATTRIBUTE_IDCOMMAND_NUMBER).Value) == versionTable.IdCmdNr))
				{
					foreach (XElement xComandInstructions in xCommandInstructionSets.Elements())
					{
						// Command tables also parse their placeholders, inside ParseDataTable.
						var dataTable = ParseDataTable<CommandTable>(xComandInstructions);
						dataTable.AssignConnection(serialCommunicator);
						serialCommunicator.CommandsList.Add(dataTable);
					}
				}
			}
			else
			{
				Warning($"No valid {XML_ATTRIBUTE_IDCOMMAND_NUMBER} for {serialCommunicator} in comXML!");
			}
		}

		private static void ReadSettingsData(SerialCommunicator serialCommunicator, XElement comFile, VersionTable versionTable)
		{
			if (versionTable.StgNr != null)
			{
				Debug($"Read element <{XML_ELEMENT_SETTINGSDATA}/> from comXML for {serialCommunicator}");
				// Unlike the other kinds, settings sets sit directly under the root, and only
				// their Setting children are read.
				foreach (XElement xSettingInstructionSets in comFile.Elements(XML_ELEMENT_SETTINGSDATA).Where(node => Int32.Parse(node.Attribute(XML_ATTRIBUTE_SETTING_NUMBER).Value) == versionTable.StgNr))
				{
					foreach (XElement xSettingInstructions in xSettingInstructionSets.Elements(XML_ELEMENT_SETTINGSPOINT))
					{
						serialCommunicator._Settings._SettingPoints.Add(ParseSetting(xSettingInstructions));
					}
				}
				// The connection is assigned once, after all points from matching sets are added.
				// This also runs when no set matched.
				serialCommunicator._Settings.AssignConnection(serialCommunicator);
			}
			else
			{
				Warning($"No valid {XML_ATTRIBUTE_SETTING_NUMBER} for {serialCommunicator} in comXML!");
			}
		}

		#endregion Read/process comXML-file

		#region Completion of dynamic calibration arrangements

		//! Used to handle dynamic calibration points, uses ParamID. Returns null if value couldn't be found!
		private static string GetParamIDsValue(string replacement, SerialCommunicator serialCommunicator)
		{
			// Searches tracking tables first, then online tables. The first table holding a point
			// with this ParamID is refreshed from the device, so every lookup costs one device
			// read. The refreshed point's value is returned as text.
			foreach (DataTable table in serialCommunicator.TrackingList.ToList().Concat(serialCommunicator.OnlineList))
				foreach (DataPoint dataRec in table)
					if (dataRec.ParamID != null && dataRec.ParamID == replacement)
					{
						table.Update();
						return table.First(rec => rec.ParamID == replacement).Value.ToString();
					}
			// Null tells the caller that the token cannot be resolved.
			return null;
		}

		// Processes formula replacement for one data point
		//! Used to handle dynamic calibration points, uses ParamID
		private static void ReplaceParamIDs(DataPoint dataRec, SerialCommunicator serialCommunicator)
		{
			// Replaces one bracketed token per pass until none remain. A formula "x*[K1]", where
			// the point with ParamID "[K1]" reads 2, becomes "x*2". The break on null is required
			// because otherwise the same unresolved token would be found again forever.
			while (dataRec.Formula != null && dataRec.Formula.Contains('[') && dataRec.Formula.Contains(']'))
			{
				// The token runs from the first '[' up to and including the next ']', brackets
				// kept, because ParamIDs are compared with their brackets.
				string replacement = dataRec.Formula.Substring(dataRec.Formula.IndexOf('['));
				replacement = replacement.Substring(0, replacement.IndexOf(']') + 1);
				string paramIDsValue = GetParamIDsValue(replacement, serialCommunicator);
				if (paramIDsValue == null) break;
				dataRec.Formula = dataRec.Formula.Replace(replacement, paramIDsValue);
			}
		}

		//! Used to handle dynamic calibration points, uses ParamID
		private static bool ReplaceParamIDs(DataTable dataTableTemplate, SerialCommunicator serialCommunicator)
		{
			// Every entry is cast to DataPoint, so any point of another IDataPoint type would
			// throw InvalidCastException.
			foreach (var point in dataTableTemplate) //Iterate through all calibration points
				ReplaceParamIDs((DataPoint)point, serialCommunicator);
			return true;
		}

		#endregion Completion of dynamic calibration arrangements

		#region Completion of identification

		private static void CompleteArrangements(SerialCommunicator serialCommunicator)
		{
			Debug($"Load calibration values for {serialCommunicator}");
			List<DataTable> unnecessaryTables = new List<DataTable>();

			// Resolves calibration placeholders in the online tables only. This must run after
			// both tracking and online tables are loaded, since lookups search both.
			foreach (DataTable table in serialCommunicator.OnlineList)
			{
				if (!ReplaceParamIDs(table, serialCommunicator))
					unnecessaryTables.Add(table);
			}

			//Delete all wrong tables from list
			if (unnecessaryTables.Count != 0)
			{
				foreach (DataTable table in unnecessaryTables)
					serialCommunicator.OnlineList.Remove(table);
			}
		}

		private static void CompleteIdentification(SerialCommunicator serialCommunicator)
		{
			//Identify-DataTable has to be updated first, to load RI data
			DataTable serialIdentifyTable = serialCommunicator.TrackingList.FirstOrDefault(data => data.Command == _READ_DEVICE_INFO_STRING) as DataTable;
			// Without the device-info table, identification cannot finish, so the error is logged
			// and thrown.
			if (serialIdentifyTable != null)
			{
				Debug($"Complete identification of {serialCommunicator}");

				// Refreshed from the device first; otherwise the raw bytes decoded below would be
				// empty or stale.
				serialIdentifyTable.Update();
				try
				{
					// Article number is little-endian in bytes 1 to 3 of point 0, and byte 0 is
					// the index. Bytes [5, 0x39, 0x30, 0x00] give article 12345 and index 5.
					serialCommunicator.ArticleNumber = serialIdentifyTable[0].RawValue[1] + (serialIdentifyTable[0].RawValue[2] << 8) + (serialIdentifyTable[0].RawValue[3] << 16);
					serialCommunicator.ArticleIndex = serialIdentifyTable[0].RawValue[0];
					// Serial number is little-endian in bytes 0 to 3 of point 1. Bytes 0x78, 0x56,
					// 0x34, 0x12 give 0x12345678.
					serialCommunicator.SerialNumber = ((uint)serialIdentifyTable[1].RawValue[3] << 24) + ((uint)serialIdentifyTable[1].RawValue[2] << 16) + ((uint)serialIdentifyTable[1].RawValue[1] << 8) + serialIdentifyTable[1].RawValue[0];
				}
				catch (Exception ex)
				{
					// Short or missing raw data, which shows up as index errors, is reported as
					// misaligned data.
					throw new DataMisalignedException("RI data invalid!", ex);
				}
			}
			else
			{
				IOException ex = new IOException("RI data table not available!");
				Error($"RI-Table not found for {serialCommunicator}", ex);
				throw ex;
			}
		}

		#endregion Completion of identification

		#region Assign comXML

		private static void AssignCommunicationDescriptionFile(SerialCommunicator serialCommunicator, string comFile)
		{
			// The order of steps matters. The version table must exist before any set is chosen.
			// Calibration lookups need tracking and online tables. Identification needs the
			// tracking table's device-info entry.
			XElement xComFile = GetXmlFile(HALDocument.ComXML, comFile);
			ReadFileInfo(serialCommunicator, xComFile);
			VersionTable versionTable = ReadVersionTable(serialCommunicator, xComFile);
			// Files with a BusConfig element under DeviceDef have no settings read.
			bool busConfig = xComFile.Element("DeviceDef")?.Element("BusConfig") != null;
			ReadTrackingData(serialCommunicator, xComFile, versionTable);
			ReadOnlineData(serialCommunicator, xComFile, versionTable);
			ReadEventData(serialCommunicator, xComFile, versionTable);
			ReadCommandData(serialCommunicator, xComFile, versionTable);
			if (!busConfig) ReadSettingsData(serialCommunicator, xComFile, versionTable);
			CompleteArrangements(serialCommunicator);
			CompleteIdentification(serialCommunicator);
		}

		#endregion Assign comXML

		#region FORMULATOR-Log wrapper

		internal static void Verbose(string message, Exception exception = null)
		{
			// Each wrapper differs only in the log level it sends. An exception, when given,
			// travels with the message.
			LogEvent?.Invoke(typeof(HALManager), new LogEventArgs(Zalretec.KM.Framework.Enumerations.LogLevel.Verbose, message, exception));
		}

		internal static void Debug(string message, Exception exception = null)
		{
			LogEvent?.Invoke(typeof(HALManager), new LogEventArgs(Zalretec.KM.Framework.Enumerations.LogLevel.Debug, message, exception));
		}

		internal static void Information(string message, Exception exception = null)
		{
			LogEvent?.Invoke(typeof(HALManager), new LogEventArgs(Zalretec.KM.Framework.Enumerations.LogLevel.Information, message, exception));
		}

		internal static void Warning(string message, Exception exception = null)
		{
			LogEvent?.Invoke(typeof(HALManager), new LogEventArgs(Zalretec.KM.Framework.Enumerations.LogLevel.Warning, message, exception));
		}

		internal static void Error(string message, Exception exception = null)
		{
			LogEvent?.Invoke(typeof(HALManager), new LogEventArgs(Zalretec.KM.Framework.Enumerations.LogLevel.Error, message, exception));
		}

		internal static void Fatal(string message, Exception exception = null)
		{
			LogEvent?.Invoke(typeof(HALManager), new LogEventArgs(Zalretec.KM.Framework.Enumerations.LogLevel.Fatal, message, exception));
		}

		#endregion FORMULATOR-Log wrapper

		#region XML parse functions

		internal static UserLevel ParseUserLevelFromHexNumber(string valueString)
		{
			// Accepts "0x"-prefixed hex or plain decimal; anything else makes int.Parse throw.
			int intValue = valueString.StartsWith("0x") ? int.Parse(valueString.Substring(2), System.Globalization.NumberStyles.HexNumber) : int.Parse(valueString);
			UserLevel output = default(UserLevel);
			UserLevel[] userLevelValues = (UserLevel[])Enum.GetValues(typeof(UserLevel));
			// Combines every defined UserLevel whose bits are all set in the number. With members
			// 1, 2 and 4, "0x05" yields 1|4. A member whose value is 0 would always be included.
			foreach (UserLevel userLevel in userLevelValues) if ((intValue & (int)userLevel) == (int)userLevel) output |= userLevel;
			return output;
		}

		internal static T ParseDataTable<T>(XElement xTable) where T : Table, new()
		{
			var output = new T();
			string reservedControlDataString = null;

			// Attribute names are matched case-insensitively. For two attributes that set the same
			// property, such as info and caption, the later one wins.
			foreach (XAttribute attribute in xTable.Attributes())
			{
				if (attribute.Name.LocalName.ToLower() == "cmd") output.Command = attribute.Value;
				else if (attribute.Name.LocalName.ToLower() == "msgid") output.Command = attribute.Value; //Assign message ID to command string for now
				else if (attribute.Name.LocalName.ToLower() == "info") output.Information = attribute.Value;
				else if (attribute.Name.LocalName.ToLower() == "userlevel") output.UserLevel = ParseUserLevelFromHexNumber(attribute.Value);
				else if (attribute.Name.LocalName.ToLower() == "caption") output.Information = attribute.Value;
				else if (attribute.Name.LocalName.ToLower() == "hint") { if (output is CommandTable hintTable) hintTable.Hint = attribute.Value; }
				else if (attribute.Name.LocalName.ToLower() == "warning") { if (output is CommandTable warningTable) warningTable.Warning = attribute.Value; }
				else if (attribute.Name.LocalName.ToLower() == "controlsdata") reservedControlDataString = attribute.Value;
				else if (attribute.Name.LocalName.ToLower() == "kmmtag") output.KMMTag = Enum.TryParse(attribute.Value, out KMMTag tagValue) ? tagValue : (KMMTag?)null;
			}

			if (output is DataTable dataTableOutput)
			{
				// Data points must be parsed before the check, which validates both the command
				// and the points.
				dataTableOutput._DataPointsList = ParseDataRecs(xTable);
				if (!CheckAndCleanUp(output.Command, dataTableOutput._DataPointsList)) throw new Exception("Check or clean for dataTable failed!");
			}
			else if (typeof(T) == typeof(EventTable))
			{
				// EventTable is matched by exact type. Its length is the sum of point sizes cast
				// to byte, so totals above 255 keep only their low 8 bits.
				var dataPoints = ParseDataRecs(xTable);
				(output as EventTable).DataPoints = dataPoints;
				(output as EventTable).Length = (byte)dataPoints.Sum(p => p.Size);
			}
			else if (output is CommandTable commandTableOutput)
			{
				commandTableOutput._DataPointsList = ParseDataRecs(xTable);
				// Placeholders are parsed before the check. A malformed placeholder therefore
				// throws FormatException before the check runs.
				ParseCommandPlaceholders(commandTableOutput, reservedControlDataString);
				if (!CheckAndCleanUp(output.Command, commandTableOutput._DataPointsList)) throw new Exception("Check or clean for commandTable failed!");
			}
			return output;
		}

		internal static void ParseCommandPlaceholders(CommandTable command, string controlsData)
		{
			// The format is "symbol:name[:annotation]", with entries separated by ';'. Empty
			// entries are skipped. With no controls data, Placeholders keeps its previous value.
			if (!string.IsNullOrEmpty(controlsData))
			{
				var outputPlaceholders = new List<Parameter>();
				foreach (string placeholder in controlsData.Split(';')) if (!string.IsNullOrEmpty(placeholder))
					{
						Parameter parameter = new Parameter();
						string[] placeholderparts = placeholder.Split(':');
						// Parts after the second are joined back together so the annotation can
						// contain ':'. "P1:Mode:enu[0:Off,1:On]" gives the annotation
						// "enu[0:Off,1:On]".
						if (placeholderparts.Length > 3)
						{
							placeholderparts[2] = string.Join(":", placeholderparts.Skip(2).ToArray());
							placeholderparts = placeholderparts.Take(3).ToArray();
						}
						parameter.Symbol = placeholderparts[0];
						parameter.Name = placeholderparts[1];
						bool numOrBitField = false;
						// The type code is the four characters starting five before the symbol in
						// the command. In "#XL2:$1" with symbol "$1", this gives "#XL2". If the
						// symbol is missing, or starts fewer than five characters in, Substring
						// throws.
						var commandVarType = command.Command.Substring(command.Command.IndexOf(parameter.Symbol) - 5, 4);
						// One-byte values get no byte order. For two or four bytes, L or E means
						// little-endian and B means big-endian.
						if (commandVarType == "#XL1" || commandVarType == "#XB1" || commandVarType == "#XE1")
						{
							numOrBitField = true;
							parameter.Type = typeof(byte);
						}
						else if (commandVarType == "#XL2" || commandVarType == "#XB2" || commandVarType == "#XE2")
						{
							numOrBitField = true;
							parameter.Type = typeof(UInt16);
							parameter.Ending = (commandVarType.Contains("L") || commandVarType.Contains("E")) ? ByteOrder.LittleEndian : ByteOrder.BigEndian;
						}
						else if (commandVarType == "#XL4" || commandVarType == "#XB4" || commandVarType == "#XE4")
						{
							numOrBitField = true;
							parameter.Type = typeof(UInt32);
							parameter.Ending = (commandVarType.Contains("L") || commandVarType.Contains("E")) ? ByteOrder.LittleEndian : ByteOrder.BigEndian;
						}
						else if (commandVarType.StartsWith("#XS"))
						{
							parameter.Type = typeof(string);
						}

						if (numOrBitField && placeholderparts.Length == 3)
						{
							// parsing concrete variable
							long min = 0, max = 0;
							// Parses "enu[key:text,...]" into byte keys; entries whose key is not
							// a byte are skipped. "enu[0:Off,1:On]" maps 0 to "Off" and 1 to "On".
							if (placeholderparts[2].StartsWith("enu["))
							{
								string annotation = placeholderparts[2].Substring(4).TrimEnd(']');
								parameter.Enumerations = new Dictionary<byte, string>();
								foreach (string match in annotation.Split(','))
								{
									string keyByte = match.Split(':').First();
									string value = match.Split(':').Last();
									if (byte.TryParse(keyByte, out byte keyNum))
									{
										parameter.Enumerations.Add(keyNum, value);
									}
								}
							}
							else if ((placeholderparts[2].Split(',').First().TryToLong(out min)) && (placeholderparts[2].Split(',').Last().TryToLong(out max)))
							{
								parameter.Min = min;
								parameter.Max = max;
								if (parameter.Min > parameter.Max)
								{
									throw new FormatException($"Error in parsing placeholders! Min ({parameter.Min}) > Max ({parameter.Max})");
								}
								if (parameter.Min >= 0)
								{
									if (parameter.Type == typeof(short))
									{
										parameter.Type = typeof(ushort);
									}
									else if (parameter.Type == typeof(int))
									{
										parameter.Type = typeof(uint);
									}
								}
								else
								{
									// A negative minimum on a one-byte field switches the type to
									// sbyte. With "-5,5" on #XL1, the parameter becomes sbyte.
									if (parameter.Type == typeof(byte))
									{
										parameter.Type = typeof(sbyte);
									}
								}
							}
							else
							{
								throw new FormatException($"Error in parsing placeholders! 3. part of a placeholder was {placeholderparts[2]}.");
							}
						}
						outputPlaceholders.Add(parameter);
					}
				// Placeholders are stored in the order their entries appear in the controls data.
				command.Placeholders = outputPlaceholders.ToArray();
			}
		}

		//! Parses a setting point from xml. Value has to be loaded separately from device (implement value function similar to DataRec?)
		internal static Zalretec.KMAPI.HAL.Model.SettingPoints.SettingPoint ParseSetting(XElement xSetting)
		{
			Zalretec.KMAPI.HAL.Model.SettingPoints.SettingPoint output = null;
			// The first pass only picks the subclass, from the first type attribute that parses as
			// a DataType. That is why attribute order in the XML does not matter for the second
			// pass.
			foreach (XAttribute attribute in xSetting.Attributes())
			{
				if (attribute.Name.LocalName.ToLower() == "type" && Enum.TryParse(attribute.Value, out DataType type))
				{
					switch (type)
					{
						case DataType.UByte:
						case DataType.SByte:
						case DataType.UShort:
						case DataType.SShort:
						case DataType.UInteger:
						case DataType.SInteger:
							output = new NumericSettingPoint();
							output.DataType = type;
							break;

						case DataType.Enumeration:
							output = new EnumSettingPoint();
							output.DataType = type;
							break;

						case DataType.Bitfield8:
						case DataType.Bitfield16:
						case DataType.Bitfield32:
							output = new BitfieldSettingPoint();
							output.DataType = type;
							break;

						default:
							// A known DataType outside the listed numeric, enumeration and
							// bitfield types cannot be a setting.
							throw new ApplicationException($"{type} is an invalid type for a setting point!");
					}
					break;
				}
			}

			// The second pass fills properties. Numeric-only attributes are silently ignored on
			// other subclasses, and so are values that fail to parse.
			foreach (XAttribute attribute in xSetting.Attributes())
			{
				switch (attribute.Name.LocalName.ToLower())
				{
					case "name": output.Name = attribute.Value; break;
					case "index": output.Index = Int32.Parse(attribute.Value); break;
					case "factorycolumn": output.FactorySettingColumn = attribute.Value; break;
					case "unit": output.Unit = attribute.Value; break;
					// Case-insensitive: "Yes", "y" and "YES" all mean true.
					case "reset": output.NeedsReset = attribute.Value.ToLower() == "yes" || attribute.Value.ToLower() == "y"; break;
					// Parsed with the invariant culture, so "0.1" reads the same on every system
					// locale.
					case "factor": if (output is NumericSettingPoint && float.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float factor)) (output as NumericSettingPoint).Factor = factor; break;
					case "digits": if (output is NumericSettingPoint && byte.TryParse(attribute.Value, out byte digits)) (output as NumericSettingPoint).Digits = digits; break;
					case "formula": if (output is NumericSettingPoint) (output as NumericSettingPoint).Formula = attribute.Value; break;
					case "access":
						// Compared with the enum descriptions, ignoring case. Any other value
						// leaves Access unchanged.
						if (attribute.Value.ToLower() == AccessType.ReadWrite.GetDescription().ToLower()) output.Access = AccessType.ReadWrite;
						else if (attribute.Value.ToLower() == AccessType.ReadOnly.GetDescription().ToLower()) output.Access = AccessType.ReadOnly;
						break;
					case "list":
						if (output is EnumSettingPoint)
						{
							// Pairs must be "key:text" with a numeric key. For example
							// "0:Off;1:On" adds two entries, and malformed pairs are skipped.
							var values = attribute.Value.Split(new char[] { ';' }); foreach (var valuePair in values)
							{
								if (valuePair.Split(':').Length == 2 && uint.TryParse(valuePair.Split(':').First(), out uint key))
									(output as EnumSettingPoint).ListValues.Add(key, valuePair.Split(':').Last());
							}
						}
						else if (output is BitfieldSettingPoint)
						{
							var values = attribute.Value.Split(new char[] { ';' });
							foreach (var valuePair in values)
							{
								// For bitfields, each key is a bit number that must fit in a byte.
								if (valuePair.Split(':').Length == 2 && byte.TryParse(valuePair.Split(':').First(), out byte bitNum))
									(output as BitfieldSettingPoint).FlagsDictionary.Add(bitNum, valuePair.Split(':').Last());
							}
						}
						break;
					case "kmmtag": output.KMMTag = Enum.TryParse(attribute.Value, out KMMTag tagValue) ? tagValue : (KMMTag?)null; break;
				}
			}
			return output;
		}

		internal static List<IDataPoint> ParseDataRecs(XElement table)
		{
			var output = new List<IDataPoint>();
			// Builds one data point per DataRec child, in document order. A single bad attribute
			// value throws and aborts the whole table.
			foreach (XElement xDataRecord in table.Elements("DataRec"))
			{
				string name = null;
				DataType? type = null;
				float? factor = null;
				byte? size = null;
				string unit = null;
				string formula = null;
				bool? show = null;
				UserLevel? userLevel = null;
				string paramID = null;
				SortedDictionary<int, string> enumerations = null;
				KMMTag? kmmTag = null;

				foreach (XAttribute attribute in xDataRecord.Attributes())
				{
					// Unlike ParseSetting, parse failures here throw: type, factor, size and show
					// use Parse, not TryParse. Factor uses the invariant culture.
					if (attribute.Name.LocalName.ToLower() == "name") name = attribute.Value;
					else if (attribute.Name.LocalName.ToLower() == "type") type = (DataType)Enum.Parse(typeof(DataType), attribute.Value);
					else if (attribute.Name.LocalName.ToLower() == "factor") factor = float.Parse(attribute.Value, CultureInfo.InvariantCulture);
					else if (attribute.Name.LocalName.ToLower() == "size") size = byte.Parse(attribute.Value);
					else if (attribute.Name.LocalName.ToLower() == "unit") unit = attribute.Value;
					else if (attribute.Name.LocalName.ToLower() == "formula") formula = attribute.Value;
					else if (attribute.Name.LocalName.ToLower() == "show") show = Boolean.Parse(attribute.Value);
					else if (attribute.Name.LocalName.ToLower() == "userlevel") userLevel = ParseUserLevelFromHexNumber(attribute.Value);
					else if (attribute.Name.LocalName.ToLower() == "cparamid") paramID = attribute.Value;
					else if (attribute.Name.LocalName.ToLower() == "list")
					{
						enumerations = new SortedDictionary<int, string>();
						foreach (string enumString in attribute.Value.Split(';'))
						{
							// Entries without ':' are skipped and keys must be integers.
							// "0:Idle;1:Run" maps 0 to "Idle" and 1 to "Run". A repeated key makes
							// SortedDictionary.Add throw.
							if (enumString.Contains(':')) enumerations.Add(Int32.Parse(enumString.Split(':')[0]), enumString.Split(':')[1]);
						}
					}
					else if (attribute.Name.LocalName.ToLower() == "kmmtag")
					{
						try
						{
							kmmTag = (KMMTag)Enum.Parse(typeof(KMMTag), attribute.Value);
						}
						catch (Exception ex)
						{
							// An unknown tag only logs a warning, and the point keeps a null tag.
							Warning("Unknown KMMTag: " + attribute.Value, ex);
						}
					}
				}

				DataPoint outputPoint = null;

				// A missing type, or a type outside this list, throws. Bitfield and enumeration
				// points depend on the list attribute, and string points depend on size.
				if (type != null) switch (type)
					{
						case DataType.SByte: outputPoint = new SByteDataPoint(factor, formula); break;
						case DataType.UByte: outputPoint = new UByteDataPoint(factor, formula); break;
						case DataType.SShort: outputPoint = new SShortDataPoint(factor, formula); break;
						case DataType.UShort: outputPoint = new UShortDataPoint(factor, formula); break;
						case DataType.SInteger: outputPoint = new SIntegerDataPoint(factor, formula); break;
						case DataType.UInteger: outputPoint = new UIntegerDataPoint(factor, formula); break;
						case DataType.SLong: outputPoint = new SLongDataPoint(factor, formula); break;
						case DataType.ULong: outputPoint = new ULongDataPoint(factor, formula); break;

						case DataType.Bitfield8:
							{
								// Bitfield keys are cast to byte, so key 3 names bit 3.
								var tempDict = new Dictionary<byte, string>(enumerations.Count);
								enumerations.ForEach(e => tempDict.Add((byte)e.Key, e.Value));
								outputPoint = new Bitfield8DataPoint(tempDict); break;
							}

						case DataType.Bitfield16:
							{
								var tempDict = new Dictionary<byte, string>(enumerations.Count);
								enumerations.ForEach(e => tempDict.Add((byte)e.Key, e.Value));
								outputPoint = new Bitfield16DataPoint(tempDict); break;
							}

						case DataType.Bitfield32:
							{
								var tempDict = new Dictionary<byte, string>(enumerations.Count);
								enumerations.ForEach(e => tempDict.Add((byte)e.Key, e.Value));
								outputPoint = new Bitfield32DataPoint(tempDict); break;
							}

						case DataType.Bitfield64:
							{
								var tempDict = new Dictionary<byte, string>(enumerations.Count);
								enumerations.ForEach(e => tempDict.Add((byte)e.Key, e.Value));
								outputPoint = new Bitfield64DataPoint(tempDict); break;
							}

						case DataType.String: outputPoint = new StringDataPoint(size.Value); break;
						case DataType.Enumeration: outputPoint = new EnumDataPoint(enumerations); break;
						default: throw new Exception();
					}
				else throw new Exception();

				if (outputPoint != null)
				{
					// Properties a point cannot parse are still assigned as null here. Validity is
					// checked afterwards by CheckAndCleanUp.
					outputPoint.Name = name;
					outputPoint.Unit = unit;
					outputPoint.ParamID = paramID;
					outputPoint.KMMTag = kmmTag;
					// Show and UserLevel are set only when given, so the point's defaults survive
					// otherwise.
					if (show != null) outputPoint.Show = (bool)show;
					if (userLevel != null) outputPoint.UserLevel = (UserLevel)userLevel;
					output.Add(outputPoint);
				}
			}

			return output;
		}

		internal static int? ConvertValueAttribute(XElement xElement, string attribute)
		{
			// Returns null when the element is null, the attribute is missing, or its value is not
			// an int.
			XAttribute routineIdAttribute = xElement?.Attribute(attribute);

			if (routineIdAttribute == null || !int.TryParse(routineIdAttribute.Value, out int id))
			{
				return null;
			}

			return id;
		}

		#endregion XML parse functions

		#region GetDeviceList

		//*Returns the DeviceList XML element loaded from the internet.*/
		internal static XElement GetDeviceList()
		{
			// Returns null when the loaded root has no DeviceList child.
			var x = GetXmlFile(HALDocument.DeviceList);
			return x?.Element("DeviceList");
		}

		#endregion GetDeviceList

		#region Identify device

		internal static void FirmwareIdentification(SerialCommunicator serialCommunicator)
		{
			try
			{
				// The first six reply bytes are ASCII decimal digits forming the article number.
				// In byte 6, the high nibble is the major version and the low nibble is the minor;
				// byte 7 is the build. The reply "123456" followed by 0x21, 0x05 gives article
				// 123456 and version 2.1.5.
				List<byte> response = serialCommunicator.Send(_IDENTIFY_STRING, _IDENTIFY_RESP_LENGTH);
				serialCommunicator.Firmware = new Firmware
				{
					ArticleNumber = Int32.Parse((char)response[0] + "" + (char)response[1] + "" + (char)response[2] + "" + (char)response[3] + "" + (char)response[4] + "" + (char)response[5]),
					Version = new Version((response[6] >> 4), (response[6] & 0xF), (int)response[7])
				};
			}
			catch (Exception ex)
			{
				// Any failure, such as no reply, a short reply or non-digits, becomes
				// UnknownDeviceException. That is the only exception SearchDevices can suppress.
				throw new UnknownDeviceException($"COM{serialCommunicator.Identifier}", $"Device on COM{serialCommunicator.Identifier} doesn't response or response is invalid!", ex);
			}
		}

		internal static void Identify(SerialCommunicator serialCommunicator)
		{
			FirmwareIdentification(serialCommunicator);

			// Matches the entry whose SwCodeNbr parses to the firmware article number. Entries
			// without that attribute, or with a non-numeric one, are skipped.
			XElement deviceEntry = GetDeviceList().Elements().FirstOrDefault(x => //Gets the device entry for this article number from the device list
			{
				XAttribute SwCodeAttribute = x.Attribute("SwCodeNbr"); //SwCode attribute
				return SwCodeAttribute != null //Only return something if SwCode != null
				&& Int32.TryParse(SwCodeAttribute.Value, out int articleNrValue) //Has to be able to be converted to int
				&& articleNrValue == serialCommunicator.Firmware.ArticleNumber; //Comparison
			});

			if (deviceEntry != null && deviceEntry.Attribute("DescrFile") is XAttribute descrAttributes)
			{
				string comFile = descrAttributes.Value;
				// The firmware designation is the description file name without its extension, for
				// example "Drive.xml" gives "Drive".
				serialCommunicator.Firmware.ArticleDesignation = Path.GetFileNameWithoutExtension(comFile);
				AssignCommunicationDescriptionFile(serialCommunicator, comFile);
			}
			else
			{
				// A missing entry is KeyNotFoundException, not UnknownDeviceException.
				// SearchDevices therefore treats it as unexpected and rethrows, even when
				// suppression is on.
				KeyNotFoundException ex = new KeyNotFoundException($"Entry \"{serialCommunicator.Firmware.ArticleNumber}\" in {_DEVICE_LIST_XML_NAME} not found or invalid!");
				Error($"Entry \"{serialCommunicator.Firmware.ArticleNumber}\" in {_DEVICE_LIST_XML_NAME} not found or invalid!", ex);
				throw ex;
			}
		}

		internal static ISerialCommunicator SimulateDevice(Dictionary<List<byte>, Func<List<byte>>> responseDictionary)
		{
			// Runs the same identification path as a real port, with replies taken from the given
			// request-to-response map.
			SerialCommunicator serialCommunicator = new SerialCommunicator(new SimConnection(responseDictionary));
			Identify(serialCommunicator);
			return serialCommunicator;
		}

		/// <summary>
		/// Iterates through all available communication ports and checks if a valid device is connected. Returns a list of all found valid devices. Attention: Sends a command \"ID#0D\" to all communication ports, in order to test if a valid device is connected.
		/// </summary>
		public static List<ISerialCommunicator> SearchDevices() => SearchDevices(AvailablePorts);

		/// <summary>
		/// Identifies each port in turn. Successes are returned; suppressed unknown devices are
		/// disposed and logged. Any other exception disposes the current communicator and every one
		/// found so far, then rethrows, so the caller never receives open ports from a failed
		/// search.
		/// </summary>
		public static List<ISerialCommunicator> SearchDevices(params string[] ports)
		{
			var serialCommunicators = new List<ISerialCommunicator>();

			Verbose("Search devices()");

			foreach (string port in ports)
			{
				SerialCommunicator serialCommunicator = new SerialCommunicator(port);
				try
				{
					Identify(serialCommunicator);
					serialCommunicators.Add(serialCommunicator);
				}
				catch (UnknownDeviceException ex) when (SuppressUnknownDeviceExceptions)
				{
					// Disposed so the port is released before the next one is tried.
					serialCommunicator.Dispose();
					Information("Unknown device on port " + port + "." + ex.Message, ex);
				}
				catch (Exception ex)
				{
					Error("Unexptected exception during device search!", ex);
					serialCommunicator.Dispose();
					foreach (var initSerialCommunicator in serialCommunicators)
						(initSerialCommunicator as SerialCommunicator).Dispose();
					throw;
				}
			}
			return serialCommunicators;
		}

		#endregion Identify device
	}
}
