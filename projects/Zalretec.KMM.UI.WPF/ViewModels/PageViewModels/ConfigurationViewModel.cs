/*
 * Drives a configuration page that shows the selected device's setting points, exports them to a
 * semicolon-separated CSV file, imports such a file back, writes edited values to the device and
 * can trigger a factory reset on CANopen devices. Mediator subscriptions set up in the constructor
 * keep the page in step with selection, device updates and application mode changes. Every device
 * access locks on SelectedElement, so the setting collection is not touched from two places at
 * once. While the page is active the shared update timer runs at a slower interval, saved in
 * Activated and restored in Deactivated or Closing. After a write the page checks a device restart
 * flag and offers a reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zalretec.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Model.DataPoints;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Visuals;
using Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints;
using Zalretec.KMM.UI.WPF.Properties;
using Microsoft.Win32;

namespace Zalretec.KMM.UI.WPF.ViewModels.PageViewModels
{
    /// <summary>
    /// Page view model bound to the configuration view; SelectedElement, Mediator, Logger and the
    /// timer helpers come from BaseViewModel.
    /// </summary>
    public class ConfigurationViewModel : BaseViewModel, IPageViewModel
    {
        #region Private variables

        #region Commands
        /// <summary>
        /// Created lazily by SaveConfigurationAsCommand and then reused, so bindings always see the
        /// same command instance.
        /// </summary>
        private ICommand _SaveConfigurationAsCommand;
        #endregion Commands

        /// <summary>
        /// Written as a side effect of the IsAllowedToChangeBitrate getter and read by
        /// ChangeBitrateToolTip, so the tooltip is only current once that getter has run.
        /// </summary>
        private bool _IsAllowedToChangeBitrate;
        /// <summary>
        /// True between Activated and Deactivated; Closing uses it to decide whether the timer
        /// interval still has to be restored.
        /// </summary>
        private bool _ConfigWindowIsActive;
        /// <summary>
        /// Holds the user's update timer interval while the page forces 5000 ms; it only holds a
        /// real value after Activated has run.
        /// </summary>
        private int _TempUpdateIntervall;

        #endregion Private variables

        #region Constructors

        /// <summary>
        /// Only registers Mediator handlers; all device work waits until a device is selected or
        /// the page is activated.
        /// </summary>
        internal ConfigurationViewModel(ICore core) : base(core)
        {
            // A new selection triggers a full refresh: points are updated, events re-hooked,
            // device values reloaded and every bound flag re-raised.
            Mediator.Subscribe(MediatorToken.SelectedElementChanged, new Action<object>((obj) =>
            {
                OnSelectedDeviceChanged();
            }));
            // Only the two config-permission flags are re-raised, because for CANopen drive
            // systems they depend on the NMT state, which device updates can change.
            Mediator.Subscribe(MediatorToken.SelectedDeviceUpdated, new Action<object>((obj) =>
            {
                if (SelectedElement != null)
                {
                    OnPropertyChanged(nameof(IsAllowedToChangeConfig));
                    OnPropertyChanged(nameof(IsNotAllowedToChangeConfig));
                }
            }));
            // Pushes the new mode into each setting point; a payload that is not an AppMode is
            // ignored.
            Mediator.Subscribe(MediatorToken.AppModeChanged, new Action<object>((obj) =>
            {
                if (obj is AppMode mode)
                {
                    if (SelectedElement != null)
                    {
                        // Locked like every other access to the setting collection, so the mode
                        // change does not interleave with loading or writing.
                        lock (SelectedElement)
                        {
                            SelectedElement?.SettingsCollection?.ForEach((s) =>
                            {
                                s.CurrentAppMode = mode;
                            });
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Parameterless constructor for the designer or XAML; it passes a null core to the base.
        /// </summary>
        public ConfigurationViewModel() : this(null) { }
        #endregion Constructors

        #region Private methods

        /// <summary>
        /// Refreshes the selection-dependent bindings first, then the points themselves.
        /// </summary>
        private void UpdateControl()
        {
            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(SettingsCollection));
            UpdateDevicePoints();
        }

        /// <summary>
        /// Refreshes every setting point and re-attaches ConfigWritten handlers; with no selection
        /// it does nothing.
        /// </summary>
        private void UpdateDevicePoints()
        {
            if (SelectedElement != null)
            {
                lock (SelectedElement)
                {
                    // Each point re-reads its own state before the app mode is applied in the next
                    // pass.
                    SelectedElement?.SettingsCollection?.ForEach((s) =>
                    {
                        s.Update();
                    });

                    // Points can be replaced or refreshed, so the current mode from the base class
                    // is applied again after the update.
                    SelectedElement?.SettingsCollection?.ForEach((s) =>
                    {
                        s.CurrentAppMode = base.CurrentAppMode;
                    });

                    // Raised inside the lock so the view re-reads a collection that is not being
                    // modified at that moment.
                    OnPropertyChanged(nameof(SettingsCollection));
                }
                // Handler wiring runs outside the lock; only the three concrete setting point
                // types expose ConfigWritten.
                foreach (var sp in SelectedElement.SettingsCollection)
                {
                    if (sp is VBitfieldSettingPoint bfsp)
                    {
                        // Removing before adding keeps exactly one subscription however often this
                        // method runs, because removing a handler that was never attached is a
                        // no-op in C#.
                        bfsp.ConfigWritten -= SettingsPoint_ConfigWritten;
                        bfsp.ConfigWritten += SettingsPoint_ConfigWritten;
                    }
                    else if (sp is VEnumSettingPoint esp)
                    {
                        esp.ConfigWritten -= SettingsPoint_ConfigWritten;
                        esp.ConfigWritten += SettingsPoint_ConfigWritten;
                    }
                    else if (sp is VNumericSettingPoint nsp)
                    {
                        nsp.ConfigWritten -= SettingsPoint_ConfigWritten;
                        nsp.ConfigWritten += SettingsPoint_ConfigWritten;
                    }
                }
            }
        }

        /// <summary>
        /// Exports the selected device's settings: a header block with device identity, then one
        /// table row per setting point, in the order of SettingsCollection.
        /// </summary>
        private void SaveConfiguration()
        {
            // The suggested name combines the product name (the drive unit's for a drive system,
            // otherwise the article's) and the serial number, giving
            // "KANNconfig_<product>-SNR<serial>".
            SaveFileDialog SaveFileDialog = new SaveFileDialog()
            {
                FileName = string.Format("KANNconfig_{0}-SNR{1}"
                    , (SelectedElement is IVisualDriveSystem ds) ? ds.DriveUnitProductName : ((IArticle)SelectedElement).ProductName
                    , ((ICommunicator)SelectedElement).SerialNumber)
            };

            SaveFileDialog.Filter = "CSV-File (*.csv)|*.csv";

            if (SaveFileDialog.ShowDialog() == true)
            {
                // FileMode.Create truncates an existing file, so a chosen file is always
                // overwritten completely.
                StreamWriter fs = new StreamWriter(new FileStream(SaveFileDialog.FileName, FileMode.Create));

                // The lock keeps the collection stable while rows are written, so the file matches
                // one consistent state of the device.
                lock (SelectedElement)
                {
                    fs.WriteLine("KannMOTION Configuration");
                    fs.WriteLine(string.Format("{0}", DateTime.Now));
                    fs.WriteLine();
                    // A non-drive-system device gets the placeholder "0.000"; otherwise the
                    // article index is padded to three digits, so number 1234 with index 7 gives
                    // "1234.007".
                    fs.WriteLine(string.Join(";", new string[] { "Drive system", (SelectedElement is IVisualDriveSystem dsys) ? string.Format("{0}.{1:000}", dsys.DriveUnitArticleNumber, dsys.DriveUnitArticleIndex) : "0.000" }));
                    fs.WriteLine(string.Join(";", new string[] { "Controller board", string.Format("{0}.{1:000}", ((IArticle)SelectedElement).ArticleNumber, ((IArticle)SelectedElement).ArticleIndex) }));
                    fs.WriteLine(string.Join(";", new string[] { "Serial number", string.Format("{0}", ((ICommunicator)SelectedElement).SerialNumber) }));
                    fs.WriteLine(string.Join(";", new string[] { "Firmware number", string.Format("{0}", ((ICommunicator)SelectedElement).Firmware.ArticleNumber) }));
                    fs.WriteLine(string.Join(";", new string[] { "Firmware version", string.Format("{0}", ((ICommunicator)SelectedElement).Firmware.Version) }));
                    // SupportedFeatures is written as uppercase hex, e.g. a value of 255 becomes
                    // "0xFF".
                    fs.WriteLine(string.Join(";", new string[] { "Features", string.Format("0x{0:X}", ((IDevice)SelectedElement).SupportedFeatures) }));
                    fs.WriteLine();

                    // OpenConfiguration looks for this exact header line to find where the table
                    // starts, so it must stay the same as StoreTableHeader.
                    fs.WriteLine(StoreTableHeader);
                    // Only numeric, enum and bitfield points are supported; any other point type
                    // aborts the export with an exception after the earlier rows are already
                    // written.
                    foreach (var v in SelectedElement.SettingsCollection)
                    {
                        if (v is VNumericSettingPoint sp)
                        {
                            if (IsCANopenDevice)
                            {
                                // CANopen devices are keyed by SubIndex and serial devices by
                                // Index; the import accepts either when it matches a row.
                                fs.WriteLine(string.Join(";", new object[] { sp.SubIndex, sp.Name, sp.DataType, sp.FormattedValue }));
                            }
                            else
                            {
                                fs.WriteLine(string.Join(";", new object[] { sp.Index, sp.Name, sp.DataType, sp.FormattedValue }));
                            }
                        }
                        else if (v is VEnumSettingPoint esp)
                        {
                            if (IsCANopenDevice)
                            {
                                // Enum values are stored as "[raw]text", e.g. "[3]Speed mode", so
                                // the import can read the raw number back from between the
                                // brackets.
                                fs.WriteLine(string.Join(";", new object[] { esp.SubIndex, esp.Name, esp.DataType, string.Format("[{0}]{1}", esp.DeviceValue, esp.DeviceString) }));
                            }
                            else
                            {
                                fs.WriteLine(string.Join(";", new object[] { esp.Index, esp.Name, esp.DataType, string.Format("[{0}]{1}", esp.DeviceValue, esp.DeviceString) }));
                            }
                        }
                        else if (v is VBitfieldSettingPoint bfsp)
                        {
                            if (IsCANopenDevice)
                            {
                                // The bitfield's whole value goes on its own row; its individual
                                // flags follow as extra rows.
                                fs.WriteLine(string.Join(";", new object[] { bfsp.SubIndex, bfsp.Name, bfsp.DataType, bfsp.DeviceValue }));
                            }
                            else
                            {
                                fs.WriteLine(string.Join(";", new object[] { bfsp.Index, bfsp.Name, bfsp.DataType, bfsp.DeviceValue }));
                            }
                            // Flag rows start with "[n]" in the first column, which tells the
                            // import they belong to the bitfield row above and are not a setting
                            // of their own.
                            foreach (var flag in bfsp.ConfigBitfieldsCollection)
                            {
                                // The flag's state is looked up in DeviceBitfieldsCollection by
                                // index; First throws if the device side has no flag with that
                                // index.
                                fs.WriteLine(string.Join(";", new object[]
                                {
                                string.Format("[{0}]", flag.Index),
                                flag.Name,
                                bfsp.DataType,
                                bfsp.DeviceBitfieldsCollection.First(b => b.Index == flag.Index).IsChecked
                                }));
                            }
                        }
                        else
                        {
                            throw new ApplicationException("Invalid type of visual setting point!");
                        }
                    }
                }
                fs.Flush();
                fs.Close();
            }
        }

        /// <summary>
        /// Shared by export and import, with column count matching NofStoredColumns.
        /// </summary>
        private string StoreTableHeader => string.Join(";", new string[] { "Index", "Setting", "Type", "Device Value" });

        /// <summary>
        /// Rows with any other column count are skipped on import.
        /// </summary>
        int NofStoredColumns = 4;

        /// <summary>
        /// Imports a CSV written by SaveConfiguration. Parsing happens in two phases: every row is
        /// first turned into a detached copy of the matching point, and ConfigValue on the real
        /// points is set only if the whole file parsed without error.
        /// </summary>
        private void OpenConfiguration()
        {
            OpenFileDialog OpenFileDialog = new OpenFileDialog()
            {
                CheckFileExists = true,
                Multiselect = false,
                Filter = "KANNconfiguration CSV-File (*.csv)|*.csv",
                ValidateNames = true,
            };

            // A dialog closed without a file returns false, so nothing is read.
            if ((bool)OpenFileDialog.ShowDialog())
            {
                // Maps each real setting point to its parsed copy; Dictionary.Add throws on a
                // point listed twice, which the catch below turns into a failed load.
                Dictionary<IVisualSettingPoint, IVisualSettingPoint> tmpDic = new Dictionary<IVisualSettingPoint, IVisualSettingPoint>();

                lock (SelectedElement)
                {
                    try
                    {
                        string[] sa;
                        // The file is read fully and closed before parsing starts.
                        using (StreamReader sr = new StreamReader(new FileStream(OpenFileDialog.FileName, FileMode.Open)))
                        {
                            // Windows line endings are normalised first, so the split on '\n'
                            // works for both CRLF and LF files.
                            sa = sr.ReadToEnd().Replace("\r\n", "\n").Split('\n');
                        }

                        // The header block is skipped by advancing until the table header line;
                        // idx then points at the first data row. Without a header the index runs
                        // past the array and the exception is handled by the catch.
                        int idx = 0;

                        while (sa[idx++] != StoreTableHeader) ;

                        // Each data row has the form "index;name;type;value".
                        for (; idx < sa.Length; idx++)
                        {
                            string[] parts = sa[idx].Split(';');
                            // Rows that are not table rows are skipped, including blank lines and
                            // "[n]" flag rows, whose first column does not parse as an int.
                            if (parts.Length != NofStoredColumns || !int.TryParse(parts[0], out int index) || !Enum.TryParse(parts[2], out DataType type))
                            {
                                continue;
                            }

                            switch (type)
                            {
                                case DataType.UInt8:
                                case DataType.UInt16:
                                case DataType.UInt32:
                                case DataType.Int8:
                                case DataType.Int16:
                                case DataType.Int32:
                                case DataType.UByte:
                                case DataType.UShort:
                                case DataType.UInteger:
                                case DataType.SByte:
                                case DataType.SShort:
                                case DataType.SInteger:
                                    // A point matches when its type fits, its Index or SubIndex
                                    // equals the row's index, and its name is identical; an
                                    // unknown row aborts the whole import.
                                    var nsp = SelectedElement.SettingsCollection.FirstOrDefault(sp => (sp is VNumericSettingPoint) && ((sp.Index == index) || (sp.SubIndex == index)) && sp.Name == parts[1]) as VNumericSettingPoint;
                                    if (nsp == null)
                                    {
                                        throw new InvalidDataException();
                                    }
                                    else if (nsp.Access != AccessType.RO)
                                    {
                                        // Read-only points are matched but never added to tmpDic,
                                        // so values stored for them are silently ignored.
                                        VNumericSettingPoint datPt = new VNumericSettingPoint(nsp);
                                        // Parsed with the current culture, the same one the export
                                        // used to write FormattedValue.
                                        datPt.ConfigValue = double.Parse(parts[3]);
                                        tmpDic.Add(nsp, datPt);
                                    }
                                    break;

                                case DataType.Enumeration:
                                case DataType.Enum:
                                    // Enum rows are matched the same way as numeric rows.
                                    var esp = SelectedElement.SettingsCollection.FirstOrDefault(sp => (sp is VEnumSettingPoint) && ((sp.Index == index) || (sp.SubIndex == index)) && sp.Name == parts[1]) as VEnumSettingPoint;
                                    if (esp == null)
                                    {
                                        throw new InvalidDataException();
                                    }
                                    else if (esp.Access != AccessType.RO)
                                    {
                                        VEnumSettingPoint datPt = new VEnumSettingPoint(esp);
                                        // Takes the raw number from "[raw]text": "[3]Speed mode"
                                        // becomes "3]Speed mode" after TrimStart, and the part
                                        // before ']' is "3".
                                        datPt.ConfigValue = uint.Parse(parts[3].TrimStart('[').Split(']').First());
                                        tmpDic.Add(esp, datPt);
                                    }
                                    break;
                                case DataType.Bitfield8:
                                case DataType.Bitfield16:
                                case DataType.Bitfield32:
                                    // Bitfield rows are matched the same way; the flag rows after
                                    // them are handled in the inner loop below.
                                    var bsp = SelectedElement.SettingsCollection.FirstOrDefault(sp => (sp is VBitfieldSettingPoint) && ((sp.Index == index) || (sp.SubIndex == index)) && sp.Name == parts[1]) as VBitfieldSettingPoint;
                                    if (bsp == null)
                                    {
                                        throw new InvalidDataException();
                                    }
                                    else if (bsp.Access != AccessType.RO)
                                    {
                                        VBitfieldSettingPoint datPt = new VBitfieldSettingPoint(bsp);
                                        // The bitfield's value comes only from its own row; the
                                        // flag rows that follow are checked but not applied.
                                        datPt.ConfigValue = uint.Parse(parts[3]);
                                        // Consumes the following "[n]" rows by advancing the
                                        // shared idx; it stops on the first row without a leading
                                        // '[' and leaves idx on the last flag row, so the outer
                                        // loop's increment lands on the next setting.
                                        for (; idx < sa.Length - 1; idx++)
                                        {
                                            parts = sa[idx + 1].Split(';');
                                            if (!parts[0].StartsWith("["))
                                            {
                                                break;
                                            }
                                            // "[5]" becomes "5"; a value outside 0 to 255 throws
                                            // on byte.Parse and fails the import.
                                            string subIdAsString = parts[0].Replace("[", "").Replace("]", "");
                                            byte subIndex = byte.Parse(subIdAsString);
                                            // Each flag must exist by index and name in some
                                            // bitfield point's FlagsDictionary, though not
                                            // necessarily the one just matched.
                                            if (!SelectedElement.SettingsCollection.Any(s => (s is VBitfieldSettingPoint) && (s as VBitfieldSettingPoint).FlagsDictionary.Contains(new KeyValuePair<byte, string>(subIndex, parts[1]))))
                                            {
                                                throw new InvalidDataException();
                                            }
                                        }
                                        // Added only after all its flag rows passed the check.
                                        tmpDic.Add(bsp, datPt);
                                    }
                                    break;
                                // A DataType that parses but is not listed above, such as a
                                // floating type, rejects the whole file.
                                default:
                                    throw new InvalidDataException();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any parse or lookup error ends here, before any real point was changed,
                        // so a bad file leaves the configuration as it was.
                        Logger.Error("Loading " + Path.GetFileName(OpenFileDialog.FileName) + " failed!", e);
                        MyMessageBox.Show("Loading " + Path.GetFileName(OpenFileDialog.FileName) + " failed!", "Load exception", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                        return;
                    }

                    // Second phase: copies each parsed ConfigValue onto the real point, still
                    // inside the lock.
                    foreach (var c in tmpDic)
                    {
                        if (c.Key is VNumericSettingPoint nsp)
                        {
                            nsp.ConfigValue = (c.Value as VNumericSettingPoint).ConfigValue;
                        }
                        else if (c.Key is VEnumSettingPoint esp)
                        {
                            esp.ConfigValue = (c.Value as VEnumSettingPoint).ConfigValue;
                        }
                        else if (c.Key is VBitfieldSettingPoint bsp)
                        {
                            bsp.ConfigValue = (c.Value as VBitfieldSettingPoint).ConfigValue;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Factory reset is only implemented for CANopen drive systems and controller boards; for
        /// other devices confirming the dialog does nothing.
        /// </summary>
        private void FactoryReset()
        {
            if (MessageBox.Show("You're about to reset the KannMOTION configuration to factory settings.\n\n Are you sure you want to continue?", "Factory Reset", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                // Both branches need the SDO table with index SDO_INDEX_FACTORY_RESET; without it
                // nothing happens.
                if (IsCANopenDevice)
                {
                    if (SelectedElement is VCANOpenDriveSystem dsv)
                    {
                        // The reset value is written to sub-entry 4 of that table.
                        if (dsv.SDODictionary.Values.Any(s => (s is SDOTable sdo) && (sdo.Index == SDO_INDEX_FACTORY_RESET)))
                        {
                            (dsv.SDODictionary.Values.First(s => (s is SDOTable sdo) && (sdo.Index == SDO_INDEX_FACTORY_RESET)) as SDOTable)[4].Write(SDO_INDEX_FACTORY_RESET_VALUE);
                            // These waits block the calling thread; drive systems use 250 ms
                            // around the reset and controller boards 500 ms.
                            Task.Delay(250).Wait();
                            // The device is reset after the reset value is written.
                            SelectedElement.Reset();
                            Task.Delay(250).Wait();
                            // After the restart, points are refreshed and device values reloaded,
                            // so the page shows the new settings.
                            UpdateDevicePoints();
                            Task.Delay(500).Wait();
                            // Runs even when the command's can-execute check would be false; the
                            // command itself skips the work if nothing is selected.
                            LoadConfigurationCommand.Execute(null);
                        }
                    }
                    else if (SelectedElement is VCANOpenControllerBoard cbv)
                    {
                        if (cbv.SDODictionary.Values.Any(s => (s is SDOTable sdo) && (sdo.Index == SDO_INDEX_FACTORY_RESET)))
                        {
                            (cbv.SDODictionary.Values.First(s => (s is SDOTable sdo) && (sdo.Index == SDO_INDEX_FACTORY_RESET)) as SDOTable)[4].Write(SDO_INDEX_FACTORY_RESET_VALUE);
                            // Same sequence as for the drive system, with longer waits.
                            Task.Delay(500).Wait();
                            SelectedElement.Reset();
                            Task.Delay(500).Wait();
                            UpdateDevicePoints();
                            Task.Delay(500).Wait();
                            LoadConfigurationCommand.Execute(null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a restart-required flag from the device. It defaults to true, so any device
        /// without the relevant data point, or of another type, is reported as needing a restart.
        /// </summary>
        private bool ResetNeeded()
        {
            // Stays true unless a supported device type reports otherwise.
            bool retVal = true;
            string dpNameLowerCaseSerial = "L0-Drv:InfoBits".ToLower();
            string bitNameLowerCaseSerial = "NewStartNeeded".ToLower();
            string subIdNameLowerCaseCan = "Regulator Bits".ToLower();
            // Bit 13 of the CANopen "Regulator Bits" entry, i.e. mask 8192 (0x2000).
            long flag = 1 << 13;

            lock (SelectedElement)
            {
                // Serial devices expose the flag as a named bit in an 8-bit bitfield data point in
                // the OnlineList.
                if (SelectedElement is VSerialControllerBoard cb)
                {
                    if (!cb.OnlineList.Any(dt => dt.Any(dp => dp.Name.ToLower().Contains(dpNameLowerCaseSerial))))
                    {
                        return retVal;
                    }

                    // Names are compared in lower case with Contains, so the data point's name
                    // only has to include "l0-drv:infobits".
                    var boardCfgDt = cb.OnlineList.FirstOrDefault(dt => dt.Any(dp => dp.Name.ToLower().Contains(dpNameLowerCaseSerial)));
                    // The table is refreshed from the device first, so the bit reflects the state
                    // after the write.
                    boardCfgDt.Update();
                    var boardCfg = boardCfgDt.FirstOrDefault(dp => dp.Name.ToLower().Contains(dpNameLowerCaseSerial)) as Bitfield8DataPoint;

                    // The bit number is looked up by its name rather than fixed.
                    var reqKvp = boardCfg.BitNames.FirstOrDefault(b => b.Value.ToLower() == bitNameLowerCaseSerial);
                    byte bitNr = reqKvp.Key;

                    // Item2 of the indexer is used as the bit's set state.
                    retVal = boardCfg[bitNr].Item2;
                }
                else if (SelectedElement is VSerialDriveSystem ds)
                {
                    if (!ds.OnlineList.Any(dt => dt.Any(dp => dp.Name.ToLower().Contains(dpNameLowerCaseSerial))))
                    {
                        return retVal;
                    }
                    var boardCfgDt = ds.OnlineList.FirstOrDefault(dt => dt.Any(dp => dp.Name.ToLower().Contains(dpNameLowerCaseSerial)));
                    boardCfgDt.Update();
                    var boardCfg = boardCfgDt.FirstOrDefault(dp => dp.Name.ToLower().Contains(dpNameLowerCaseSerial)) as Bitfield8DataPoint;

                    var reqKvp = boardCfg.BitNames.FirstOrDefault(b => b.Value.ToLower() == bitNameLowerCaseSerial);
                    byte bitNr = reqKvp.Key;

                    retVal = boardCfg[bitNr].Item2;
                }
                else if (SelectedElement is VCANOpenControllerBoard ccb)
                {
                    // CANopen devices expose the flag in an SDO entry whose name contains
                    // "regulator bits".
                    if (!ccb.SDODictionary.Values.Any(s => (s is SDOTable sdo) && (sdo.Any(p => p.Name.ToLower().Contains(subIdNameLowerCaseCan)))))
                    {
                        return retVal;
                    }

                    // The first matching table and the first matching entry in it are used.
                    var boardCfg = (ccb.SDODictionary.Values.First(s => (s is SDOTable sdo) && (sdo.Any(p => p.Name.ToLower().Contains(subIdNameLowerCaseCan)))) as SDOTable).First(p => p.Name.ToLower().Contains(subIdNameLowerCaseCan));
                    boardCfg.Update();

                    // For example a value of 0x2001 has bit 13 set and gives true; 0x0001 gives
                    // false.
                    retVal = (boardCfg.Value & flag) != 0;
                }
                else if (SelectedElement is VCANOpenDriveSystem cds)
                {
                    if (!cds.SDODictionary.Values.Any(s => (s is SDOTable sdo) && (sdo.Any(p => p.Name.ToLower().Contains(subIdNameLowerCaseCan)))))
                    {
                        return retVal;
                    }

                    var boardCfg = (cds.SDODictionary.Values.First(s => (s is SDOTable sdo) && (sdo.Any(p => p.Name.ToLower().Contains(subIdNameLowerCaseCan)))) as SDOTable).First(p => p.Name.ToLower().Contains(subIdNameLowerCaseCan));
                    boardCfg.Update();

                    retVal = (boardCfg.Value & flag) != 0;
                }
            }
            return retVal;
        }

        #endregion Private methods

        #region Overrides
        /// <summary>
        /// Nothing to set up; all refreshing happens in Activated and OnSelectedDeviceChanged.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Reloads points and device values, then re-raises every flag the view binds to.
        /// </summary>
        public void Activated()
        {
            UpdateDevicePoints();
            LoadConfigurationCommand.Execute(null);
            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(IsControllerBoardOrDriveSystem));
            OnPropertyChanged(nameof(IsConverter));
            OnPropertyChanged(nameof(IsAllowedToChangeBitrate));
            OnPropertyChanged(nameof(IsAllowedToChangeConfig));
            OnPropertyChanged(nameof(IsNotAllowedToChangeConfig));
            OnPropertyChanged(nameof(IsAbleToFactoryReset));

            // The user's interval is saved before the page forces 5000 ms; Deactivated and Closing
            // restore it.
            _TempUpdateIntervall = Settings.Default.UpdateTimerIntervalMs;
            // The slower interval leaves time for configuration traffic with the device.
            Settings.Default.UpdateTimerIntervalMs = 5000;
            Mediator.Notify(MediatorToken.UpdateTimerEnableChanged, true);
            _ConfigWindowIsActive = true;
        }

        /// <summary>
        /// Restores the saved interval and re-notifies the timer so the change takes effect.
        /// </summary>
        public void Deactivated()
        {
            // Assumes Activated ran before; otherwise the saved field is 0 and would be written
            // back.
            Settings.Default.UpdateTimerIntervalMs = _TempUpdateIntervall;
            Mediator.Notify(MediatorToken.UpdateTimerEnableChanged, true);
            _ConfigWindowIsActive = false;
        }

        /// <summary>
        /// Restores the interval when the application closes while the page is still active, since
        /// Deactivated may not run then.
        /// </summary>
        public void Closing()
        {
            if (_ConfigWindowIsActive)
            {
                Settings.Default.UpdateTimerIntervalMs = _TempUpdateIntervall;
            }
        }
        /// <summary>
        /// Unlike Activated, also re-raises IsCANopenDevice and leaves the timer interval alone.
        /// </summary>
        public void OnSelectedDeviceChanged()
        {
            UpdateControl();
            LoadConfigurationCommand.Execute(null);
            OnPropertyChanged(nameof(IsDeviceSelected));
            OnPropertyChanged(nameof(IsControllerBoardOrDriveSystem));
            OnPropertyChanged(nameof(IsConverter));
            OnPropertyChanged(nameof(IsCANopenDevice));
            OnPropertyChanged(nameof(IsAllowedToChangeBitrate));
            OnPropertyChanged(nameof(IsAllowedToChangeConfig));
            OnPropertyChanged(nameof(IsNotAllowedToChangeConfig));
            OnPropertyChanged(nameof(IsAbleToFactoryReset));
        }
        #endregion Overrides

        /// <summary>
        /// The flags below are recomputed on each read, which is why changes of the selection only
        /// reach the view through the explicit OnPropertyChanged calls.
        /// </summary>
        public bool IsDeviceSelected => (SelectedElement != null);
        public bool IsControllerBoardOrDriveSystem => (SelectedElement is IVisualControllerBoard) || (SelectedElement is IVisualDriveSystem);
        public bool IsConverter => (SelectedElement is IVisualConverter);

        /// <summary>
        /// True only for the CANopen controller board and drive system types.
        /// </summary>
        public bool IsCANopenDevice => ((SelectedElement is VCANOpenControllerBoard) || (SelectedElement is VCANOpenDriveSystem)) && IsControllerBoardOrDriveSystem;

        /// <summary>
        /// True only for a CANopen drive system with exactly one converter; every other device, or
        /// no device, gives false.
        /// </summary>
        public bool IsAllowedToChangeBitrate
        {
            get
            {
                if (IsCANopenDevice && IsDeviceSelected)
                {
                    if (SelectedElement is VCANOpenDriveSystem dsys)
                    {
                        // With zero or several converters on the connection the bitrate change is
                        // refused.
                        if (dsys.Converter.Count == 1)
                        {
                            _IsAllowedToChangeBitrate = true;
                        }
                        else
                        {
                            _IsAllowedToChangeBitrate = false;
                        }
                    }
                    else
                    {
                        _IsAllowedToChangeBitrate = false;
                    }
                }
                else
                {
                    _IsAllowedToChangeBitrate = false;
                }

                // The tooltip depends on the field just set, so its change is raised from inside
                // this getter.
                OnPropertyChanged(nameof(ChangeBitrateToolTip));
                return _IsAllowedToChangeBitrate;
            }
        }

        /// <summary>
        /// Reads the backing field rather than the property, to avoid raising the notification
        /// again.
        /// </summary>
        public string ChangeBitrateToolTip
        {
            get
            {
                if (_IsAllowedToChangeBitrate)
                {
                    return "Change bitrate on device";
                }
                else
                {
                    return "Single device connection (to converter) required";
                }
            }
        }

        /// <summary>
        /// Non-CANopen devices, and no selection at all, are always allowed; a CANopen drive system
        /// only when its current NMT state key is 0x7F; a CANopen controller board never.
        /// </summary>
        public bool IsAllowedToChangeConfig
        {
            get
            {
                if (IsCANopenDevice && IsDeviceSelected)
                {
                    if (SelectedElement is VCANOpenDriveSystem dsv)
                    {
                        // Only the key of the NMT state pair is compared.
                        if (dsv.CurrentNmtState.Key == 0x7F)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                else if (!IsCANopenDevice)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Inverse flag for bindings that need the opposite visibility or enabling.
        /// </summary>
        public bool IsNotAllowedToChangeConfig => !IsAllowedToChangeConfig;

        /// <summary>
        /// SDO table index searched for by FactoryReset and IsAbleToFactoryReset.
        /// </summary>
        private int SDO_INDEX_FACTORY_RESET = 0x1011;
        /// <summary>
        /// Value written to sub-entry 4 of that table to request the reset.
        /// </summary>
        private int SDO_INDEX_FACTORY_RESET_VALUE = 0x64616F6C;

        /// <summary>
        /// Mirrors the check in FactoryReset, so the button is offered only when the reset SDO
        /// table exists.
        /// </summary>
        public bool IsAbleToFactoryReset
        {
            get
            {
                if (SelectedElement is VCANOpenDriveSystem dsv)
                {
                    return (dsv.SDODictionary.Values.Any(s => (s is SDOTable sdo) && (sdo.Index == SDO_INDEX_FACTORY_RESET)));
                }
                else if (SelectedElement is VCANOpenControllerBoard cbv)
                {
                    return (cbv.SDODictionary.Values.Any(s => (s is SDOTable sdo) && (sdo.Index == SDO_INDEX_FACTORY_RESET)));
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Null when nothing is selected; commands and bindings treat null as empty.
        /// </summary>
        public ObservableCollection<IVisualSettingPoint> SettingsCollection
        {
            get
            {
                return SelectedElement?.SettingsCollection;
            }
        }

        /// <summary>
        /// Enabled only when the selected device has at least one setting point.
        /// </summary>
        public ICommand SaveConfigurationAsCommand
        {
            get
            {
                return _SaveConfigurationAsCommand ?? (_SaveConfigurationAsCommand = new RelayCommand(obj =>
                {
                    SaveConfiguration();
                }
                , obj => ((SettingsCollection?.Count ?? 0) > 0)
                ));
            }
        }

        #region private variables
        /// <summary>
        /// Each backing field is created on first access by its command property and then reused.
        /// </summary>
        private ICommand _OpenConfigurationCommand;
        private ICommand _LoadConfigurationCommand;
        private ICommand _FactoryResetCommand;
        private ICommand _WriteConfigurationCommand;
        private ICommand _ReloadConfigurationCommand;
        private ICommand _ChangeNMTStateCommand;
        private ICommand _ChangeBitrateCommand;
        private ICommand _ChangeNodeAddrCommand;
        #endregion private variables

        /// <summary>
        /// Runs the two-phase CSV import; enabled when the device has setting points.
        /// </summary>
        public ICommand OpenConfigurationCommand
        {
            get
            {
                return _OpenConfigurationCommand ?? (_OpenConfigurationCommand = new RelayCommand(obj =>
                {
                    OpenConfiguration();
                }, obj => ((SelectedElement?.SettingsCollection?.Count ?? 0) > 0)));
            }
        }

        /// <summary>
        /// Loads current device values into each point whose access is not NA, under the lock.
        /// </summary>
        public ICommand LoadConfigurationCommand
        {
            get
            {
                return _LoadConfigurationCommand ?? (_LoadConfigurationCommand = new RelayCommand(obj =>
                {
                    if (SelectedElement != null)
                    {
                        lock (SelectedElement)
                        {
                            // The Where already drops NA points, so the inner check never rejects
                            // an item.
                            var readableItems = SelectedElement.SettingsCollection.Where(s => s.Access != AccessType.NA);
                            foreach (var sp in readableItems)
                            {
                                if (sp.Access != AccessType.NA)
                                {
                                    try
                                    {
                                        // A failure on one point is logged and shown, and loading
                                        // continues with the next point.
                                        sp.LoadDeviceValue();
                                    }
                                    catch(Exception e)
                                    {
                                        // The message uses the point's current DeviceValue, i.e.
                                        // the value before the failed load.
                                        Logger.Error(string.Format("Error in loading configuration point (Name:{0}, Value:{1})", sp.Name, sp.DeviceValue), e);
                                        MyMessageBox.Show(string.Format("Error in loading configuration point\n\nName: {0}, Value: {1}", sp.Name, sp.DeviceValue), "Load Config Error", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None);
                                    }
                                }
                            }
                        }
                    }
                }, obj => ((SelectedElement?.SettingsCollection?.Count ?? 0) > 0)));
            }
        }

        /// <summary>
        /// No can-execute check; FactoryReset itself asks for confirmation and checks the device
        /// type.
        /// </summary>
        public ICommand FactoryResetCommand
        {
            get
            {
                return _FactoryResetCommand ?? (_FactoryResetCommand = new RelayCommand(obj =>
                {
                    FactoryReset();
                }));
            }
        }

        /// <summary>
        /// Writes every writable point, stores the parameters, offers a restart if the device
        /// reports one is needed, then refreshes the points.
        /// </summary>
        public ICommand WriteConfigurationCommand
        {
            get
            {
                return _WriteConfigurationCommand ?? (_WriteConfigurationCommand = new RelayCommand(obj =>
                {
                    lock (SelectedElement)
                    {
                        // Only points whose own write command can execute are written; true is
                        // passed as the command parameter.
                        SelectedElement.SettingsCollection.Where(s => s.WriteValueCommand.CanExecute(null)).ForEach(s =>
                        {
                            s.WriteValueCommand.Execute(true);
                        });

                        // The first point that has a StoreParameterAction triggers it once for the
                        // whole device, after all values are written.
                        SelectedElement.SettingsCollection.FirstOrDefault(s => s.StoreParameterAction != null).StoreParameterAction();
                    }

                    // Checked after leaving the lock, because ResetNeeded takes the same lock
                    // itself.
                    if (ResetNeeded())
                    {
                        if (MyMessageBox.Show(Resources.RestartDeviceMessageBoxContent, Resources.RestartDeviceMessageBoxCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            SelectedElement.Reset();
                        }
                    }

                    // Refreshes the points so the page shows the values the device now holds.
                    UpdateDevicePoints();
                }, obj => (SelectedElement?.SettingsCollection?.Any(s => s.WriteValueCommand.CanExecute(null)) ?? false)));
            }
        }

        /// <summary>
        /// Re-reads the points without reloading device values via LoadDeviceValue.
        /// </summary>
        public ICommand ReloadConfigurationCommand
        {
            get
            {
                return _ReloadConfigurationCommand ?? (_ReloadConfigurationCommand = new RelayCommand(obj =>
                {
                    UpdateDevicePoints();
                }));
            }
        }

        /// <summary>
        /// Forwards to the device's own NMT state command; other device types are ignored.
        /// </summary>
        public ICommand ChangeNMTStateCommand
        {
            get
            {
                return _ChangeNMTStateCommand ?? (_ChangeNMTStateCommand = new RelayCommand(obj =>
                {
                    try
                    {
                        // Update timers are stopped so polling does not run during the device
                        // command.
                        StopUpdateTimers();
                        lock (SelectedElement)
                        {
                            if (SelectedElement is VCANOpenDriveSystem dsv)
                            {
                                dsv.ChangeNMTStateCommand.Execute(null);

                            }
                            else if (SelectedElement is VCANOpenControllerBoard cbv)
                            {
                                cbv.ChangeNMTStateCommand.Execute(null);
                            }
                        }
                    }
                    finally
                    {
                        // In finally, so timers restart even when the device command throws.
                        StartUpdateTimers();
                    }
                }));
            }
        }

        /// <summary>
        /// Forwards to the device's bitrate command with the same timer handling as the NMT change.
        /// </summary>
        public ICommand ChangeBitrateCommand
        {
            get
            {
                return _ChangeBitrateCommand ?? (_ChangeBitrateCommand = new RelayCommand(obj =>
                {
                    try
                    {
                        StopUpdateTimers();
                        lock (SelectedElement)
                        {
                            if (SelectedElement is VCANOpenDriveSystem dsv)
                            {
                                dsv.ChangeBitrateCommand.Execute(null);
                            }
                            else if (SelectedElement is VCANOpenControllerBoard cbv)
                            {
                                cbv.ChangeBitrateCommand.Execute(null);
                            }
                        }
                    }
                    finally
                    {
                        StartUpdateTimers();
                    }
                }));
            }
        }

        /// <summary>
        /// Forwards to the device's node address command with the same timer handling.
        /// </summary>
        public ICommand ChangeNodeAddrCommand
        {
            get
            {
                return _ChangeNodeAddrCommand ?? (_ChangeNodeAddrCommand = new RelayCommand(obj =>
                {
                    try
                    {
                        StopUpdateTimers();
                        lock (SelectedElement)
                        {
                            if (SelectedElement is VCANOpenDriveSystem dsv)
                            {
                                dsv.ChangeNodeAddrCommand.Execute(null);
                            }
                            else if (SelectedElement is VCANOpenControllerBoard cbv)
                            {
                                cbv.ChangeNodeAddrCommand.Execute(null);
                            }
                        }
                    }
                    finally
                    {
                        StartUpdateTimers();
                    }
                }));
            }
        }

        /// <summary>
        /// Raised when a single setting point has been written; it offers the same restart prompt
        /// as WriteConfigurationCommand when the device reports a restart is needed.
        /// </summary>
        private void SettingsPoint_ConfigWritten(object sender, EventArgs e)
        {
            if (ResetNeeded())
            {
                if (MyMessageBox.Show(Resources.RestartDeviceMessageBoxContent, Resources.RestartDeviceMessageBoxCaption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    SelectedElement.Reset();
                }
            }
        }
    }
}
