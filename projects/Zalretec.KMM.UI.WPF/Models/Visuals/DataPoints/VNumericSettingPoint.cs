/*
 * Bindable wrapper around a NumericSettingPoint whose pending ConfigValue is a scaled number in
 * display units. Every assignment to ConfigValue goes through CheckRanges, which clamps it to what
 * the point's DataType can hold after scaling by Factor or Formula, applies extra limits for some
 * FactorySettingColumn names and rounds to Digits. FormattedValue, the device value in the same
 * units, is compared with ConfigValue to enable WriteValueCommand, which writes, calls Update and,
 * for a single write, asks StoreParameterAction to persist the value.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Zalretec.Formulator;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using System.Windows;
using Zalretec.KMM.Model;
using System.Windows.Input;

namespace Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints
{
    public class VNumericSettingPoint : NumericSettingPoint, IVisualSettingPoint, INotifyPropertyChanged, ISettingPoint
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
                if(SetProperty(ref _CurrentAppMode, value))
                    OnPropertyChanged("PointVisibility");
            }
        }

        /// <summary>
        /// Visible only for VisibleRW, or for WriteProtectedByPIN while CurrentAppMode is Admin.
        /// </summary>
        public Visibility PointVisibility
        {
            get
            {
                switch(Access)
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

        private double _ConfigValue;

        /// <summary>
        /// Configuration byte value
        /// </summary>
        public double ConfigValue
        {
            get { return _ConfigValue; }
            // The clamped and rounded value is stored, so reading it back may differ from what was
            // set, e.g. 150 on an acceleration point with UInt8 type and Factor 1 reads 100.
            set { SetProperty(ref _ConfigValue, CheckRanges(value)); }
        }

        #endregion

        #endregion

        #region WriteValueCommand

        public event EventHandler ConfigWritten;

        private ICommand _WriteValueCommand;

        public ICommand WriteValueCommand
        {
            get
            {
                // Compares with FormattedValue rather than DeviceValue because ConfigValue is in
                // scaled units. A boxed true parameter means multi-write; the command is cached
                // after first use.
                return _WriteValueCommand ?? (_WriteValueCommand = new RelayCommand(obj => WriteValue(((obj as bool?) == true)),
                                                                                    obj => ConfigValue != FormattedValue && PointVisibility == Visibility.Visible));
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

        protected internal VNumericSettingPoint(VNumericSettingPoint other)
            : base(other)
        {
            // Copying through the setter runs CheckRanges again for this point's DataType and
            // limits.
            ConfigValue = other.ConfigValue;
        }

        public VNumericSettingPoint()
        {
            // Self-assignment passes the initial 0 through CheckRanges, so the limits apply from
            // the start; for an acceleration point 0 becomes 1. CheckRanges throws
            // ApplicationException if DataType is not one of the handled integer types.
            ConfigValue = ConfigValue;
        }

        public VNumericSettingPoint(NumericSettingPoint numericSettingPoint)
            : base(numericSettingPoint)
        {
            // Same self-assignment, run after the base constructor so CheckRanges sees this
            // point's settings.
            ConfigValue = ConfigValue;
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Writes ConfigValue, then Update announces the new FormattedValue so the command's
        /// enabled state can be re-checked. For a single write, a timeout while storing is logged
        /// and shown, and other exceptions are only logged, both returning without ConfigWritten;
        /// with no store action a warning is shown and ConfigWritten is still raised.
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
                    MyMessageBox.Show("The device doesn't support the store nonvolatile feature.\n" + "the configured parameter is lost after a restart of the device.", "Missing feature", 
                        MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None);
                }

                if(ConfigWritten != null)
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

        /// <summary>
        /// Limits come from the integer range of DataType, converted to display units: multiplied
        /// by Factor when Formula is empty, otherwise passed through Formulator.ApplyFormula.
        /// Example for Int8 with Factor 2 and no Formula: the range is -256 to 254, so 300 becomes
        /// 254 and -300 becomes -256.
        /// </summary>
        protected double CheckRanges(double value)
        {
            switch(DataType)
            {
                case DataType.Int8:
                case DataType.SByte:
                    value = Math.Max(value, String.IsNullOrEmpty(Formula) ? SByte.MinValue * Factor : Formulator.Formulator.ApplyFormula(SByte.MinValue, Formula));
                    value = Math.Min(value, String.IsNullOrEmpty(Formula) ? SByte.MaxValue * Factor : Formulator.Formulator.ApplyFormula(SByte.MaxValue, Formula));
                    break;
                case DataType.UInt8:
                case DataType.UByte:
                    value = Math.Max(value, String.IsNullOrEmpty(Formula) ? Byte.MinValue * Factor : Formulator.Formulator.ApplyFormula(Byte.MinValue, Formula));
                    value = Math.Min(value, String.IsNullOrEmpty(Formula) ? Byte.MaxValue * Factor : Formulator.Formulator.ApplyFormula(Byte.MaxValue, Formula));
                    break;
                case DataType.Int16:
                case DataType.SShort:
                    value = Math.Max(value, String.IsNullOrEmpty(Formula) ? Int16.MinValue * Factor : Formulator.Formulator.ApplyFormula(Int16.MinValue, Formula));
                    value = Math.Min(value, String.IsNullOrEmpty(Formula) ? Int16.MaxValue * Factor : Formulator.Formulator.ApplyFormula(Int16.MaxValue, Formula));
                    break;
                case DataType.UInt16:
                case DataType.UShort:
                    value = Math.Max(value, String.IsNullOrEmpty(Formula) ? UInt16.MinValue * Factor : Formulator.Formulator.ApplyFormula(UInt16.MinValue, Formula));
                    value = Math.Min(value, String.IsNullOrEmpty(Formula) ? UInt16.MaxValue * Factor : Formulator.Formulator.ApplyFormula(UInt16.MaxValue, Formula));
                    break;
                case DataType.Int32:
                case DataType.SInteger:
                    value = Math.Max(value, String.IsNullOrEmpty(Formula) ? Int32.MinValue * Factor : Formulator.Formulator.ApplyFormula(Int32.MinValue, Formula));
                    value = Math.Min(value, String.IsNullOrEmpty(Formula) ? Int32.MaxValue * Factor : Formulator.Formulator.ApplyFormula(Int32.MaxValue, Formula));
                    break;
                case DataType.UInt32:
                case DataType.UInteger:
                    value = Math.Max(value, String.IsNullOrEmpty(Formula) ? UInt32.MinValue * Factor : Formulator.Formulator.ApplyFormula(UInt32.MinValue, Formula));
                    value = Math.Min(value, String.IsNullOrEmpty(Formula) ? UInt32.MaxValue * Factor : Formulator.Formulator.ApplyFormula(UInt32.MaxValue, Formula));
                    break;
                default:
                    throw new ApplicationException(String.Format("Invalid datatype {0} for numeric setting point!", DataType));
            }

            // Column names are compared case-insensitively by lower-casing, so
            // FactorySettingColumn must be non-null here; acceleration and deceleration are also
            // held to 1..100, so a 0 becomes 1.
            if (FactorySettingColumn.ToLower() == "acceleration" || FactorySettingColumn.ToLower() == "deceleration")
            {
                value = Math.Max(value, 1);
                value = Math.Min(value, 100);
            }

            // The four torque columns get only an upper limit of 100; their lower bound stays the
            // one from DataType.
            if (FactorySettingColumn.ToLower() == "holdingtorque" || FactorySettingColumn.ToLower() == "accelerationtorque" ||
                FactorySettingColumn.ToLower() == "runtorque" || FactorySettingColumn.ToLower() == "decelerationtorque")
            {
                value = Math.Min(value, 100);
            }

            // Rounding to Digits decimals comes after all limits, e.g. 12.346 with Digits 2 gives
            // 12.35.
            return Math.Round(value, Digits);
        }

        internal void SetRawConfigValue(UInt32 value)
        {
            // Turns a raw device integer into display units the same way the bounds are built,
            // times Factor or through Formula; e.g. raw 200 with Factor 2 and no Formula gives
            // 400. The setter then clamps and rounds it again.
            ConfigValue = Math.Round(String.IsNullOrEmpty(Formula)
                                                ? (double)value * Factor
                                                : Formulator.Formulator.ApplyFormula(value, Formula),
                                            Digits);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Call the base class' update method then notify that the formatted value changed.
        /// </summary>
        public override UInt32 Update()
        {
            // Call the base class' method
            base.Update();

            // FormattedValue is the scaled device value, so announcing it refreshes both the
            // display and the command's comparison.
            OnPropertyChanged("FormattedValue");

            return DeviceValue;
        }

        public void LoadDeviceValue()
        {
            // Copies the device value in display units; the setter runs CheckRanges, so a device
            // value outside the limits is clamped here.
            this.ConfigValue = FormattedValue;
        }

        /// <summary>
        /// Write value to the device.
        /// </summary>
        /// <param name="value">Value to be written to the device.</param>
        public new void Write(double value)
        {
            //Write Key if necessary
            if (Access == AccessType.WriteProtectedByPIN)
            {// Write RWP Key
                // For PIN-protected points the RWP key from the application settings is written
                // through the base _WriteAction before the value. This Write hides the base one,
                // so only calls made through this type send the key.
                this._WriteAction.Invoke(0,0,Settings.Default.RWPWriteKey);
            }

            base.Write(value);
        }

        #endregion
    }
}
