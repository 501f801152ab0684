/*
 * Wraps a serial controller board as a WPF view model whose properties raise PropertyChanged for
 * binding. The constructor chooses which data tables get polled, trims microstep setting choices
 * to those the motor driver lists, and builds visual setting wrappers whose store and reset
 * actions send device commands. Ping, Update, UpdateSequenceHeader and Reset talk to the device
 * under a lock on this instance and copy parsed values into properties, some of which also notify
 * the display strings derived from them. Commands are created lazily and route disconnect, test
 * start and link opening through the mediator or the system shell.
 */
namespace Zalretec.KMM.UI.WPF.Models.Visuals
{
  using Zalretec.Framework;
  using Zalretec.KM.Framework.Enumerations;
  using Zalretec.KM.Framework.Interfaces.Devices;
  using Zalretec.KMAPI.HAL.Model.DataPoints;
  using Zalretec.KMAPI.HAL.Model.SettingPoints;
  using Zalretec.KMM.Model.Devices;
  using Zalretec.KMM.Model.Enumerations;
  using Zalretec.KMM.UI.WPF.Interfaces;
  using Zalretec.KMM.UI.WPF.Models.Enumerations;
  using Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints;
  using Zalretec.KMM.UI.WPF.Properties;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Linq;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using System.Threading.Tasks;
  using System.Windows.Input;
  using KMM = Zalretec.KM.Framework.Interfaces;
  using KMMAPI_Tables = Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

  public class VSerialControllerBoard : ExtendedSerialControllerBoard, UI.WPF.Interfaces.IVisualControllerBoard
  {
    #region Constructor

    /// <summary>
    /// Passes the given board to the base constructor, then builds the poll list, filters microstep
    /// options and creates SettingsCollection; all three steps read state the base already holds.
    /// </summary>
    public VSerialControllerBoard(ExtendedSerialControllerBoard extendedSerialCBoard)
      : base(extendedSerialCBoard)
    {
      // **************************************************************************************
      // Update Lists
      // **************************************************************************************
      foreach (var table in TrackingList.Concat(OnlineList))
      {
        // Is an updatable item
        if (table.Any(p =>
          p.KMMTag == KMMTag.DigitalInputs
          || p.KMMTag == KMMTag.ErrorStatus
          || p.KMMTag == KMMTag.Temperature
          || p.KMMTag == KMMTag.SupplyVoltage
          || p.KMMTag == KMMTag.RunTime
          || p.KMMTag == KMMTag.ErrorCounter
          || p.KMMTag == KMMTag.AnalogInputs
          || p.KMMTag == KMMTag.DeviceStatus))
        {
          _UpdateList.Add(table);
        }
      }

      // **************************************************************************************
      // Settings
      // **************************************************************************************
      foreach (KMMAPI_Tables.ISettingPoint sp in extendedSerialCBoard.Settings)
      {
        // Pre version 2.0.0.0 microstep settings has to be filtered (after this version it is already filtered and this action won't trigger)
        if (sp.Name.ToLower().Contains("microstep"))
        {
          if (sp is EnumSettingPoint spTT)
          {
            IDictionary<uint, string> filteredCollection = new Dictionary<uint, string>();

            // A key is kept only if it appears, cast to MicroSteps, in the voltage-mode list; the
            // current-mode list is used only when the voltage-mode list is empty, and when both
            // are empty no key is kept and the choices end up empty.
            foreach (KeyValuePair<uint, string> kGroup in spTT.ListValues)
            {
              if (extendedSerialCBoard.MotorDriver.MicroStepsVoltageMode.Count > 0)
              {
                if (extendedSerialCBoard.MotorDriver.MicroStepsVoltageMode.Contains((MicroSteps)kGroup.Key))
                {
                  filteredCollection.Add(kGroup);
                }
              }
              else if (extendedSerialCBoard.MotorDriver.MicroStepsCurrentMode.Count > 0)
              {
                if (extendedSerialCBoard.MotorDriver.MicroStepsCurrentMode.Contains((MicroSteps)kGroup.Key))
                {
                  filteredCollection.Add(kGroup);
                }
              }
            }

            // Kept entries are gathered in a separate dictionary first and ListValues is cleared
            // and refilled afterwards, so the loop above never changes the collection it is
            // enumerating.
            spTT.ListValues.Clear();

            foreach (KeyValuePair<uint, string> group in filteredCollection)
            {
              spTT.ListValues.Add(group);
            }
          }
        }
      }

      // Built after the filtering, so the visual enum points wrap setting points that already hold
      // the trimmed choices.
      SettingsCollection = GenerateSettings(extendedSerialCBoard.Settings);
      SettingsCollection.ForEach(sp =>
      {
        // Update ON_DEMAND items to display correctly
        sp.StoreParameterAction = CommandsList.Any(c => c.KMMTag == KMMTag.CmdStoreParameter) ? new Action(() =>
        {
          CommandsList.First(c => c.KMMTag == KMMTag.CmdStoreParameter).Send();
        }) : null;
        sp.ResetDeviceAction = CommandsList.Any(c => c.KMMTag == KMMTag.CmdReset) ? new Action(() =>
        {
          CommandsList.First(c => c.KMMTag == KMMTag.CmdReset).Send();
        }) : null;
      });
    }
    #endregion

