/*
 * Matches the devices found by the hardware API against the local database and returns them as one
 * list. UpdateConnections asks MotorControl to search for devices first. For each serial system,
 * each converter and each bus device behind a converter, it looks up system, driver and motor
 * templates through UnitOfWork and copies designations, processor, linker script, user size,
 * features and motor data onto the device objects in place. Article numbers whose lookup throws a
 * NullReferenceException are collected and reported once through UnrecognizedSystemsEvent at the
 * end. An IndexOutOfRangeException makes it rebuild the local database and run the whole update
 * once more.
 */
using System;
using System.Collections.Generic;
using Zalretec.KMManager.HW.API;
using System.Linq;
using System.Windows;
using Zalretec.KMManager.Data.Ado;
using Zalretec.KMManager.Model;
using Zalretec.KMManager.Model.Contracts;

namespace Zalretec.KMManager.Logic
{
    internal class SystemsConsolider
    {
        #region Properties
        
        /// <summary>
        /// Set by CreateDataBase, first from the constructor and again whenever UpdateConnections
        /// rebuilds the local database, so every lookup goes through whichever instance is current
        /// at that moment.
        /// </summary>
        private IUnitOfWork UnitOfWork { get; set; }

        /// <summary>
        /// when a system is not recongnized in the database it raises an event
        /// </summary>
        public event EventHandler<List<double>>? UnrecognizedSystemsEvent;

        #endregion
        #region CTOR

        public SystemsConsolider()
        {
            // Runs in the constructor so UnitOfWork is non-null before DeleteLocalDB or
            // UpdateConnections can be called.
            CreateDataBase();
        }

        #endregion
        #region Methods

