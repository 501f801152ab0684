/*
 * Bindable wrapper around an EnumSettingPoint whose value is one of the entries in ListValues, a
 * map from numeric value to display text. ConfigValue and ConfigString are two views of one
 * pending choice: setting either updates the other's backing field and raises its change.
 * DeviceString shows the text for the device value and is refreshed after Update.
 * WriteValueCommand writes the pending value as a single byte, calls Update and, unless it is a
 * multi-write, asks StoreParameterAction to persist it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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

namespace Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints
{
    public class VEnumSettingPoint : EnumSettingPoint, IVisualSettingPoint, INotifyPropertyChanged, ISettingPoint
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
        /// Same rules as the other setting points: Visible only for VisibleRW, or for
        /// WriteProtectedByPIN in Admin mode.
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
                if (SetProperty(ref _ConfigValue, value))
                {
                    // Writes the backing field directly so the ConfigString setter's reverse
                    // lookup is skipped; a number with no entry, e.g. 5 when only 0 and 1 are
                    // listed, shows "UNKNOWN".
                    _ConfigString = ListValues.ContainsKey(_ConfigValue) ? ListValues[_ConfigValue] : "UNKNOWN";
                    OnPropertyChanged("ConfigString");
                }
            }
        }

        #endregion

        #region ValuesCollection

        /// <summary>
        /// Values collection.
        /// 
        /// Configurable in ListValues
        /// </summary>
        public ObservableCollection<String> ValuesCollection { get; private set; }

        #endregion

        #region ConfigString

        private String _ConfigString;

        /// <summary>
        /// Config string representation used in enumerations
        /// </summary>
        public String ConfigString
        {
            get { return _ConfigString; }
            set
            {
                if (SetProperty(ref _ConfigString, value))
                {
                    // Reverse lookup of the key for the chosen text; the text must be one of the
                    // ListValues values, otherwise First throws. With duplicate texts the first
                    // matching key wins.
                    _ConfigValue = ListValues.First(e => e.Value == _ConfigString).Key;
                    OnPropertyChanged("ConfigValue");
                }
            }
        }

        #endregion

        #endregion

        #region DeviceString

        public String DeviceString
        {
            // Only the low byte of DeviceValue is looked up, e.g. 0x101 is shown as the text for
            // 1.
            get { return ListValues.ContainsKey((Byte)DeviceValue) ? ListValues[(Byte)DeviceValue] : "UNKNOWN"; }
        }

        #endregion

        #region WriteValueCommand

        public event EventHandler ConfigWritten;

        private ICommand _WriteValueCommand;

        public ICommand WriteValueCommand
        {
            get
            {
                // Cached after first use; a boxed true parameter means multi-write. Enabled while
                // the pending value differs from the full DeviceValue and the point is visible.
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

        protected internal VEnumSettingPoint(VEnumSettingPoint other) : base(other)
        {
            // Shares the other point's collection instance and picks its first entry instead of
            // copying the other's choice.
            this.ValuesCollection = other.ValuesCollection;
            this.ConfigString = ValuesCollection.FirstOrDefault();
        }

        public VEnumSettingPoint()
        {
            ValuesCollection = new ObservableCollection<String>();
            // With an empty collection FirstOrDefault gives null, which equals the initial null,
            // so no lookup runs and ConfigValue stays 0.
            ConfigString = ValuesCollection.FirstOrDefault();
        }

        public VEnumSettingPoint(EnumSettingPoint enumSettingPoint) : base(enumSettingPoint)
        {
            // Entries follow ListValues' enumeration order; selecting the first one sets
            // ConfigValue to its key.
            ValuesCollection = new ObservableCollection<String>(enumSettingPoint.ListValues.Values);
            ConfigString = ValuesCollection.FirstOrDefault();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes, then Update refreshes DeviceString before the store. Storing, its error handling
        /// and ConfigWritten follow the same path as the other setting points: a timeout or other
        /// exception ends the method without ConfigWritten, and a missing store action gives a
        /// warning and still raises it.
        /// </summary>
        private void WriteValue(bool multiWrite)
        {
            Write(ConfigValue);

            // Update the device value
            Update();

            if (!multiWrite)
            {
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
                    Model.MyMessageBox.Show(
                        "The device doesn't support the store nonvolatile feature.\n" + "the configured parameter is lost after a restart of the device.", "Missing feature", 
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None);
                }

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

        public override UInt32 Update()
        {
            // Call the base class' method
            base.Update();

            OnPropertyChanged("DeviceString");

            // Returns only the low byte of DeviceValue, matching how DeviceString and
            // LoadDeviceValue read it.
            return (Byte)DeviceValue;
        }

        public void LoadDeviceValue()
        {
            // Takes the low byte, so the ConfigValue setter also refreshes ConfigString.
            this.ConfigValue = (Byte)DeviceValue;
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
                this._WriteAction.Invoke(0,0,Settings.Default.RWPWriteKey);
            }

            // The PIN key goes first for protected points; the value is then cut to one byte, e.g.
            // 300 (0x12C) is sent as 44 (0x2C).
            base.Write((Byte)value);
        }

        #endregion
    }
}
