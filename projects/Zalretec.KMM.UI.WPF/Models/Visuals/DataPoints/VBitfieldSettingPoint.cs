/*
 * Bindable wrapper around a BitfieldSettingPoint that lets a user edit the device's flags bit by
 * bit and write them back. For each entry in FlagsDictionary it keeps two VBitfieldBit views: one
 * reading DeviceValue, refreshed by Update, and one reading and editing ConfigValue, the pending
 * value. Setting a config bit rewrites ConfigValue, which then tells every config bit to refresh;
 * Update does the same for the device bits. WriteValueCommand writes ConfigValue, calls Update
 * and, for a single write, asks StoreParameterAction to persist it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.Framework;

namespace Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints
{
    public class VBitfieldSettingPoint : BitfieldSettingPoint, IVisualSettingPoint, INotifyPropertyChanged, ISettingPoint
    {
        #region Delegates

        public Action StoreParameterAction { get; set; }
        public Action ResetDeviceAction { get; set; }

        #endregion

        #region Properties

        private AppMode _CurrentAppMode;

        /// <summary>
        /// Determine current app mode
        /// </summary>
        public AppMode CurrentAppMode
        {
            get { return _CurrentAppMode; }
            set
            {
                if (SetProperty(ref _CurrentAppMode, value))
                    OnPropertyChanged("PointVisibility");
            }
        }

        /// <summary>
        /// Depends on Access and, for PIN-protected points, on CurrentAppMode, which is why the
        /// CurrentAppMode setter raises a change for this property. Only VisibleRW, and
        /// WriteProtectedByPIN in Admin mode, give Visible; plain Visible access and every other
        /// value give Collapsed.
        /// </summary>
        public Visibility PointVisibility
        {
            get
            {
                switch (Access)
                {
                    case AccessType.Visible:
                        return Visibility.Collapsed;
                    case AccessType.WriteProtectedByPIN:
                        return CurrentAppMode != AppMode.Admin
                                   ? Visibility.Collapsed
                                   : Visibility.Visible;
                    case AccessType.VisibleRW:
                        return Visibility.Visible;
                    default:
                        return Visibility.Collapsed;
                }
            }
        }

        #endregion

        #region Configuration

        #region ConfigValue

        private UInt32 _ConfigValue;

        /// <summary>
        /// Configuration byte value
        /// </summary>
        public UInt32 ConfigValue
        {
            get { return _ConfigValue; }
            set
            {
                // The refresh runs only when the value really changed; each config bit raises
                // IsChecked so check boxes re-read the new bits.
                if (SetProperty(ref _ConfigValue, value))
                    ConfigBitfieldsCollection.ForEach(p => p.ValueChanged());
            }
        }

        #endregion

        #region DeviceBitfieldsCollection

        /// <summary>
        /// Device bitfields collection.
        /// These bitfields are updated dynamically.
        /// </summary>
        public ObservableCollection<VBitfieldBit> DeviceBitfieldsCollection { get; private set; }

        #endregion

        #region ConfigBitfieldsCollection

        /// <summary>
        /// Configuration bit fields. Used for tool setting.
        /// These bitfields are updated dynamically.
        /// </summary>
        public ObservableCollection<VBitfieldBit> ConfigBitfieldsCollection { get; private set; }

        #endregion

        #endregion

        #region WriteValueCommand

        public event EventHandler ConfigWritten;

        private ICommand _WriteValueCommand;

        public ICommand WriteValueCommand
        {
            get
            {
                // Created once and cached. A boxed true parameter means a multi-write and skips
                // the store step; null or anything else is a single write. The command is enabled
                // only while the pending value differs from DeviceValue and the point is visible.
                return _WriteValueCommand ?? (_WriteValueCommand = new RelayCommand(obj => WriteValue(((obj as bool?) == true)),
                                                                                    obj => ConfigValue != DeviceValue && PointVisibility == Visibility.Visible));    
            }
        }

        #endregion

        #region PropertyNotification

        public event PropertyChangedEventHandler PropertyChanged;

        [Conditional("DEBUG")]
        private void VerifyPropertyName(String propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new ArgumentNullException(GetType().Name + " does not contain property " + propertyName + "!");
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Shares, rather than copies, the other point's bit collections, so the bits' delegates
        /// keep reading and writing the other point's DeviceValue and ConfigValue.
        /// </summary>
        protected internal VBitfieldSettingPoint(VBitfieldSettingPoint other) : base(other)
        {
            this.DeviceBitfieldsCollection = other.DeviceBitfieldsCollection;
            this.ConfigBitfieldsCollection = other.ConfigBitfieldsCollection;
        }

        public VBitfieldSettingPoint()
        {
            DeviceBitfieldsCollection = new ObservableCollection<VBitfieldBit>();
            ConfigBitfieldsCollection = new ObservableCollection<VBitfieldBit>();
        }

        public VBitfieldSettingPoint(BitfieldSettingPoint bitfielSettingPoint) : base(bitfielSettingPoint)
        {
            DeviceBitfieldsCollection = new ObservableCollection<VBitfieldBit>();
            ConfigBitfieldsCollection = new ObservableCollection<VBitfieldBit>();

            // Keys of FlagsDictionary serve as bit positions and values as the shown names; each
            // flag gets a device bit and a config bit with the same Index.
            foreach (var kvp in bitfielSettingPoint.FlagsDictionary)
            {
                // Device bits have no SetAction, so only reading IsChecked is supported on them; a
                // bit counts as set when DeviceValue AND (1 << Index) is non-zero, e.g. 0x0C with
                // Index 2 gives true.
                DeviceBitfieldsCollection.Add(new VBitfieldBit()
                                                  {
                                                      Index = kvp.Key,
                                                      Name = kvp.Value,
                                                      GetFunction = index => (DeviceValue & (1 << index)) > 0,
                                                  });
                ConfigBitfieldsCollection.Add(new VBitfieldBit()
                                                  {
                                                      Index = kvp.Key,
                                                      Name = kvp.Value,
                                                      GetFunction = index => (ConfigValue & (1 << index)) > 0,
                                                      SetAction = 
                                                          (index, isSet) =>
                                                              {
                                                                  // Goes through the ConfigValue setter so its change
                                                                  // notification and bit refresh run. Example with
                                                                  // ConfigValue 0x05: checking Index 3 ORs in 0x08,
                                                                  // giving 0x0D; unchecking Index 0 then clears 0x01,
                                                                  // giving 0x0C.
                                                                  if (isSet)
                                                                      this.ConfigValue |= (UInt32)(1 << index);
                                                                  else
                                                                      this.ConfigValue &= (UInt32)~(1 << index);
                                                              },
                                                  });
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Order matters: the value is written first, then Update refreshes DeviceValue and the
        /// device bits before anything is stored. With multiWrite true the method stops after that.
        /// </summary>
        private void WriteValue(bool multiWrite)
        {
            Write(ConfigValue);

            // Update the device value
            Update();

            if (!multiWrite)
            {
                // A timeout while storing is logged and shown to the user; any other exception is
                // only logged. Both return early, so ConfigWritten is not raised.
                if (StoreParameterAction != null)
                {
                    try
                    {
                        StoreParameterAction.Invoke();
                    }
                    catch (TimeoutException e)
                    {
                        Logger.Information("Timeout exception for store settings. Setting point was " + Name + ".",
                                           e);

                        KmmMessenger.Show(e);

                        return;
                    }
                    catch (Exception e)
                    {
                        Logger.Error("Unexpected exception during settings point writing.", e);

                        return;
                    }
                }
                else
                {
                    // When no store action is set, the user gets a warning and the method goes on
                    // to raise ConfigWritten.
                    Model.MyMessageBox.Show(
                        "The device doesn't support the store nonvolatile feature.\n" + "the configured parameter is lost after a restart of the device.", "Missing feature",
                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

                // Raised with null event args, only after a successful store or the missing-store
                // warning.
                if (ConfigWritten != null)
                    ConfigWritten(this, null);
            }
        }

        #region Property changed event

        protected void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected bool SetProperty<T>(ref T reference, T newValue,
                                      [CallerMemberName]String propertyName = null)
        {
            if (!Equals(reference, newValue))
            {
                reference = newValue;
                OnPropertyChanged(propertyName);

                return true;
            }
            return false;
        }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// After base.Update, DeviceValue is announced for bindings, then each device bit re-reads
        /// its state. The lock only excludes other code that locks the same collection.
        /// </summary>
        public override UInt32 Update()
        {
            // Call the base class' method
            base.Update();

            OnPropertyChanged("DeviceValue");
    
            // Update the publicly available collection
            // update the collection.
            lock (DeviceBitfieldsCollection)
                DeviceBitfieldsCollection.ForEach(b => b.ValueChanged());

            return DeviceValue;
        }

        public void LoadDeviceValue()
        {
            // Copies the device value into the pending value; the explicit refresh after it also
            // covers the case where ConfigValue was already equal, when the setter raises nothing.
            this.ConfigValue = this.DeviceValue;

            lock (ConfigBitfieldsCollection)
                ConfigBitfieldsCollection.ForEach(b => b.ValueChanged());
        }

        /// <summary>
        /// Write value to the device.
        /// </summary>
        /// <param name="value">Value to be written to the device.</param>
        public new void Write(UInt32 value)
        {
            //Write Key if necessary
            if (Access == AccessType.WriteProtectedByPIN)
            {// Write RWP Key
                // For PIN-protected points the configured RWP key is sent through the base class's
                // _WriteAction before the value. Because Write hides rather than overrides the
                // base method, this step runs only when called through this type, as WriteValue
                // does.
                this._WriteAction.Invoke(0,0,Settings.Default.RWPWriteKey);
            }

            base.Write(value);
        }

        #endregion
    }
}
