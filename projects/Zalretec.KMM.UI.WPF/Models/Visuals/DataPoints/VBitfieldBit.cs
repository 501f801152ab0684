/*
 * View model for one bit of a bitfield setting, shown as a checkable item. It stores no bit state
 * itself: IsChecked reads through GetFunction and writes through SetAction, both passed its Index,
 * so the owning setting point supplies the storage and must assign GetFunction before IsChecked is
 * read. When the owner's value changes, it calls ValueChanged so bound views re-read IsChecked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Zalretec.KMM.UI.WPF.Models.Visuals.DataPoints
{
    public class VBitfieldBit : INotifyPropertyChanged
    {

        #region Properties

        public Byte Index { get; set; }
        public String Name { get; set; }

        public String RepresentationString
        {
            // Index as two hex digits, then the name, e.g. Index 10 and Name "Enable" give "0A -
            // Enable".
            get { return String.Format("{0:X2} - {1}", Index, Name); }
        }

        public bool IsChecked
        {
            get { return GetFunction(Index); }
            set
            {
                SetAction(Index, value);
                // Raised after SetAction whether or not the bit actually changed, since there is
                // no stored value to compare.
                OnPropertyChanged("IsChecked");
            }
        }

        #endregion

        #region Delegates

        public Func<Byte, bool> GetFunction;
        public Action<Byte, bool> SetAction;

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


        public void ValueChanged()
        {
            OnPropertyChanged("IsChecked");
        }
    }
}