    #region Methods

    /// <summary>
    /// Open website of current instructions
    /// </summary>
    private static void OpenWebsite(Uri uri)
    {
      // Any exception, including one from a null uri, is caught and nothing is reported to the
      // caller.
      try
      {
        System.Diagnostics.Process.Start(new ProcessStartInfo(uri.AbsoluteUri));
      }
      catch { }
    }

    /// <summary>
    /// Generate Settings from Table
    /// </summary>
    /// <param name="table"></param>
    /// <returns>Settings</returns>
    private static ObservableCollection<IVisualSettingPoint> GenerateSettings(KMMAPI_Tables.ISettingsTable table)
    {
      ObservableCollection<IVisualSettingPoint> observableCollection = new ObservableCollection<IVisualSettingPoint>();

      // Returns an empty collection when the table is null or not readable; setting points that
      // are not numeric, enum or bitfield are skipped and get no wrapper.
      if (table is not null && table.CanRead)
      {
        foreach (KMM.ComObjects.Serial.ISettingPoint sp in table)
        {
          if (sp is NumericSettingPoint spNum)
          {
            observableCollection.Add(new VNumericSettingPoint(spNum));
          }
          else if (sp is EnumSettingPoint enumSp)
          {

            observableCollection.Add(new VEnumSettingPoint(enumSp));
          }
          else if (sp is BitfieldSettingPoint bitSp)
          {
            observableCollection.Add(new VBitfieldSettingPoint(bitSp));
          }
        }
      }

      return observableCollection;
    }

    /// <summary>
    /// Verifies that this object has a property with the given name.
    /// </summary>
    /// <param name="propertyName">The name of the property to verify.</param>
    [Conditional("DEBUG")]
    private void VerifyPropertyName(string propertyName)
    {
      // Verify that the property name matches a real, public, instance property on this object.
      if (TypeDescriptor.GetProperties(this)[propertyName] == null)
      {
        // The Conditional attribute removes this method and every call to it from builds without
        // the DEBUG symbol, so the check only runs in debug builds.
        throw new ArgumentNullException(GetType().Name + " does not contain property " + propertyName + "!");
      }
    }

