/*
 * Base for the view models, keeping state shared by every instance in static fields: the core, the
 * app mode, the selected element and the saved timer flags. The static constructor loads the app
 * mode from settings and points the logger at LogPath before any instance exists. Each instance
 * subscribes to the mediator, so a change to shared state made through one instance raises
 * PropertyChanged on the others too. SetProperty is the common setter and raises the event only on
 * a real change.
 */
using Zalretec.KM.Framework.Events;
using Zalretec.KMM.Logic;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Properties;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using Enumerations = Zalretec.KMM.UI.WPF.Models.Enumerations;

namespace Zalretec.KMM.UI.WPF.ViewModels
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        #region statics/constants

        private static ICore _Core;
        private static Enumerations.AppMode _CurrentAppMode;
        private static IVisualElement _SelectedElement;
        private static bool _UpdateTimerEnabled;
        private static bool _PingTimerEnabled;
        private static bool _SearchNewDevicesTimerEnabled;

        /// <summary>
        /// Per-user local application data folder plus a fixed subfolder, ending in a backslash so
        /// file names can be appended directly.
        /// </summary>
        protected static string StorePath
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION Manager\";
            }
        }

        protected static string LogPath
        {
            get
            {
                return StorePath + @"Logfiles\";
            }
        }

        #endregion

        #region protected members

        protected ICore Core
        {
            get
            {
                return _Core;
            }
        }

        /// <summary>
        /// The backing field is static, so every view model reads the same mode. SetProperty raises
        /// the event on this instance, and the mediator notification relays it to the other
        /// subscribed instances.
        /// </summary>
        public Enumerations.AppMode CurrentAppMode
        {
            get
            {
                return _CurrentAppMode;
            }
            set
            {
                if (SetProperty(ref _CurrentAppMode, value))
                {
                    Mediator.Notify(Enumerations.MediatorToken.AppModeChanged, _CurrentAppMode);
                }
            }
        }

        public IVisualElement SelectedElement
        {
            get
            {
                return _SelectedElement;
            }
            set
            {
                if (SetProperty(ref _SelectedElement, value))
                {
                    Mediator.Notify(Enumerations.MediatorToken.SelectedElementChanged, _SelectedElement);
                }
            }
        }

        #endregion

        #region public members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region init

        static BaseViewModel()
        {
            _CurrentAppMode = Settings.Default.CurrentAppMode;
            Logger.SetDirectory(LogPath);
        }

        /// <summary>
        /// A non-null core replaces the shared one, and its log events are forwarded to the logger.
        /// With null, a new Core rooted at StorePath is created only if none exists yet, so the
        /// first view model built without a core sets it up. Every construction adds both mediator
        /// subscriptions.
        /// </summary>
        public BaseViewModel(ICore core)
        {
            if (core != null)
            {
                _Core = core;
                _Core.LogEvent += (sender, args) => Logger.Publish(sender, args);
            }
            else if (Core == null)
            {
                _Core = new Core(StorePath);
                _Core.LogEvent += (sender, args) => Logger.Publish(sender, args);
            }

            Mediator.Subscribe(Enumerations.MediatorToken.AppModeChanged, obj => OnPropertyChanged(nameof(CurrentAppMode)));
            Mediator.Subscribe(Enumerations.MediatorToken.SelectedElementChanged, obj => OnPropertyChanged(nameof(SelectedElement)));
        }

        public BaseViewModel()
            : this(null)
        {
        }

        #endregion

        #region private methods

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds without DEBUG
        /// defined.
        /// </summary>
        [Conditional("DEBUG")]
        private void VerifyPropertyName(string propertyName)
        {
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                throw new ArgumentNullException(GetType().Name + " does not contain property " + propertyName + "!");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with object.Equals, so for a reference type without an override only a
        /// different instance counts as a change. Returns true only when the field was written and
        /// PropertyChanged raised, which lets setters chain extra notifications. The property name
        /// defaults to the calling member.
        /// </summary>
        protected bool SetProperty<T>(ref T reference, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (!Equals(reference, newValue))
            {
                reference = newValue;
                OnPropertyChanged(propertyName);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the current three timer flags into the static fields, then turns all three off in
        /// settings and announces each as disabled. Calling it twice before StartUpdateTimers
        /// overwrites the saved flags with false, so the timers stay off after the restore.
        /// </summary>
        protected static void StopUpdateTimers()
        {
            _UpdateTimerEnabled = Settings.Default.UpdateTimerEnabled;
            _PingTimerEnabled = Settings.Default.PingTimerEnabled;
            _SearchNewDevicesTimerEnabled = Settings.Default.SearchNewDevicesTimerEnabled;

            Settings.Default.UpdateTimerEnabled = false;
            Settings.Default.PingTimerEnabled = false;
            Settings.Default.SearchNewDevicesTimerEnabled = false;

            Mediator.Notify(Enumerations.MediatorToken.UpdateTimerEnableChanged, false);
            Mediator.Notify(Enumerations.MediatorToken.PingTimerEnableChanged, false);
            Mediator.Notify(Enumerations.MediatorToken.SearchNewDevicesTimerEnableChanged, false);
        }

        /// <summary>
        /// Restores the flags saved by StopUpdateTimers and announces them; without a prior stop,
        /// the saved fields still hold their default false.
        /// </summary>
        protected static void StartUpdateTimers()
        {
            Settings.Default.UpdateTimerEnabled = _UpdateTimerEnabled;
            Settings.Default.PingTimerEnabled = _PingTimerEnabled;
            Settings.Default.SearchNewDevicesTimerEnabled = _SearchNewDevicesTimerEnabled;

            Mediator.Notify(Enumerations.MediatorToken.UpdateTimerEnableChanged, Settings.Default.UpdateTimerEnabled);
            Mediator.Notify(Enumerations.MediatorToken.PingTimerEnableChanged, Settings.Default.PingTimerEnabled);
            Mediator.Notify(Enumerations.MediatorToken.SearchNewDevicesTimerEnableChanged, Settings.Default.SearchNewDevicesTimerEnabled);
        }

        #endregion
    }
}