        /// <summary>
        /// create the local database object
        /// </summary>
        private void CreateDataBase()
        {
            UnitOfWork = new AdoUnitOfWork();
        }
        /// <summary>
        /// Delete the local database file
        /// Dispose first to free the file handler
        /// during the database update process
        /// </summary>
        public void DeleteLocalDB()
        {
            // Does not dispose or recreate anything itself; UpdateConnections calls Dispose before
            // this and CreateDataBase after it, because the lookups that follow need a fresh
            // UnitOfWork.
            UnitOfWork.DeleteLocalData();
        }
        /// <summary>
        /// function that get the list of connected systems on serial port 
        /// and then compare it to the local data base to set some additionnal data
        /// like 
        /// ArticleDesignation,
        /// Processor,
        /// Supported Features etc.
        /// </summary>
        public List<KMSystem> UpdateConnections(bool recursiveCall = false)
        {
            #region local variables
            //new list of systems conoholidated with database
            var output = new List<KMSystem>();
            //enumerate devices connected
            //and update the HW API serial systems list
            MotorControl.SearchDevices();
            //local list that stores all undetected devices
            var unrecognizedList = new List<double>();

            // Declared once and reused by the serial, converter and bus passes, so each pass
            // resets them before its lookups.
            KMSystemTemplate? systemTemplate = null;
            DriverTemplate? driverTemplate = null;
            MotorTemplate? motorTemplate = null;
            #endregion
            #region serial systems update
            //when objects are created in SerialSystemFactoy they are serial systems
            foreach (SerialSystem serialSystem in MotorControl.SerialSystemsList)
            {
                // Reset for every device so a lookup that throws part way cannot leave the
                // previous device's templates behind; without it, a failed system lookup would
                // copy the earlier device's driver and motor onto this one.
                systemTemplate = null;
                driverTemplate = null;
                motorTemplate = null;
                try
                {
                    // The lookups run in order system, driver, motor; once one throws, the
                    // templates after it stay null while the ones before it keep their values.
                    systemTemplate = UnitOfWork.SystemRepository.
                    GetByArticleNumber(serialSystem.ArticleNumber, serialSystem.ArticleIndex);

                    driverTemplate = UnitOfWork.DriverRepository.
                    GetByArticleNumber(serialSystem.Driver.ArticleNumber, serialSystem.Driver.ArticleIndex);

                    // The motor is fetched only when the system template has a MotorId; if
                    // systemTemplate is null, reading MotorId throws the NullReferenceException
                    // handled below.
                    motorTemplate = systemTemplate.MotorId is int motorId ? UnitOfWork.MotorRespository.GetById(motorId) : null;
                }
                catch (NullReferenceException)
                {
                    // Records the device's own article number, not its driver's; the device still
                    // goes on to the copy steps and into the output with whatever templates were
                    // found before the throw.
                    unrecognizedList.Add(serialSystem.ArticleNumber);
                }
                catch (IndexOutOfRangeException)
                {
                    // recursiveCall is true only inside the retry started below, so the database
                    // is rebuilt at most once per outer call.
                    if (recursiveCall)
                    {
                        MessageBox.Show("DataBase: Fatal error!", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        // After the error box the exception propagates to the caller; no partial
                        // list is returned.
                        throw;
                    }
                    // The rebuild replaces UnitOfWork, and the recursive call searches devices
                    // again with new lists, so the output and unrecognized entries gathered so far
                    // are dropped and the retry's result is returned instead.
                    UnitOfWork.Dispose();
                    DeleteLocalDB();
                    CreateDataBase();
                    return UpdateConnections(true);

                }
                /// collects the data from database
                if (driverTemplate is not null && driverTemplate.ArticleNumber == serialSystem.Driver.ArticleNumber)
                {
                    // Driver data is copied only when the template's article number equals the
                    // device driver's article number; otherwise the driver keeps the values read
                    // from the device.
                    serialSystem.Driver.ArticleIndex = driverTemplate.ArticleIndex;
                    serialSystem.Driver.ArticleDesignation = driverTemplate.ArticleDesignation;
                    serialSystem.Driver.ArticleDescription = driverTemplate.ArticleDescription;
                    serialSystem.Driver.Processor = driverTemplate.Processor;
                    serialSystem.Driver.LinkerScript = driverTemplate.LinkerScript;
                    serialSystem.Driver.Firmware.Bootloader = driverTemplate.Bootloader;
                    serialSystem.Driver.IOs = driverTemplate.IOs;
                    // Replaces the linker script copied three lines above with the one keyed by
                    // firmware article number and version, so the value that remains follows the
                    // firmware, not the driver template.
                    serialSystem.Driver.LinkerScript =
                        UnitOfWork.DriverRepository.GetLinkerScript(serialSystem.Driver.Firmware.ArticleNumber,
                            serialSystem.Driver.Firmware.Version);
                    serialSystem.Driver.UserSize =
                        UnitOfWork.DriverRepository.GetUserSize(serialSystem.Driver.Firmware.ArticleNumber,
                            serialSystem.Driver.Firmware.Version);
                    serialSystem.Driver.SupportedFeatures =
                        UnitOfWork.DriverRepository.GetFeatures(serialSystem.Driver.Firmware.ArticleNumber, serialSystem.Driver.Firmware.Version);
                    // Builds the compiler defines from the feature list: a feature whose name is
                    // "_Abc" becomes "-DfFeAbc ", two features give "-DfFeAbc -DfFeXyz " with a
                    // trailing space, and an empty list or only None gives an empty string.
                    string features = string.Empty;
                    foreach (var feature in serialSystem.Driver.SupportedFeatures)
                    {
                        if (feature != UserFeature.None)
                        {
                            var f = string.Format("{0}", feature).TrimStart('_');
                            features += ("-DfFe" + f + " ");
                        }
                    }
                    serialSystem.Driver.Firmware.UserDefines = features;
                }
                /// if templated motor is recognized
                if (motorTemplate != null)
                {
                    // Motor is always replaced, with a default Motor when no motor template was
                    // found, so no motor value read from the device survives this step.
                    serialSystem.Motor = new Motor
                    {
                        ArticleNumber = motorTemplate.ArticleNumber,
                        ArticleDescription = motorTemplate.ArticleDescription,
                        ArticleDesignation = motorTemplate.ArticleDesignation
                    };
                }
                else
                {
                    serialSystem.Motor = new Motor();
                }
                /// if template system is recognized
                if (systemTemplate is not null)
                {
                    // Only recognized systems get their description overwritten; an unrecognized
                    // one keeps its description and gets the designation "UNKNOWN".
                    serialSystem.ArticleDesignation = systemTemplate.ArticleDesignation;
                    serialSystem.ArticleDescription = systemTemplate.ArticleDescription;
                }
                else
                serialSystem.ArticleDesignation = "UNKNOWN";

                // Every serial system is added, recognized or not; recognition shows only through
                // its designation and the event.
                output.Add(serialSystem);
            }
            #endregion
            #region converter system update
            /// Do the same to converter systems
            var converterSystems = MotorControl.ConvertersList;

            /// then take care of bus systems;
            foreach (ConverterSystem converter in converterSystems)
            {
                // A converter gets only a driver lookup; there is no system or motor template for
                // it, so its own designation and motor are left as they are.
                driverTemplate = null;
                try
                {
                    driverTemplate = UnitOfWork.DriverRepository.
                    GetByArticleNumber(converter.Driver.ArticleNumber, converter.Driver.ArticleIndex);
                }
                catch (NullReferenceException)
                {
                    // A converter's own article number is recorded here; each of its bus devices
                    // can add its own entry below.
                    unrecognizedList.Add(converter.ArticleNumber);
                }
                catch (IndexOutOfRangeException)
                {
                    // Same one-time rebuild rule as in the serial pass; returning from inside the
                    // loop abandons the converters and devices already processed.
                    if (recursiveCall)
                    {
                        MessageBox.Show("DataBase: Fatal error!", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                        throw;
                    }
                    UnitOfWork.Dispose();
                    DeleteLocalDB();
                    CreateDataBase();
                    // The retry repeats the serial pass too, since it starts UpdateConnections
                    // from the beginning.
                    return UpdateConnections(true);
                }
                /// collects the data from database
                if (driverTemplate is not null && driverTemplate.ArticleNumber == converter.Driver.ArticleNumber)
                {
                    converter.Driver.ArticleIndex = driverTemplate.ArticleIndex;
                    converter.Driver.ArticleDesignation = driverTemplate.ArticleDesignation;
                    converter.Driver.ArticleDescription = driverTemplate.ArticleDescription;
                    converter.Driver.Processor = driverTemplate.Processor;
                    converter.Driver.LinkerScript = driverTemplate.LinkerScript;
                    converter.Driver.Firmware.Bootloader = driverTemplate.Bootloader;
                    converter.Driver.IOs = driverTemplate.IOs;
                    converter.Driver.LinkerScript =
                        UnitOfWork.DriverRepository.GetLinkerScript(converter.Driver.Firmware.ArticleNumber,
                            converter.Driver.Firmware.Version);
                    converter.Driver.UserSize =
                        UnitOfWork.DriverRepository.GetUserSize(converter.Driver.Firmware.ArticleNumber,
                            converter.Driver.Firmware.Version);
                    converter.Driver.SupportedFeatures =
                        UnitOfWork.DriverRepository.GetFeatures(converter.Driver.Firmware.ArticleNumber, converter.Driver.Firmware.Version);
                    string features = string.Empty;
                    foreach (var feature in converter.Driver.SupportedFeatures)
                    {
                        if (feature != UserFeature.None)
                        {
                            var f = string.Format("{0}", feature).TrimStart('_');
                            features += ("-DfFe" + f + " ");
                        }
                    }
                    converter.Driver.Firmware.UserDefines = features;
                }
                /// Then for each bus devices in converter system;
                foreach (BusSystem busSystem in converter?.DevicesList ?? new List<BusSystem>())
                {
                    // Bus devices follow the same lookup, copy and fallback steps as serial
                    // systems, each with its own reset templates.
                    systemTemplate = null;
                    driverTemplate = null;
                    motorTemplate = null;
                    try
                    {
                        systemTemplate = UnitOfWork.SystemRepository.
                    GetByArticleNumber(busSystem.ArticleNumber, busSystem.ArticleIndex);

                        driverTemplate = UnitOfWork.DriverRepository.
                        GetByArticleNumber(busSystem.Driver.ArticleNumber, busSystem.Driver.ArticleIndex);

                        motorTemplate = systemTemplate.MotorId is int motorId ? UnitOfWork.MotorRespository.GetById(motorId) : null;
                    }
                    catch (NullReferenceException)
                    {
                        unrecognizedList.Add(busSystem.ArticleNumber);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        if (recursiveCall)
                        {
                            MessageBox.Show("DataBase: Fatal error!", "Fatal Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                            throw;
                        }
                        UnitOfWork.Dispose();
                        DeleteLocalDB();
                        CreateDataBase();
                        return UpdateConnections(true);
                    }
                    /// collects the data from template to real system
                    if (driverTemplate is not null && driverTemplate.ArticleNumber == busSystem.Driver.ArticleNumber)
                    {
                        // Unlike the serial and converter branches, the driver's ArticleIndex is
                        // not overwritten here and keeps the value read from the device.
                        busSystem.Driver.ArticleDesignation = driverTemplate.ArticleDesignation;
                        busSystem.Driver.ArticleDescription = driverTemplate.ArticleDescription;
                        busSystem.Driver.Processor = driverTemplate.Processor;
                        busSystem.Driver.LinkerScript = driverTemplate.LinkerScript;
                        busSystem.Driver.Firmware.Bootloader = driverTemplate.Bootloader;
                        busSystem.Driver.IOs = driverTemplate.IOs;
                        busSystem.Driver.LinkerScript =
                            UnitOfWork.DriverRepository.GetLinkerScript(busSystem.Driver.Firmware.ArticleNumber,
                                busSystem.Driver.Firmware.Version);
                        busSystem.Driver.UserSize =
                            UnitOfWork.DriverRepository.GetUserSize(busSystem.Driver.Firmware.ArticleNumber,
                                busSystem.Driver.Firmware.Version);
                        busSystem.Driver.SupportedFeatures =
                            UnitOfWork.DriverRepository.GetFeatures(busSystem.Driver.Firmware.ArticleNumber, busSystem.Driver.Firmware.Version);
                        string features = string.Empty;
                        foreach (var feature in busSystem.Driver.SupportedFeatures)
                        {
                            if (feature != UserFeature.None)
                            {
                                var f = string.Format("{0}", feature).TrimStart('_');
                                features += ("-DfFe" + f + " ");
                            }
                        }
                        busSystem.Driver.Firmware.UserDefines = features;
                    }
                    /// if templated motor is recognized
                    if (motorTemplate != null)
                    {
                        // Uses Model.Motor, the same type the serial branch creates as Motor.
                        busSystem.Motor = new Model.Motor()
                        {
                            ArticleNumber = motorTemplate.ArticleNumber,
                            ArticleDescription = motorTemplate.ArticleDescription,
                            ArticleDesignation = motorTemplate.ArticleDesignation
                        };
                    }
                    else
                    {
                        busSystem.Motor = new Motor();
                    }
                    // As with serial systems, an unknown bus device keeps its description and only
                    // its designation is set to "UNKNOWN".
                    if(systemTemplate is not null)
                    {
                        busSystem.ArticleDesignation = systemTemplate.ArticleDesignation;
                        busSystem.ArticleDescription = systemTemplate.ArticleDescription;
                    }
                    else
                        busSystem.ArticleDesignation = "UNKNOWN";
                }
                // The converter is added once, with its bus devices reachable through DevicesList
                // rather than as separate entries in the output.
                output.Add(converter);
            }
            #endregion
            #region
            // Raised at most once per completed call, after every device is processed; the list
            // can hold the same article number more than once when several devices share it.
            if (unrecognizedList.Count > 0)
            {
                UnrecognizedSystemsEvent?.Invoke(this, unrecognizedList);
            } 
            #endregion
            // Serial systems come first, then converters, each in the order the hardware API
            // listed them.
            return output;
        }
        #endregion
    }
}
