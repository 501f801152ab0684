/*
 * Fills partly known device objects with catalogue data: serial and CANopen controller boards,
 * drive systems and converters. Each record is looked up by article number, index, record ID or
 * firmware. Each lookup asks the MySQL unit of work first; when that throws a MySqlException or
 * finds nothing, it falls back to the local XML store, and a record found in MySQL is also written
 * into the XML store for later use without a database connection. The CompleteDevice overloads
 * chain these lookups: the controller board record supplies the communication interface,
 * bootloader and motor driver IDs, the device's firmware selects features and compatibility
 * limits, and the drive-system overloads first run the matching board overload, then resolve the
 * drive unit and its stepper motor. Release flags come from a data-state table that is loaded once
 * per instance and cached, and messages from this class and both units of work are raised through
 * one LogEvent.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Devices;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Exceptions;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.MotorDB.MySQL;
using Zalretec.KMM.MotorDB.XML;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using Entities = Zalretec.KMM.MotorDB.Entities;

namespace Zalretec.KMM.MotorDB
{
	/// <summary>
	/// Der DBManager stellt die wichtigsten Funktionen zur Datenbeschaffung bereit.
	/// Er enthält dabei die Datenbanklogik zum Daten beziehen aus den Datenbanken.
	/// </summary>
	public class DBManager : IMotorDBManager
	{
		#region Member
		/// <summary>
		/// Product name written into a device when its controller board or drive unit record is
		/// found in neither store.
		/// </summary>
		private const string UNKNOWN_DEVICE_PRODUCTNAME = "UNKNOWN";

		/// <summary>
		/// Beinhaltet die Informationen, welche Datenstände als online freigegeben sind.
		/// </summary>
		private Dictionary<int, bool> _DataStatesToReleaseDictionary;
		/// <summary>
		/// Maps a data-state ID to its Released flag. CompleteDevice indexes it with the DataState
		/// of board, drive-unit and motor records, so each of those states must be present or the
		/// indexer throws KeyNotFoundException.
		/// </summary>
		public Dictionary<int, bool> DataStatesToReleaseDictionary
		{
			get
			{
				// Built on first access and then kept for the lifetime of this instance, so
				// data-state changes made in the database after that point are not seen. If both
				// sources fail, the cached map is empty rather than null.
				return _DataStatesToReleaseDictionary ?? (_DataStatesToReleaseDictionary = CreateDataStatesDictionary());
			}
		}
		/// <summary>
		/// Verwaltet die MySql Datenbank.
		/// </summary>
		public MySqlUnitOfWork MySqlUOW { get; }
		/// <summary>
		/// Verwaltet das lokale XML-File DBStore.
		/// </summary>
		public XmlUnitOfWork XmlUOW { get; }
		/// <summary>
		/// Diese Event tritt auf, wenn das DBManager wichtige Information, Warnungen oder Fehler veröffentlicht.
		/// </summary>
		public event LogEventHandler LogEvent;
		#endregion

		/// <summary>
		/// Erstellt eine neuen Database Manager.
		/// </summary>
		/// <param name="storePath">
		/// Pfad im Dateisystem, an dem der lokale XML Datenspeicher abgelegt werden soll, wenn eine Verbindung zur MySql Datenbank besteht.
		/// </param>
		public DBManager(string storePath)
		{
			// Both units of work are created and wired here; every lookup helper below uses them
			// in the order MySQL first, XML second.
			MySqlUOW = new MySqlUnitOfWork();

			// Forwards events with their original sender rather than this manager, so subscribers
			// can tell which store reported. With no subscriber the message is dropped.
			MySqlUOW.LogEvent += (object sender, LogEventArgs args) =>
			{
				LogEvent?.Invoke(sender, args);
			};

			// storePath is handed unchanged to the XML unit of work, which is both the fallback
			// source and the target of every StoreEntity call below.
			XmlUOW = new XmlUnitOfWork(storePath);

			// Same forwarding as for MySQL, so messages from the XML store reach the same
			// subscribers.
			XmlUOW.LogEvent += (object sender, LogEventArgs args) =>
			{
				LogEvent?.Invoke(sender, args);
			};
		}

		/// <summary>
		/// Löst das LogEvent aus.
		/// </summary>
		/// <param name="level">Die Priorität des von der Bibliothek geworfenen Ereignisses.</param>
		/// <param name="message">Die Nachricht des von der Bibliothek geworfenen Ereignisses.</param>
		/// <param name="ex">Die Exception, die beim Auftreten des entsprechenden Ereignisses geworfen wurde.</param>
		private void Log(LogLevel level, string message, Exception ex = null)
		{
			// Unlike the forwarded events, messages raised here carry this manager as sender.
			LogEvent?.Invoke(this, new LogEventArgs(level, message, ex));
		}

		/// <summary>
		/// Erstellt Booleschen Dictionary mit Informationen, welche Datenstände an Kunden übergeben werden können.
		/// </summary>
		private Dictionary<int, bool> CreateDataStatesDictionary()
		{
			// Stays null when MySQL throws, which is the signal for the XML fallback below.
			Dictionary<int, Entities.DatasetStatesEntity> datasetStatesEntities = null;
			try
			{
				datasetStatesEntities = MySqlUOW.DatasetStatesRepository.GetAll();
			} catch (MySqlException exc)
			{
				// Only MySqlException is caught; any other exception type propagates out of the
				// property getter that triggered this load.
				Log(LogLevel.Warning, "Can't load datastates from database.", exc);
			}

			// The null check treats a null result from MySQL the same as a caught exception.
			if (datasetStatesEntities == null)
			{
				// Datenstände von Xml laden
				Log(LogLevel.Info, "Load datastates from XML-Storage.");
				try
				{
					// A KeyNotFoundException from the XML store is logged and leaves the variable
					// null; other exception types are not caught.
					datasetStatesEntities = XmlUOW.DatasetStatesRepository.GetAll();
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, "Can't load datastates.", exc);
				}
			} else
			{
				foreach (var entity in datasetStatesEntities.Values)
				{
					// Mirrors every state read from MySQL into the XML store, so the offline
					// fallback holds the same table next time.
					XmlUOW.StoreEntity(entity);
				}
			}

			Dictionary<int, bool> dictionary = new Dictionary<int, bool>();
			// The empty substitute keeps the loop from failing when neither source delivered data;
			// the result is then an empty map.
			foreach (var entity in datasetStatesEntities ?? new Dictionary<int, Entities.DatasetStatesEntity>())
			{
				// Keys come from a dictionary and are therefore unique, so Add cannot hit a
				// duplicate key here.
				dictionary.Add(entity.Key, entity.Value.Released);
			}

			return dictionary;
		}

		/// <summary>
		/// Liefert alle benötigten Daten für ein CommunicationInterface, abhängig nach der übergebenen ID.
		/// </summary>
		/// <param name="id">Die CommunicationInterfacesID nach der gesucht werden soll.</param>
		/// <returns>Die CommunicationInterface.</returns>
		private Entities.CommunicationInterfacesEntity GetCommunicationInterfaceEntity(int id)
		{
			// Same two-stage pattern as the data states: MySQL first, XML on an exception or a
			// null result, and a MySQL hit copied into the XML store.
			Entities.CommunicationInterfacesEntity entity = null;
			try
			{
				entity = MySqlUOW.CommunicationInterfacesRepository.GetByID(id);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string.Format("Can't load bootloader with ID {0} from database.", id), exc);
			}

			// A null here covers both a MySQL error and an ID that MySQL does not know; in both
			// cases the XML copy is tried.
			if (entity == null)
			{
				// CommunicationInterface von Xml laden
				Log(LogLevel.Info, string.Format("Load data for bootloader with ID {0} from XML-Storage.", id));
				try
				{
					entity = XmlUOW.CommunicationInterfacesRepository.GetByID(id);
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, string.Format("Can't load bootloader with ID {0}.", id), exc);
				}
			} else
			{
				// Writes the fresh record into the local store so the same lookup can succeed
				// later without a database connection.
				XmlUOW.StoreEntity(entity);
			}

			// Null means neither store delivered the record; the CompleteDevice callers then log
			// and leave the dependent fields unchanged.
			return entity;
		}
		/// <summary>
		/// Liefert alle benötigten Daten für ein Bootloader, abhängig nach der übergebenen ID.
		/// </summary>
		/// <param name="id">Die Bootloader-ID nach der gesucht werden soll.</param>
		/// <returns>Der Bootloader.</returns>
		private Entities.BootloadersEntity GetBootloaderEntity(int id)
		{
			// Same lookup pattern, keyed by the bootloader ID from the controller board record.
			Entities.BootloadersEntity entity = null;
			try
			{
				entity = MySqlUOW.BootloadersRepository.GetByID(id);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string.Format("Can't load bootloader with ID {0} from database.", id), exc);
			}

			if (entity == null)
			{
				// Bootloader von Xml laden
				Log(LogLevel.Info, string.Format("Load data for bootloader with ID {0} from XML-Storage.", id));
				try
				{
					entity = XmlUOW.BootloadersRepository.GetByID(id);
				} catch (KeyNotFoundException exc)
				{
					// A bootloader missing from both stores is logged at Critical level, while
					// most other lookups log such a miss at Error.
					Log(LogLevel.Critical, string.Format("Can't load bootloader with ID {0}.", id), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			return entity;
		}
		/// <summary>
		/// Liefert alle benötigten Daten für einen Motortreiber, abhängig nach der übergebenen ID.
		/// </summary>
		/// <param name="id">Die Motortreiber-ID nach der gesucht werden soll.</param>
		/// <returns>Der Treiber.</returns>
		private Entities.MotorDriversEntity GetMotorDriverEntity(int id)
		{
			// Same lookup pattern, keyed by the motor driver ID from the controller board record.
			Entities.MotorDriversEntity entity = null;
			try
			{
				entity = MySqlUOW.MotorDriversRepository.GetByID(id);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string.Format("Can't load bootloader with ID {0} from database.", id), exc);
			}

			if (entity == null)
			{
				// Motortreiber von Xml laden
				Log(LogLevel.Info, string.Format("Load data for bootloader with ID {0} from XML-Storage.", id));
				try
				{
					entity = XmlUOW.MotorDriversRepository.GetByID(id);
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, string.Format("Can't load bootloader with ID {0}.", id), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			return entity;
		}
		/// <summary>
		/// Liefert alle benötigten Daten für eine Controllerboard, abhängig nach der übergebenen Artikelnummer.
		/// </summary>
		/// <param name="articleNumber">Die Artikelnummer des Controllerboards.</param>
		/// <param name="articleIndex">Der Artikelindex des Controllerboards.</param>
		/// <returns>Die Controllerboard.</returns>
		private Entities.ControllerBoardsEntity GetControllerBoardEntity(int articleNumber, byte articleIndex)
		{
			// Keyed by the pair of article number and article index; both must match, and the same
			// pair is passed to the XML repository.
			Entities.ControllerBoardsEntity entity = null;
			try
			{
				entity = MySqlUOW.ControllerBoardsRepository.GetByArticleNumber(articleNumber, articleIndex);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string
					.Format("Can't load controllerboard entity from database for article {0}.{1}.", articleNumber, articleIndex), exc);
			}

			if (entity == null)
			{
				// Controllerboard von Xml laden
				Log(LogLevel.Info, string.Format("Load data for controllerboard {0}.{1} from XML-Storage.", articleNumber, articleIndex));
				try
				{
					entity = XmlUOW.ControllerBoardsRepository.GetByArticleNumber(articleNumber, articleIndex);
				} catch (KeyNotFoundException exc)
				{
					// Also logged at Critical level. The calling CompleteDevice overload then
					// marks the device unknown and stops.
					Log(LogLevel.Critical, string.Format("Can't load controllerboard data for {0}.{1}.",
						articleNumber
						, articleIndex), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			return entity;
		}
		/// <summary>
		/// Liefert alle benötigten Daten für einen Antriebsstrang, abhängig nach der übergebenen Artikelnummer.
		/// </summary>
		/// <param name="articleNumber">Die Artikelnummer des Antriebsstrangs.</param>
		/// <param name="articleIndex">Der Artikelindex des Antriebsstrangs.</param>
		/// <returns>Der Antriebsstrang.</returns>
		private Entities.DriveSystemsEntity GetDriveSystemsEntity(int articleNumber, byte articleIndex)
		{
			// Same pattern as the controller board lookup, keyed by the drive unit's own article
			// number and index.
			Entities.DriveSystemsEntity entity = null;
			try
			{
				entity = MySqlUOW.DriveSystemsRepository.GetByArticleNumber(articleNumber, articleIndex);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string
					.Format("Can't load drive unit entity from database for article {0}.{1}.", articleNumber, articleIndex), exc);
			}

			if (entity == null)
			{
				// Antriebsstrang von Xml laden
				Log(LogLevel.Info, string.Format("Load data for drive unit {0}.{1} from XML-Storage.", articleNumber, articleIndex));
				try
				{
					entity = XmlUOW.DriveSystemsRepository.GetByArticleNumber(articleNumber, articleIndex);
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, string.Format("Can't load data for drive unit {0}.{1}.", articleNumber, articleIndex), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			return entity;
		}
		/// <summary>
		/// Liefert die Funktionen einer Firmware, abhängig nach Firmwareartikel und Version.
		/// </summary>
		/// <param name="firmwareArticleNumber">Die Artikelnummer der Firmware.</param>
		/// <param name="version">Die Version der Firmware.</param>
		/// <returns>Die Funktionen der Firmware.</returns>
		private Entities.FwFeaturesEntity GetFwFeaturesEntity(int firmwareArticleNumber, Version version)
		{
			// Keyed by firmware article number plus the full Version value; the MySQL and XML
			// repositories receive the same pair.
			Entities.FwFeaturesEntity entity = null;
			try
			{
				entity = MySqlUOW.FwFeaturesRepository.Get(firmwareArticleNumber, version);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string.Format("Can't load features for firmware {0}, version {1} from database.", firmwareArticleNumber, version), exc);
			}

			if (entity == null)
			{
				// Funktionen der Firmware von Xml laden
				Log(LogLevel.Info, string.Format("Load features for firmware {0}, version {1} from XML-Storage.", firmwareArticleNumber, version));
				try
				{
					entity = XmlUOW.FeaturesRepository.Get(firmwareArticleNumber, version);
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, string.Format("Can't load features for firmware {0}, Version {1}.", firmwareArticleNumber, version), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			return entity;
		}
		/// <summary>
		/// Liefert alle benötigten Hardware-Firmware Kompatibilitätsdaten, abhängig nach der übergebenen Kombination.
		/// </summary>
		/// <param name="controllerBoardID">Die Controllerboard-ID nach der gesucht werden soll.</param>
		/// <param name="firmwareArticleNumber">Der Firmwareartikel nach dem gesucht werden soll.</param>
		/// <returns>Der HW FW Kompatibilität.</returns>
		private Entities.HwFwCompatibilitiesEntity GetHwFwCompatibilitiesEntity(int controllerBoardID, int firmwareArticleNumber)
		{
			Entities.HwFwCompatibilitiesEntity entity = null;
			try
			{
				// The first and third arguments are MySQL column names. The record must match both
				// the controller board ID and the firmware article number.
				entity = MySqlUOW.HwFwCompatibilitiesRepository.GetBy2ColumnAnd2Value("ControllerBoard", controllerBoardID, "FirmwareArticleNumber"
					, firmwareArticleNumber);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string
					.Format("Can't load HwFwCompatibilities entity from database for controller board id {0}.", controllerBoardID), exc);
			}

			if (entity == null)
			{
				// HwFwCompatibilities von Xml laden
				Log(LogLevel.Info, string.Format("Load data for HwFwCompatibilities with controller board id {0} from XML-Storage.", controllerBoardID));
				try
				{
					// The XML lookup takes the same two values in the same order as the MySQL
					// query, board ID first.
					entity = XmlUOW.HwFwCompatibilitiesRepository.GetByLineBy2Values(controllerBoardID, firmwareArticleNumber);
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, string
						.Format("Can't load data for HwFwCompatibilities for controller board id {0}.", controllerBoardID), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			return entity;
		}
		/// <summary>
		/// Liefert zusätzliche Informationen zu Analog-Input Sequenzen, abhängig nach der übergebenen ID.
		/// </summary>
		/// <param name="sequenceSnippetsID">Die SequenceSnippetsID nach der gesucht werden soll.</param>
		/// <returns>Das SequenceSnippets.</returns>
		private Entities.SequenceSnippetsEntity GetSequenceSnippetsEntity(int sequenceSnippetsID)
		{
			// Same lookup pattern, keyed by the SequenceSnippetsID stored with the firmware
			// features.
			Entities.SequenceSnippetsEntity entity = null;
			try
			{
				entity = MySqlUOW.SequenceSnippetsRepository.GetByID(sequenceSnippetsID);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string.Format("Can't load SequenceSnippets entity from database with ID={0}.", sequenceSnippetsID), exc);
			}

			if (entity == null)
			{
				// SequenceSnippets von Xml laden
				Log(LogLevel.Info, string.Format("Load data for SequenceSnippets with ID={0} from XML-Storage.", sequenceSnippetsID));
				try
				{
					entity = XmlUOW.SequenceSnippetsRepository.GetByID(sequenceSnippetsID);
					entity.AnalogInputValueConverted.Replace("&gt;", ">");
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, string.Format("Can't load data for SequenceSnippets with ID={0}.", sequenceSnippetsID), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			// May be null when neither store has the ID; the CompleteDevice callers then use an
			// empty analog-input string.
			return entity;
		}
		/// <summary>
		/// Liefert alle benötigten Daten für einen Motor, abhängig nach der übergebenen ID.
		/// </summary>
		/// <param name="id">Die Motor-ID nach der gesucht werden soll.</param>
		/// <returns>Der Motor.</returns>
		private Entities.StepperMotorsEntity GetMotorEntity(int id)
		{
			// Same lookup pattern for the stepper motor referenced by a drive unit record.
			Entities.StepperMotorsEntity entity = null;
			try
			{
				entity = MySqlUOW.StepperMotorsRepository.GetByID(id);
			} catch (MySqlException exc)
			{
				Log(LogLevel.Warning, string.Format("Can't load motor with ID {0} from database.", id), exc);
			}

			if (entity == null)
			{
				// Motor von Xml laden
				Log(LogLevel.Info, string.Format("Load data for motor with ID {0} from XML-Storage.", id));
				try
				{
					entity = XmlUOW.StepperMotorsRepository.GetByID(id);
				} catch (KeyNotFoundException exc)
				{
					Log(LogLevel.Error, string.Format("Can't load motor data for ID {0}.", id), exc);
				}
			} else
			{
				XmlUOW.StoreEntity(entity);
			}

			return entity;
		}

		/// <summary>
		/// Füllt alle benötigten Daten für einen seriellen ControllerBoard.
		/// </summary>
		/// <param name="device">Die SerialControllerBoard, die vervollständigt werden soll.</param>
		public void CompleteDevice(ExtendedSerialControllerBoard device)
		{
			// ControllerBoard
			Entities.ControllerBoardsEntity cbEntity = GetControllerBoardEntity(device.ArticleNumber, device.ArticleIndex);

			// Without a board record none of the referenced IDs are known. In that case the method
			// marks the device unknown, disposes it, logs and returns without throwing.
			if (cbEntity != null)
			{
				device.ArticleDesignation = cbEntity.ArticleDesignation;
				device.ArticleDescription = cbEntity.ArticleDescription;
				// The processor comes from the board record but is stored on the device's firmware
				// object.
				device.Firmware.Processor = cbEntity.MicroController;
				device.ProductName = cbEntity.ProductName;
				// Throws KeyNotFoundException if the record's data state is missing from the
				// release table.
				device.IsDriverReleased = DataStatesToReleaseDictionary[cbEntity.DataState];
				device.IsDriverKnown = true;
				device.RatedVoltage = cbEntity.RatedVoltage;
				device.MinVoltage = cbEntity.MinVoltage;
				device.MaxVoltage = cbEntity.MaxVoltage;
				device.RatedCurrent = cbEntity.RatedCurrent;
				// A fresh map replaces any earlier IOs, and slots whose type is None are left out.
				// For example, IO1 and IO3 typed and all others None gives a map with keys 1 and 3
				// only.
				device.IOs = new Dictionary<int, IoTypes>();
				if (cbEntity.IO1 != (int)IoTypes.None)
				{
					device.IOs.Add(1, (IoTypes)cbEntity.IO1);
				}
				if (cbEntity.IO2 != (int)IoTypes.None)
				{
					device.IOs.Add(2, (IoTypes)cbEntity.IO2);
				}
				if (cbEntity.IO3 != (int)IoTypes.None)
				{
					device.IOs.Add(3, (IoTypes)cbEntity.IO3);
				}
				if (cbEntity.IO4 != (int)IoTypes.None)
				{
					device.IOs.Add(4, (IoTypes)cbEntity.IO4);
				}
				if (cbEntity.IO5 != (int)IoTypes.None)
				{
					device.IOs.Add(5, (IoTypes)cbEntity.IO5);
				}
				if (cbEntity.IO6 != (int)IoTypes.None)
				{
					device.IOs.Add(6, (IoTypes)cbEntity.IO6);
				}
				if (cbEntity.IO7 != (int)IoTypes.None)
				{
					device.IOs.Add(7, (IoTypes)cbEntity.IO7);
				}
				if (cbEntity.IO8 != (int)IoTypes.None)
				{
					device.IOs.Add(8, (IoTypes)cbEntity.IO8);
				}
				// new Uri throws UriFormatException for a non-empty link that is not a valid
				// absolute URI; a null or empty link yields null.
				device.ControllerDatasheetLink = string.IsNullOrEmpty(cbEntity.DatasheetLink) ? null : new Uri(cbEntity.DatasheetLink);
			} else
			{
				device.ProductName = UNKNOWN_DEVICE_PRODUCTNAME;
				device.IsDriverKnown = false;
				device.Dispose();

				// {1:000} pads the article index to three digits, so index 7 prints as 007.
				string msg = string.Format("Can't load entity for serial controllerboard {0}.{1:000} from database!", device.ArticleNumber, device.ArticleIndex);
				Log(LogLevel.Error, msg);
				return;
			}

			// CommunicationInterface
			Entities.CommunicationInterfacesEntity ciEntity = GetCommunicationInterfaceEntity(cbEntity.UserInterfaceRID);

			// The interface ID comes from the board record, so this and the following lookups run
			// only after the board step has succeeded.
			if (ciEntity != null)
			{
				device.UserInterface = ciEntity.Designation;
				// TryCreate turns a malformed or relative link into null instead of throwing,
				// unlike the datasheet link above.
				device.ProtocolLink = !string.IsNullOrWhiteSpace(ciEntity.ProtocolLink) && Uri.TryCreate(ciEntity.ProtocolLink, UriKind.Absolute, out Uri result)
					? result : null;

			} else
			{
				// A missing communication interface, bootloader, motor driver or feature set is
				// only logged; the method carries on and leaves those device fields as they were.
				Log(LogLevel.Error, string.Format("Can't load entity for CommunicationInterface with ID {0}", cbEntity.UserInterfaceRID));
			}

			// Bootloader
			Entities.BootloadersEntity blEntity = GetBootloaderEntity(cbEntity.BootloaderRID);

			if (blEntity != null)
			{
				device.Bootloader.ArticleDesignation = blEntity.Designation;
				device.Bootloader.FileName = blEntity.Filename;

			} else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for bootloader with ID {0}", cbEntity.BootloaderRID));
			}

			// MotorDriver
			Entities.MotorDriversEntity mdEntity = GetMotorDriverEntity(cbEntity.MotorDriverRID);

			if (mdEntity != null)
			{
				// The micro-step bit masks of the record are decoded into lists by
				// GetMotorDriverInfo.
				device.MotorDriver = GetMotorDriverInfo(mdEntity);
			} else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for motordriver with ID {0}", cbEntity.MotorDriverRID));
			}

			// Funktionen der Firmware
			Entities.FwFeaturesEntity fwFeaturesEntity = GetFwFeaturesEntity(device.Firmware.ArticleNumber, device.Firmware.Version);

			// The feature lookup uses the firmware article number and version already on the
			// device, not data from the board record.
			if (fwFeaturesEntity != null)
			{
				device.SupportedFeatures = fwFeaturesEntity.Features;
				// Only an exactly empty string keeps the device's current linker script; a null
				// from the record is assigned as it is.
				device.Firmware.LinkerScript = fwFeaturesEntity.LinkerScript != string.Empty ? fwFeaturesEntity.LinkerScript : device.Firmware.LinkerScript;
				device.Firmware.StartupScript = fwFeaturesEntity.StartupScript;
				try
				{
					// The kilobyte count is cast to UserSize, and 0 is written if that step
					// throws.
					device.UserSize = (UserSize)fwFeaturesEntity.UserSizeKB;
				} catch
				{
					// user size not found in firmware features.
					device.UserSize = 0;
				}
			} else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for FwFeature ({0}, {1})", device.Firmware.ArticleNumber, device.Firmware.Version));
			}

			// HardwareFirmware Kompatibilität
			Entities.HwFwCompatibilitiesEntity hwFwCompatibilitiesEntity = GetHwFwCompatibilitiesEntity(cbEntity.ID, device.Firmware.ArticleNumber);

			// If no compatibility record exists, both version limits keep their previous values
			// and nothing is logged.
			if (hwFwCompatibilitiesEntity != null)
			{
				// The packed value holds major in bits 12 to 15, minor in bits 8 to 11 and build
				// in bits 0 to 7. Example: 0x1203 gives (0x1203 >> 12) & 0xF = 1, (0x1203 >> 8) &
				// 0xF = 2 and 0x1203 & 0xFF = 3, so version 1.2.3.
				device.FwVersionMin = new Version(
					(hwFwCompatibilitiesEntity.FirmwareVersionMin >> 12) & 0xF
					, (hwFwCompatibilitiesEntity.FirmwareVersionMin >> 8) & 0xF
					, hwFwCompatibilitiesEntity.FirmwareVersionMin & 0xFF);
				// Same decoding for the upper limit.
				device.FwVersionMax = new Version(
					(hwFwCompatibilitiesEntity.FirmwareVersionMax >> 12) & 0xF
					, (hwFwCompatibilitiesEntity.FirmwareVersionMax >> 8) & 0xF
					, hwFwCompatibilitiesEntity.FirmwareVersionMax & 0xFF);
			}

			// Sequence-Snippets
			if (fwFeaturesEntity != null) // Sequence ist bei Firmwarezuordnung gespeichert
			{
				// The snippets ID comes from the features record, which is why this block runs
				// only when features were found.
				Entities.SequenceSnippetsEntity sequenceSnippetEntity = GetSequenceSnippetsEntity(fwFeaturesEntity.SequenceSnippetsID);

				// A missing snippets record yields an empty string for the analog input value
				// rather than null.
				device.SequenceSnippets = new SequenceSnippets
				{
					AnalogInputValue = sequenceSnippetEntity != null ? sequenceSnippetEntity.AnalogInputValueConverted : ""
				};
			}
		}
		/// <summary>
		/// Füllt alle benötigten Daten für einen seriellen Motorantriebsstrang.
		/// </summary>
		/// <param name="device">Der SerialDriveSystem, der vervollständigt werden soll.</param>
		public void CompleteDevice(SerialDriveSystem device)
		{
			// Completes the controller-board part first. This method then continues with the drive
			// unit even if that step returned early.
			CompleteDevice((ExtendedSerialControllerBoard)device);

			// The drive unit is looked up by its own article number and index, separate from the
			// board's.
			Entities.DriveSystemsEntity dsEntity = GetDriveSystemsEntity(device.DriveUnitArticleNumber, device.DriveUnitArticleIndex);

			if (dsEntity != null)
			{
				device.DriveUnitArticleDesignation = dsEntity.ArticleDesignation;
				device.DriveUnitArticleDescription = dsEntity.ArticleDescription;
				device.DriveUnitProductName = dsEntity.ProductName;
				// Like the board's release flag, this needs the drive unit's data state to be in
				// the release table.
				device.IsDriveUnitReleased = DataStatesToReleaseDictionary[dsEntity.DataState];
				device.IsDriveUnitKnown = true;
				// Each IoMasks flag set in RoutedIOs copies the board's type for that IO number.
				// The board's IOs map must contain that number, meaning the board record gives it
				// a type other than None; otherwise the indexer throws KeyNotFoundException.
				device.RoutedIOs = new Dictionary<int, IoTypes>();
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO1) != 0)
				{
					device.RoutedIOs.Add(1, device.IOs[1]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO2) != 0)
				{
					device.RoutedIOs.Add(2, device.IOs[2]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO3) != 0)
				{
					device.RoutedIOs.Add(3, device.IOs[3]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO4) != 0)
				{
					device.RoutedIOs.Add(4, device.IOs[4]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO5) != 0)
				{
					device.RoutedIOs.Add(5, device.IOs[5]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO6) != 0)
				{
					device.RoutedIOs.Add(6, device.IOs[6]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO7) != 0)
				{
					device.RoutedIOs.Add(7, device.IOs[7]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO8) != 0)
				{
					device.RoutedIOs.Add(8, device.IOs[8]);
				}
			} else
			{
				device.DriveUnitProductName = UNKNOWN_DEVICE_PRODUCTNAME;
				device.IsDriveUnitKnown = false;
				// Disposes and returns without throwing, as for an unknown controller board.
				device.Dispose();

				string msg = string.Format("Can't load entity for serial drive system {0}.{1:000} from database!", device.DriveUnitArticleNumber, device.DriveUnitArticleIndex);
				Log(LogLevel.Error, msg);
				return;
			}

			// Motor
			Entities.StepperMotorsEntity mEntity = GetMotorEntity(dsEntity.StepperMotorRID);

			// The motor is the only lookup whose absence throws instead of just being logged.
			if (mEntity != null)
			{
				// The motor's release flag comes from its own data state, independent of the board
				// and drive unit flags.
				device.IsMotorReleased = DataStatesToReleaseDictionary[mEntity.DataState];
				// Each field of the record is copied one to one. DatasheetLink follows the same
				// Uri rule as the controller datasheet and can throw on a malformed link.
				device.Motor = new StepperMotor
				{
					ArticleNumber = mEntity.ArticleNumber,
					ArticleIndex = mEntity.ArticleIndex,
					ArticleDesignation = mEntity.ArticleDesignation,
					ArticleDescription = mEntity.ArticleDescription,
					ProductName = mEntity.ProductName,
					DatasheetLink = string.IsNullOrEmpty(mEntity.DatasheetLink) ? null : new Uri(mEntity.DatasheetLink),
					RatedCurrent = mEntity.RatedCurrent,
					Inductance = mEntity.Inductance,
					Resistance = mEntity.Resistance,
					GearFactor = mEntity.GearFactor,
					MaxSpeedVoltageMode = mEntity.MaxSpeedVoltageMode,
					MaxSpeedCurrentMode = mEntity.MaxSpeedCurrentMode,
					NofLeads = mEntity.NofLeads,
					Height = mEntity.Height,
					Width = mEntity.Width,
					Length = mEntity.Length,
					ShaftDiameter = mEntity.ShaftDiameter,
					ShaftLength = mEntity.ShaftLength,
					Weight = mEntity.Weight,
					HoldingTorque = mEntity.HoldingTorque,
					StepSize = mEntity.StepSize,
					MotorConstant = mEntity.MotorConstant,
					LinearMotor = mEntity.LinearMotor
				};
			} else
			{
				// The device is disposed before the exception is built, so a caller catching
				// MotorDBException holds a disposed device.
				device.Dispose();

				// The same text goes into the log entry and the exception, with the drive unit
				// index padded to three digits.
				string msg = $"Can't load entity for motor with ID {dsEntity.StepperMotorRID}.\n" + $"Can't load serial drive unit {device.DriveUnitArticleNumber}.{device.DriveUnitArticleIndex:000}.";
				MotorDBException e = new MotorDBException(msg);

				Log(LogLevel.Critical, msg, e);
				// The logged exception instance is the one thrown; callers must expect
				// MotorDBException here, unlike for every other missing record.
				throw e;
			}
		}
		/// <summary>
		/// Füllt alle benötigten Daten für einen CANopen-Konverter.
		/// </summary>
		/// <param name="device">Der CANopen-Konverter, der vervollständigt werden soll.</param>
		public void CompleteDevice(ExtendedCANOpenConverter device)
		{
			// ControllerBoard
			Entities.ControllerBoardsEntity cbEntity = GetControllerBoardEntity(device.ArticleNumber, device.ArticleIndex);

			// Converters take only identity, release flag and processor from the board record: no
			// voltages, IOs or datasheet link.
			if (cbEntity != null)
			{
				device.ArticleDesignation = cbEntity.ArticleDesignation;
				device.ArticleDescription = cbEntity.ArticleDescription;
				device.Firmware.Processor = cbEntity.MicroController;
				device.ProductName = cbEntity.ProductName;
				device.IsDriverReleased = DataStatesToReleaseDictionary[cbEntity.DataState];
				device.IsDriverKnown = true;
			} else
			{
				device.ProductName = UNKNOWN_DEVICE_PRODUCTNAME;
				// Unlike the serial overload, the converter is not disposed when its record is
				// missing.
				device.IsDriverKnown = false;

				string msg = string.Format("Can't load entity for  CANopen converter {0}.{1:000} from database!", device.ArticleNumber, device.ArticleIndex);
				Log(LogLevel.Error, msg);
				return;
			}

			// CommunicationInterface
			Entities.CommunicationInterfacesEntity ciEntity = GetCommunicationInterfaceEntity(cbEntity.UserInterfaceRID);

			if (ciEntity != null)
			{
				device.UserInterface = ciEntity.Designation;
				device.ProtocolLink = !string.IsNullOrWhiteSpace(ciEntity.ProtocolLink) && Uri.TryCreate(ciEntity.ProtocolLink, UriKind.Absolute, out Uri result)
					? result : null;

			} else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for CommunicationInterface with ID {0}", cbEntity.UserInterfaceRID));
			}

			// Bootloader
			Entities.BootloadersEntity blEntity = GetBootloaderEntity(cbEntity.BootloaderRID);

			// Converters get a bootloader but no motor driver lookup.
			if (blEntity != null)
			{
				device.Bootloader.ArticleDesignation = blEntity.Designation;
				device.Bootloader.FileName = blEntity.Filename;

			} else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for bootloader with ID {0}", cbEntity.BootloaderRID));
			}

			// Funktionen der Firmware
			Entities.FwFeaturesEntity fwFeaturesEntity = GetFwFeaturesEntity(device.Firmware.ArticleNumber, device.Firmware.Version);
			// Converters take features and scripts, but the user size and sequence snippets are
			// not set for them.
			if (fwFeaturesEntity != null)
			{
				device.SupportedFeatures = fwFeaturesEntity.Features;
				device.Firmware.LinkerScript = fwFeaturesEntity.LinkerScript != string.Empty ? fwFeaturesEntity.LinkerScript : device.Firmware.LinkerScript;
				device.Firmware.StartupScript = fwFeaturesEntity.StartupScript;
			} else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for FwFeature ({0}, {1})", device.Firmware.ArticleNumber, device.Firmware.Version));
			}

			// HardwareFirmware Kompatibilität
			Entities.HwFwCompatibilitiesEntity hwFwCompatibilitiesEntity = GetHwFwCompatibilitiesEntity(cbEntity.ID, device.Firmware.ArticleNumber);

			if (hwFwCompatibilitiesEntity != null)
			{
				// Same packed-version decoding as in the serial board overload, e.g. 0x1203
				// becomes 1.2.3.
				device.FwVersionMin = new Version(
					(hwFwCompatibilitiesEntity.FirmwareVersionMin >> 12) & 0xF
					, (hwFwCompatibilitiesEntity.FirmwareVersionMin >> 8) & 0xF
					, hwFwCompatibilitiesEntity.FirmwareVersionMin & 0xFF);
				device.FwVersionMax = new Version(
					(hwFwCompatibilitiesEntity.FirmwareVersionMax >> 12) & 0xF
					, (hwFwCompatibilitiesEntity.FirmwareVersionMax >> 8) & 0xF
					, hwFwCompatibilitiesEntity.FirmwareVersionMax & 0xFF);
			}
		}
		/// <summary>
		/// Füllt alle benötigten Daten für einen CANopen ControllerBoard.
		/// </summary>
		/// <param name="device">Die CANopen ControllerBoard, die vervollständigt werden soll.</param>
		public void CompleteDevice(ExtendedCANOpenControllerBoard device)
		{
			// ControllerBoard
			Entities.ControllerBoardsEntity cbEntity = GetControllerBoardEntity(device.ArticleNumber, device.ArticleIndex);

			// Fills the same board fields, IO map and datasheet link as the serial board overload.
			if (cbEntity != null)
			{
				device.ArticleDesignation = cbEntity.ArticleDesignation;
				device.ArticleDescription = cbEntity.ArticleDescription;
				device.Firmware.Processor = cbEntity.MicroController;
				device.ProductName = cbEntity.ProductName;
				device.IsDriverReleased = DataStatesToReleaseDictionary[cbEntity.DataState];
				device.IsDriverKnown = true;
				device.RatedVoltage = cbEntity.RatedVoltage;
				device.MinVoltage = cbEntity.MinVoltage;
				device.MaxVoltage = cbEntity.MaxVoltage;
				device.RatedCurrent = cbEntity.RatedCurrent;
				device.IOs = new Dictionary<int, IoTypes>();
				if (cbEntity.IO1 != (int)IoTypes.None)
				{
					device.IOs.Add(1, (IoTypes)cbEntity.IO1);
				}
				if (cbEntity.IO2 != (int)IoTypes.None)
				{
					device.IOs.Add(2, (IoTypes)cbEntity.IO2);
				}
				if (cbEntity.IO3 != (int)IoTypes.None)
				{
					device.IOs.Add(3, (IoTypes)cbEntity.IO3);
				}
				if (cbEntity.IO4 != (int)IoTypes.None)
				{
					device.IOs.Add(4, (IoTypes)cbEntity.IO4);
				}
				if (cbEntity.IO5 != (int)IoTypes.None)
				{
					device.IOs.Add(5, (IoTypes)cbEntity.IO5);
				}
				if (cbEntity.IO6 != (int)IoTypes.None)
				{
					device.IOs.Add(6, (IoTypes)cbEntity.IO6);
				}
				if (cbEntity.IO7 != (int)IoTypes.None)
				{
					device.IOs.Add(7, (IoTypes)cbEntity.IO7);
				}
				if (cbEntity.IO8 != (int)IoTypes.None)
				{
					device.IOs.Add(8, (IoTypes)cbEntity.IO8);
				}

				device.ControllerDatasheetLink = string.IsNullOrEmpty(cbEntity.DatasheetLink) ? null : new Uri(cbEntity.DatasheetLink);
			}
			else
			{
				device.ProductName = UNKNOWN_DEVICE_PRODUCTNAME;
				// The device is not disposed on this path, unlike the serial board overload.
				device.IsDriverKnown = false;

				string msg = string.Format("Can't load entity for  CANopen controllerboard {0}.{1:000} from database!", device.ArticleNumber, device.ArticleIndex);
				Log(LogLevel.Error, msg);
				return;
			}

			// CommunicationInterface
			Entities.CommunicationInterfacesEntity ciEntity = GetCommunicationInterfaceEntity(cbEntity.UserInterfaceRID);

			if (ciEntity != null)
			{
				device.UserInterface = ciEntity.Designation;
				device.ProtocolLink = !string.IsNullOrWhiteSpace(ciEntity.ProtocolLink) && Uri.TryCreate(ciEntity.ProtocolLink, UriKind.Absolute, out Uri result)
					? result : null;
			}
			else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for CommunicationInterface with ID {0}", cbEntity.UserInterfaceRID));
			}

			// Bootloader
			Entities.BootloadersEntity blEntity = GetBootloaderEntity(cbEntity.BootloaderRID);

			if (blEntity != null)
			{
				device.Bootloader.ArticleDesignation = blEntity.Designation;
				device.Bootloader.FileName = blEntity.Filename;
			}
			else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for bootloader with ID {0}", cbEntity.BootloaderRID));
			}

			// MotorDriver
			Entities.MotorDriversEntity mdEntity = GetMotorDriverEntity(cbEntity.MotorDriverRID);

			if (mdEntity != null)
			{
				device.MotorDriver = GetMotorDriverInfo(mdEntity);
			}
			else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for motordriver with ID {0}", cbEntity.MotorDriverRID));
			}

			// Funktionen der Firmware
			Entities.FwFeaturesEntity fwFeaturesEntity = GetFwFeaturesEntity(device.Firmware.ArticleNumber, device.Firmware.Version);

			if (fwFeaturesEntity != null)
			{
				device.SupportedFeatures = fwFeaturesEntity.Features;
				device.Firmware.LinkerScript = fwFeaturesEntity.LinkerScript != string.Empty ? fwFeaturesEntity.LinkerScript : device.Firmware.LinkerScript;
				device.Firmware.StartupScript = fwFeaturesEntity.StartupScript;
				try
				{
					// Same user-size rule as the serial board: the cast result, or 0 if that step
					// throws.
					device.UserSize = (UserSize)fwFeaturesEntity.UserSizeKB;
				} catch
				{
					// user size not found in firmware features.
					device.UserSize = 0;
				}
			}
			else
			{
				Log(LogLevel.Error, string.Format("Can't load entity for FwFeature ({0}, {1})", device.Firmware.ArticleNumber, device.Firmware.Version));
			}

			// HardwareFirmware Kompatibilität
			Entities.HwFwCompatibilitiesEntity hwFwCompatibilitiesEntity = GetHwFwCompatibilitiesEntity(cbEntity.ID, device.Firmware.ArticleNumber);

			if (hwFwCompatibilitiesEntity != null)
			{
				device.FwVersionMin = new Version(
					(hwFwCompatibilitiesEntity.FirmwareVersionMin >> 12) & 0xF
					, (hwFwCompatibilitiesEntity.FirmwareVersionMin >> 8) & 0xF
					, hwFwCompatibilitiesEntity.FirmwareVersionMin & 0xFF);
				device.FwVersionMax = new Version(
					(hwFwCompatibilitiesEntity.FirmwareVersionMax >> 12) & 0xF
					, (hwFwCompatibilitiesEntity.FirmwareVersionMax >> 8) & 0xF
					, hwFwCompatibilitiesEntity.FirmwareVersionMax & 0xFF);
			}

			//Sequence-Snippets
			if (fwFeaturesEntity != null) // Sequence ist bei Firmwarezuordnung gespeichert
			{
				// Runs only with a feature record, as in the serial board overload.
				Entities.SequenceSnippetsEntity sequenceSnippetEntity = GetSequenceSnippetsEntity(fwFeaturesEntity.SequenceSnippetsID);

				device.SequenceSnippets = new SequenceSnippets
				{
					AnalogInputValue = sequenceSnippetEntity != null ? sequenceSnippetEntity.AnalogInputValueConverted : ""
				};
			}
		}
		/// <summary>
		/// Füllt alle benötigten Daten für einen CANopen Motorantriebsstrang.
		/// </summary>
		/// <param name="device">Der CANOpenDriveSystem, der vervollständigt werden soll.</param>
		public void CompleteDevice(CANOpenDriveSystem device)
		{
			// Runs the CANopen board completion first; the drive-unit lookup below happens even
			// when that returned early.
			CompleteDevice((ExtendedCANOpenControllerBoard)device);

			Entities.DriveSystemsEntity dsEntity = GetDriveSystemsEntity(device.DriveUnitArticleNumber, device.DriveUnitArticleIndex);

			if (dsEntity != null)
			{
				device.DriveUnitArticleDesignation = dsEntity.ArticleDesignation;
				device.DriveUnitArticleDescription = dsEntity.ArticleDescription;
				device.DriveUnitProductName = dsEntity.ProductName;
				device.IsDriveUnitReleased = DataStatesToReleaseDictionary[dsEntity.DataState];
				device.IsDriveUnitKnown = true;
				// Same routing rule as the serial drive system: every routed IO number must exist
				// in the board's IOs map.
				device.RoutedIOs = new Dictionary<int, IoTypes>();
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO1) != 0)
				{
					device.RoutedIOs.Add(1, device.IOs[1]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO2) != 0)
				{
					device.RoutedIOs.Add(2, device.IOs[2]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO3) != 0)
				{
					device.RoutedIOs.Add(3, device.IOs[3]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO4) != 0)
				{
					device.RoutedIOs.Add(4, device.IOs[4]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO5) != 0)
				{
					device.RoutedIOs.Add(5, device.IOs[5]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO6) != 0)
				{
					device.RoutedIOs.Add(6, device.IOs[6]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO7) != 0)
				{
					device.RoutedIOs.Add(7, device.IOs[7]);
				}
				if ((dsEntity.RoutedIOs & (int)IoMasks.IO8) != 0)
				{
					device.RoutedIOs.Add(8, device.IOs[8]);
				}
			}
			else
			{
				// No Dispose on this path, unlike the serial drive-system overload.
				device.DriveUnitProductName = UNKNOWN_DEVICE_PRODUCTNAME;
				device.IsDriveUnitKnown = false;

				string msg = string.Format("Can't load entity for  CANopen drive system {0}.{1:000} from database!", device.DriveUnitArticleNumber, device.DriveUnitArticleIndex);
				Log(LogLevel.Error, msg);
				return;
			}

			// Motor
			Entities.StepperMotorsEntity mEntity = GetMotorEntity(dsEntity.StepperMotorRID);

			// Same motor mapping as the serial drive-system overload.
			if (mEntity != null)
			{
				device.IsMotorReleased = DataStatesToReleaseDictionary[mEntity.DataState];
				device.Motor = new StepperMotor
				{
					ArticleNumber = mEntity.ArticleNumber,
					ArticleIndex = mEntity.ArticleIndex,
					ArticleDesignation = mEntity.ArticleDesignation,
					ArticleDescription = mEntity.ArticleDescription,
					ProductName = mEntity.ProductName,
					DatasheetLink = string.IsNullOrEmpty(mEntity.DatasheetLink) ? null : new Uri(mEntity.DatasheetLink),
					RatedCurrent = mEntity.RatedCurrent,
					Inductance = mEntity.Inductance,
					Resistance = mEntity.Resistance,
					GearFactor = mEntity.GearFactor,
					MaxSpeedVoltageMode = mEntity.MaxSpeedVoltageMode,
					MaxSpeedCurrentMode = mEntity.MaxSpeedCurrentMode,
					NofLeads = mEntity.NofLeads,
					Height = mEntity.Height,
					Width = mEntity.Width,
					Length = mEntity.Length,
					ShaftDiameter = mEntity.ShaftDiameter,
					ShaftLength = mEntity.ShaftLength,
					Weight = mEntity.Weight,
					HoldingTorque = mEntity.HoldingTorque,
					StepSize = mEntity.StepSize,
					MotorConstant = mEntity.MotorConstant,
					LinearMotor = mEntity.LinearMotor
				};
			}
			else
			{
				// Disposes, logs at Critical level and throws exactly as the serial drive-system
				// overload, with the same message text.
				device.Dispose();

				string msg = $"Can't load entity for motor with ID {dsEntity.StepperMotorRID}.\n" + $"Can't load serial drive unit {device.DriveUnitArticleNumber}.{device.DriveUnitArticleIndex:000}.";
				MotorDBException e = new MotorDBException(msg);

				Log(LogLevel.Critical, msg, e);
				throw e;
			}
		}
		/// <summary>
		/// Liefert die Information zu einem Motortreiber (Motortreiber, Mikroschritte).
		/// </summary>
		/// <param name="motDriverEntity">Die Entität des Motortreibers.</param>
		/// <returns>Die Informationen des Treibers.</returns>
		private MotorDriver GetMotorDriverInfo(Entities.MotorDriversEntity motDriverEntity)
		{
			// Builds a MotorDriver from the record's designation and one of its two micro-step bit
			// masks.
			var info = new MotorDriver();

			info.Designation = motDriverEntity.Designation;
			// The voltage-mode mask is decoded when it is non-zero; only when it is zero is the
			// current-mode mask examined, so at most one list receives entries here. The else
			// binds to this if, because each foreach is the single statement of its branch.
			if (motDriverEntity.MicrostepsVoltageMode > 0)
				foreach (MicroSteps microStep in Enum.GetValues(typeof(MicroSteps)))
				{
					// Each enum member's numeric value is used as a bit position, and shifting the
					// masked bit back down gives 1 exactly when that bit is set. Example: mask 5
					// (binary 101) selects the members whose values are 0 and 2.
					if ((motDriverEntity.MicrostepsVoltageMode & (1 << (int)microStep)) >> (int)microStep == 1)
					{
						info.MicroStepsVoltageMode.Add(microStep);
					}
				}
			else if (motDriverEntity.MicroStepsCurrentMode > 0)
				foreach (MicroSteps microStep in Enum.GetValues(typeof(MicroSteps)))
				{
					if ((motDriverEntity.MicroStepsCurrentMode & (1 << (int)microStep)) >> (int)microStep == 1)
					{
						info.MicroStepsCurrentMode.Add(microStep);
					}
				}

			// If both masks are zero, neither list receives entries here and only the designation
			// is set.
			return info;
		}
	}
}