    /// <summary>
    /// The identifier is removed from the auto-search setting and DisconnectDevice listeners are
    /// notified before CloseConnection runs, so handlers receive this instance while its connection
    /// is still open.
    /// </summary>
    private void Disconnect()
    {
      Logger.Debug("Disconnect " + IdentifierString);

      // Remove from ASCP tracking list
      Zalretec.KMM.UI.WPF.Properties.Settings.Default.AutoSearchDevices.Remove((uint)Identifier);

      // Notify BootViewModel list to remove from list only when loaded outside the bootloader
      Mediator.Notify(MediatorToken.DisconnectDevice, this);

      // Close connection
      CloseConnection();
    }

    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises this object's PropertyChanged event.
    /// </summary>
    /// <param name="propertyName">The property that has a new value.</param>
    protected void OnPropertyChanged(string propertyName)
    {
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Assigns a new value to the property. Then, raises the
    /// PropertyChanged event if needed.
    /// </summary>
    /// <typeparam name="T">The type of the property that changed.</typeparam>
    /// <param name="reference">Reference to the property backing variable.</param>
    /// <param name="newValue">The new value for the property.</param>
    /// <param name="propertyName">(optional) The name of the property that changed.</param>
    /// <returns>True if the PropertyChanged event has been raised, false if not.</returns>
    protected bool SetProperty<T>(ref T reference, T newValue, [CallerMemberName] string propertyName = null)
    {
      // object.Equals compares strings and value types by value but lists and collections by
      // reference, so assigning a freshly built list always counts as a change and raises the
      // event even if its contents match.
      if (!object.Equals(reference, newValue))
      {
        reference = newValue;
        this.OnPropertyChanged(propertyName);

        return true;
      }

      return false;
    }

    #region Properties

    public override string ToString()
    {
      // Appends the identifier in brackets, e.g. the base text followed by "[COM 3]".
      return base.ToString() + "[" + IdentifierString + "]";
    }

    /// <summary>
    /// Ping selected device
    /// </summary>
    /// <returns></returns>
    public bool Ping()
    {
      // Unknown devices report success without touching the device; known ones refresh only the
      // first tracking table, and First throws if TrackingList is empty.
      if (IsKnown)
      {
        // Ping, Update, UpdateSequenceHeader and Reset all lock on this instance, so only one of
        // them talks to the device at a time.
        lock (this)
        {
          return TrackingList.First().Update();
        }
      }

      return true;
    }

    /// <summary>
    /// Explicit interface member that forwards to the base property.
    /// </summary>
    bool UI.WPF.Interfaces.IVisualControllerBoard.IsDriverReleased => base.IsDriverReleased;

    /// <summary>
    /// Update selected device
    /// </summary>
    /// <returns></returns>
    public bool Update()
    {
      // Devices that are not known are left out of polling and report true.
      if (IsKnown)
      {
        bool status = true;
        // Each buffer stays null until its tag is seen, and only non-null buffers are published at
        // the end, so a property whose tag never appears keeps its previous value.
        List<string> errorsListBuffer = null;
        List<string> diListBuffer = null;
        ObservableCollection<KeyValuePair<string, int>> errorCounterCollectionBuffer = null;
        ObservableCollection<KeyValuePair<string, string>> analogInputsCollectionBuffer = null;

        lock (this)
        {
          try
          {
            // Is an updatable item
            foreach (var table in _UpdateList)
            {
              // Update selected tables and if an update error occures stop update process
              if (table.Update())
              {
                // Is a valid item
                foreach (var v in table.Where(dp => dp.KMMTag.HasValue))
                {
                  switch (v.KMMTag)
                  {
                    case KMMTag.SubIndex:
                      break;

                    case KMMTag.DeviceStatus:
                      // Item2 of the parsed value is the text shown, and null becomes "N/A";
                      // setting Status also re-raises the sequence properties that depend on it.
                      Status = (v as EnumDataPoint).GetParsedValue().Item2 ?? "N/A";
                      break;
                    case KMMTag.ErrorStatus:
                      // Functional data starting (only to display)
                      if (errorsListBuffer is null)
                      {
                        errorsListBuffer = new List<string>();
                      }

                      // List Parsing
                      if (v is not BitfieldDataPoint bitfieldValue)
                        break;

                      // Every set bit out of Size*8 adds its name followed by "|", e.g. bits A and
                      // C set give ["A","|","C","|"]; the trailing separator is removed after
                      // parsing.
                      for (byte b = 0; b < bitfieldValue.Size * 8; b++)
                      {
                        if (bitfieldValue[b].Item2 != true)
                          continue;

                        errorsListBuffer.Add(bitfieldValue[b].Item1);
                        errorsListBuffer.Add("|");
                      }

                      break;

                    case KMMTag.Temperature:
                      Temperature = (v as UByteDataPoint).GetFormatedValue();
                      break;
                    case KMMTag.RunTime:
                      TotalRuntime = (v as UIntegerDataPoint).GetFormatedValue();
                      break;
                    case KMMTag.ErrorCounter:
                      if (errorCounterCollectionBuffer is null)
                      {
                        errorCounterCollectionBuffer = new ObservableCollection<KeyValuePair<string, int>>();
                      }

                      // Pairs the data point name with its formatted value converted to int.
                      KeyValuePair<string, int> newItem = new KeyValuePair<string, int>((v as UShortDataPoint).Name,
                                                                                        (int)(v as UShortDataPoint).GetFormatedValue());
                      errorCounterCollectionBuffer.Add(newItem);

                      break;
                    case KMMTag.DigitalInputs:
                      // Functional data starting (only to display)
                      if (diListBuffer is null)
                      {
                        diListBuffer = new List<string>();
                      }

                      // List Parsing
                      if (v is not BitfieldDataPoint bitfieldDigitalInputValue)
                        break;

                      // Only bit names containing "DI" and not "Ain" are kept, each as
                      // "(name:state)" with "DI_" removed, e.g. a set bit "DI_3" gives "(3:1)".
                      for (byte b = 0; b < bitfieldDigitalInputValue.Size * 8; b++)
                      {
                        // Note: Remove Ain related inputs (might cause confusions)
                        if (bitfieldDigitalInputValue[b].Item1.Contains("DI") == false
                            || bitfieldDigitalInputValue[b].Item1.Contains("Ain") == true)
                          continue;

                        diListBuffer.Add(string.Format("({0}:{1})",
                          bitfieldDigitalInputValue[b].Item1.Replace("DI_", ""),
                          bitfieldDigitalInputValue[b].Item2 == true ? 1 : 0));
                      }

                      // Published inside the loop, so each DigitalInputs data point republishes
                      // the list built so far, and each new list instance re-raises
                      // DigitalInputsString.
                      DigitalInputsStatusList = diListBuffer;

                      break;

                    case KMMTag.AnalogInputs:
                      // Functional data starting (only to display)
                      if (analogInputsCollectionBuffer is null)
                      {
                        analogInputsCollectionBuffer = new ObservableCollection<KeyValuePair<string, string>>();
                      }

                      // Formats the value to one decimal place and appends the unit, e.g. 12.34
                      // with unit "V" gives "12.3 V".
                      KeyValuePair<string, string> analogInputsItem = new KeyValuePair<string, string>((v as UShortDataPoint).Name,
                                                                                                        (v as UShortDataPoint).GetFormatedValue().ToString("0.0") + " " + v.Unit);

                      analogInputsCollectionBuffer.Add(analogInputsItem);
                      break;

                    default:
                      break;
                  }
                }
              }
              else
              {
                // Stop update process due to a communication error
                throw new ApplicationException("Can't update selected device!");
              }
            }
          }
          catch (ApplicationException)
          {
            // A failed table update makes the result false and appends "COMError", so the error
            // list shows the communication failure after any error bits read before it.
            if (errorsListBuffer is null)
            {
              errorsListBuffer = new List<string>();
            }

            // Add connection error
            errorsListBuffer.Add("COMError");
            errorsListBuffer.Add("|");

            status = false;
          }
          catch (Exception)
          {
            // Any other exception propagates to the caller, and none of the buffers is published.
            throw;
          }

          // Functional data end
          if (errorsListBuffer != null)
          {
            // Remove last separator
            if (errorsListBuffer.Count > 1)
              errorsListBuffer.RemoveAt(errorsListBuffer.Count - 1);

            // Entries are always added as name and separator pairs, so the item removed is the
            // trailing "|"; a list with no entries is still published, which makes HasErrors
            // false.
            ErrorsList = errorsListBuffer;
          }

          if (errorCounterCollectionBuffer != null)
          {
            ErrorCountersCollection = errorCounterCollectionBuffer;
          }

          if (analogInputsCollectionBuffer != null)
          {
            AnalogInputCollection = analogInputsCollectionBuffer;
          }
        }

        // True unless a table update failed.
        return status;
      }
      else
      {
        // Don't consider this DUT items for update
        return true;
      }
    }

    /// <summary>
    /// Update Sequence Header(Name, Version, MemoryUsage)
    /// </summary>
    public void UpdateSequenceHeader()
    {
      lock (this)
      {
        // The single sequence-header command is used when present; the fallback needs all three of
        // the function name, function description and process description commands, and if neither
        // set exists nothing changes.
        if (CommandsList.Any(c => c.KMMTag == KMMTag.CmdReadSequenceHeader))
        {
          try
          {
            KMM.ComObjects.Serial.ICommandTable cmdTable = CommandsList.First(c => c.KMMTag == KMMTag.CmdReadSequenceHeader);
            cmdTable.Send();

            ushort version = (ushort)(cmdTable[1] as UShortDataPoint).GetFormatedValue();

            // The version word packs major in the top four bits, minor in the next four and build
            // in the low byte, e.g. 0x1203 gives 1.2.3.
            SequenceVersion = new Version((version & 0xf000) >> 12, (version & 0xf00) >> 8, (byte)version);
            // Index 3 holds the description; each character not in the
            // AllowedSequenceDescriptionChars setting is dropped before SequenceHeader is assigned
            // once.
            var tmp = (cmdTable[3] as StringDataPoint).Value as string;

            /// Restrict allowed character set FROM DEVICE VALUE
            string customDescription = string.Empty;
            foreach (var c in tmp)
            {
              if (Zalretec.KMM.UI.WPF.Properties.Settings.Default.AllowedSequenceDescriptionChars.Contains(c))
              {
                customDescription += c;
              }
            }
            SequenceHeader = customDescription;

            return;
          }
          catch (TimeoutException ex)
          {
            // On a timeout or any other error the exception is logged and shown to the user rather
            // than rethrown, and SequenceHeader and SequenceVersion keep their previous values.
            Logger.Warning("Timeout exception during \"UpdateSequenceHeader\".", ex);

            KmmMessenger.Show(ex);
          }
          catch (Exception ex)
          {
            Logger.Error("Unexpected exception during \"UpdateSequenceHeader\".", ex);

            KmmMessenger.Show(ex);
          }
        }
        else if (CommandsList.Any(c => c.KMMTag == KMMTag.CmdReadFunctionName))
        {
          if (CommandsList.Any(c => c.KMMTag == KMMTag.CmdReadFunctionDesc))
          {
            if (CommandsList.Any(c => c.KMMTag == KMMTag.CmdReadProcDesc))
            {
              try
              {
                KMM.ComObjects.Serial.ICommandTable cmdTable = CommandsList.First(c => c.KMMTag == KMMTag.CmdReadFunctionName);
                cmdTable.Send();

                string function = (cmdTable[1] as StringDataPoint).Value as string;

                cmdTable = CommandsList.First(c => c.KMMTag == KMMTag.CmdReadFunctionDesc);
                cmdTable.Send();

                // The function name and description are joined with no separator before filtering.
                string description = function + ((cmdTable[1] as StringDataPoint).Value as string);

                /// Restrict allowed character set FROM DEVICE VALUE
                SequenceHeader = string.Empty;
                foreach (var c in description)
                {
                  if (Zalretec.KMM.UI.WPF.Properties.Settings.Default.AllowedSequenceDescriptionChars.Contains(c))
                  {
                    // SequenceHeader is cleared and then grown one character at a time, raising
                    // PropertyChanged for each kept character; it is set before the version is
                    // read, so a failure at that step leaves the new header with the old version.
                    SequenceHeader += c;
                  }
                }

                // Read sequence version
                cmdTable = CommandsList.First(c => c.KMMTag == KMMTag.CmdReadProcDesc);
                cmdTable.Send();

                ushort version = (ushort)(cmdTable[1] as UShortDataPoint).GetFormatedValue();

                SequenceVersion = new Version((version & 0xf000) >> 12, (version & 0xf00) >> 8, (byte)version);

                return;
              }
              catch (TimeoutException ex)
              {
                Logger.Warning("Timeout exception during \"UpdateSequenceHeader\".", ex);

                KmmMessenger.Show(ex);
              }
              catch (Exception ex)
              {
                Logger.Error("Unexpected exception during \"UpdateSequenceHeader\".", ex);
                KmmMessenger.Show(ex);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Hard reset current device
    /// </summary>
    public void Reset()
    {
      // CanReset confirms a reset command exists, so First below finds it.
      if (CanReset)
      {
        lock (this)
        {
          // Reset device
          CommandsList.First(c => c.KMMTag == KMMTag.CmdReset).Send();
          // The 50 ms wait runs while the lock is still held, so no other locked call reaches the
          // device until it has passed.
          Task.Delay(50).Wait();
        }
      }
    }


    #endregion

    #region Data Sets

    // Handled by parent for saving exports
    uint UI.WPF.Interfaces.IVisualElement.Identifier => (uint)base.Identifier;
    /// <summary>
    /// E.g. a simulated board with identifier 3 gives "SIM 3", any other gives "COM 3".
    /// </summary>
    public string IdentifierString => (IsSimulated ? "SIM" : "COM") + $" {base.Identifier}";

    // Backup
    private bool _IsSelected;

    /// <summary>
    /// The index is zero-padded to three digits, e.g. article 12 with index 5 gives "12.005".
    /// </summary>
    public string ArticleNumberIndexString => string.Format("{0}.{1:000}", ArticleNumber, ArticleIndex);
    /// <summary>
    /// Requires a bootloader whose file name is neither null nor empty.
    /// </summary>
    public bool HasBootloader => Bootloader != null
                                 && string.IsNullOrEmpty(Bootloader.FileName) == false;
    public bool CanReset => CommandsList.Any(c => c.KMMTag == KMMTag.CmdReset);
    public bool DatasheetDeposited => DatasheetLink != null;

    public bool IsSelected
    { get => _IsSelected; set => SetProperty(ref _IsSelected, value); }

    private string _Status = "N/A";

    public string Status
    {
      get => _Status;
      private set
      {
        // Those three getters read Status to decide whether sequence data is shown, so they are
        // re-raised whenever Status changes.
        if (SetProperty(ref _Status, value))
        {
          OnPropertyChanged("SequenceHeader");
          OnPropertyChanged("SequenceHeaderDisplayed");
          OnPropertyChanged("SequenceVersionString");
        }
      }
    }

    private List<string> _ErrorsList = new List<string>();
    /// <summary>
    /// Derived from ErrorsList, whose setter raises HasErrors after each change.
    /// </summary>
    public bool HasErrors => ErrorsList.Count > 0;

    public List<string> ErrorsList
    {
      get => _ErrorsList;
      set
      {
        if (SetProperty(ref _ErrorsList, value))
        {
          OnPropertyChanged("HasErrors");
        }
      }
    }

    /// <summary>
    /// NaN means no reading yet, and TemperatureString then shows "N/A".
    /// </summary>
    private double _Temperature = double.NaN;

    public double Temperature
    {
      get => _Temperature;
      private set
      {
        if (SetProperty(ref _Temperature, value))
        {
          OnPropertyChanged("TemperatureString");
        }
      }
    }

    /// <summary>
    /// E.g. 42 gives "42 °C"; the number is formatted with the current culture.
    /// </summary>
    public string TemperatureString => !double.IsNaN(this.Temperature) ? string.Format("{0} °C", this.Temperature) : "N/A";

    private double _TotalRuntime = double.NaN;

    public double TotalRuntime
    {
      get => _TotalRuntime;
      private set
      {
        if (SetProperty(ref _TotalRuntime, value))
        {
          OnPropertyChanged("TotalRuntimeString");
        }
      }
    }

    /// <summary>
    /// E.g. 1500 gives "1500 h", and NaN gives "N/A".
    /// </summary>
    public string TotalRuntimeString => !double.IsNaN(this.TotalRuntime) ? string.Format("{0} h", this.TotalRuntime) : "N/A";

    private ObservableCollection<KeyValuePair<string, int>> _ErrorCountersCollection = new ObservableCollection<KeyValuePair<string, int>>();

    public ObservableCollection<KeyValuePair<string, int>> ErrorCountersCollection
    {
      get => _ErrorCountersCollection;
      private set => SetProperty(ref _ErrorCountersCollection, value);
    }

    private List<string> _DigitalInputsStatusList;

    public List<string> DigitalInputsStatusList
    {
      get => _DigitalInputsStatusList;
      set
      {
        if (SetProperty(ref _DigitalInputsStatusList, value))
        {
          OnPropertyChanged("DigitalInputsString");
        }
      }
    }

    public string DigitalInputsString
    {
      get
      {
        // Appends " | " after each entry and cuts the last three characters, e.g.
        // ["(1:0)","(2:1)"] gives "(1:0) | (2:1)"; a null or empty list gives "N/A".
        if (DigitalInputsStatusList != null && DigitalInputsStatusList.Count > 0)
        {
          string digitalInputsString = string.Empty;

          // Create display text
          foreach (string elem in DigitalInputsStatusList)
          {
            digitalInputsString += elem + " | ";
          }

          // Remove last separator
          return digitalInputsString.Substring(0, digitalInputsString.Length - 3);
        }

        return "N/A";
      }
    }

    private ObservableCollection<KeyValuePair<string, string>> _AnalogInputCollection = new ObservableCollection<KeyValuePair<string, string>>();

    public ObservableCollection<KeyValuePair<string, string>> AnalogInputCollection
    {
      get => _AnalogInputCollection;
      private set => SetProperty(ref _AnalogInputCollection, value);
    }

    public ObservableCollection<IVisualSettingPoint> SettingsCollection { get; }

    private string _SequenceHeader;

    public string SequenceHeader
    {
      get
      {
        // Status is checked for "sps" in any case; without it the resource placeholder is returned
        // instead of the stored header.
        if (Status.ToLower().Contains("sps") == false)  // Avoid updating outside SPS function
        {
          return Resources.NoActiveSequenceString;
        }
        else
          return _SequenceHeader;
      }
      set
      {
        if (SetProperty(ref _SequenceHeader, value))
        {
          OnPropertyChanged("SequenceHeaderDisplayed");
        }
      }
    }

    private string _SequenceHeaderDisplayed;

    public string SequenceHeaderDisplayed
    {
      get
      {
        // Reads the stored header, not its own backing field; headers longer than 20 characters
        // show their first 20 followed by "...".
        if (Status.ToLower().Contains("sps") == false)  // Avoid updating outside SPS function
        {
          return Resources.NoActiveSequenceString;
        }
        else
          return _SequenceHeader?.Length > 20 ? _SequenceHeader.Substring(0, 20) + "..." : _SequenceHeader;
      }
      set
      {
        SetProperty(ref _SequenceHeaderDisplayed, value);
      }
    }

    private Version _SequenceVersion;

    public Version SequenceVersion
    {
      get => _SequenceVersion;
      set
      {
        if (SetProperty(ref _SequenceVersion, value))
        {
          OnPropertyChanged("SequenceVersionString");
        }
      }
    }

    /// <summary>
    /// Empty unless Status contains "sps", and also empty while no version is set.
    /// </summary>
    public string SequenceVersionString => Status.ToLower().Contains("sps") ? SequenceVersion?.ToString() ?? "" : "";

    private byte? _SequenceMemoryUsage;

    public bool HasMemoryUsage => _SequenceMemoryUsage != null;

    public byte? SequenceMemoryUsage
    {
      // Reads 0 when no value is stored; HasMemoryUsage tells a stored 0 apart from no value.
      get => _SequenceMemoryUsage ?? 0;
      set
      {
        if (SetProperty(ref _SequenceMemoryUsage, value))
        {
          OnPropertyChanged("HasMemoryUsage");
        }
      }
    }

    // Internal
    private bool _ShowTestFunctions = Zalretec.KMM.UI.WPF.Properties.Settings.Default.CurrentAppMode == AppMode.Admin;

    /// <summary>
    /// Starts true only when the app mode setting is Admin and can be changed afterwards through
    /// the setter.
    /// </summary>
    public bool ShowAdminFunctions
    {
      get { return _ShowTestFunctions; }
      set { SetProperty(ref _ShowTestFunctions, value); }
    }

    private bool _IsTesting = false;

    public bool IsTesting
    {
      get { return _IsTesting; }
      set { SetProperty(ref _IsTesting, value); }
    }

    private string _DeviceInfoStatusString = "";

    public string DeviceInfoStatusString
    {
      get { return _DeviceInfoStatusString; }
      set { SetProperty(ref _DeviceInfoStatusString, value); }
    }

    /// <summary>
    /// Filled once in the constructor and read only by Update.
    /// </summary>
    readonly List<KMMAPI_Tables.IDataTable> _UpdateList = new List<KMMAPI_Tables.IDataTable>();

    #endregion

    #region ICommands

    /// <summary>
    /// Returns the command used to disconnect cBoards
    /// </summary>
    public ICommand DisconnectCommand => _DisconnectCommand ?? (_DisconnectCommand = new RelayCommand(obj => Disconnect()));
    /// <summary>
    /// Backing field for DisconnectCommand; the command is built on first access and reused
    /// afterwards, as are the other commands below.
    /// </summary>
    private ICommand _DisconnectCommand;

    /// <summary>
    /// Returns the command used to open web links for controller instructions
    /// </summary>
    public ICommand OpenControllerDatasheetCommand => _OpenControllerDatasheetCommand ?? (_OpenControllerDatasheetCommand = new RelayCommand(obj => OpenWebsite(DatasheetLink), (obj) => DatasheetDeposited));
    /// <summary>
    /// This command can execute only while DatasheetLink is set.
    /// </summary>
    private ICommand _OpenControllerDatasheetCommand;

    /// <summary>
    /// Returns the command used to open web links for controller instructions
    /// </summary>
    public ICommand OpenComProtocolCommand => _OpenComProtocolCommand ?? (_OpenComProtocolCommand = new RelayCommand(obj => OpenWebsite(ProtocolLink)));
    /// <summary>
    /// Has no CanExecute condition, so it stays enabled with or without a ProtocolLink, and errors
    /// from opening the link are caught inside OpenWebsite.
    /// </summary>
    private ICommand _OpenComProtocolCommand;

    /// <summary>
    /// Returns the command used to start device tests
    /// </summary>
    public ICommand StartTestsCommand => _StartTestsCommand ?? (_StartTestsCommand = new RelayCommand(obj => Mediator.Notify(MediatorToken.StartDeviceTest, this)));
    /// <summary>
    /// Passes this board to listeners of StartDeviceTest through the mediator.
    /// </summary>
    private ICommand _StartTestsCommand;

    #endregion
  }
}
