/*
 * Top-level view model that owns the page view models and switches between them, checks a
 * downloaded XML feed for newer release and debug builds, and hands off to an external updater
 * tool. The constructor starts the update check on a background task, registers the known pages,
 * prunes old log files and opens the information page. Initialize and Closing are then forwarded
 * to every registered page. All navigation commands go through ChangePageViewModel, which keeps
 * CurrentPageViewModel and LastPageViewModel in step and calls Deactivated on the old page before
 * Activated on the new one. Keyboard input is watched for a fixed code that switches the shared
 * app mode to Admin.
 */
using Zalretec.KM.Framework.Events;
using Zalretec.KMM.Model;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.ViewModels.PageViewModels;
using Zalretec.Loader;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Xml.Linq;
using Enumerations = Zalretec.KMM.UI.WPF.Models.Enumerations;

namespace Zalretec.KMM.UI.WPF.ViewModels
{
    public class AppViewModel : BaseViewModel
    {
        #region consts

        /// <summary>
        /// Code compared against the rolling keyboard buffer in KeyboardInput; typing it anywhere
        /// in the key stream switches to Admin mode.
        /// </summary>
        private const string _ADMIN_PASSWORD = "9496";

        #endregion

        #region private fields

        /// <summary>
        /// Page view models keyed by their concrete type; ChangePageViewModel adds lazily created
        /// pages here, so each type is instantiated at most once per AppViewModel.
        /// </summary>
        private Dictionary<Type, IPageViewModel> _PageViewModels;
        private IPageViewModel _CurrentPageViewModel;
        private IPageViewModel _LastPageViewModel;
        /// <summary>
        /// Highest debug and release versions seen by CheckForApplicationUpdates. Both fall back to
        /// an empty Version (0.0), so before or without a successful check no running version
        /// compares as older and no update is reported.
        /// </summary>
        private Version _FreshestAvailableDebugVersion;
        private Version _FreshestAvailableRelease;

        private ICommand _UpdateApplicationCommand;
        private ICommand _ShowInformationScreenCommand;
        private ICommand _ShowConfiguraitonScreenCommand;
        private ICommand _ShowControlScreenCommand;
        private ICommand _ShowSequenceScreenCommand;
        private ICommand _ShowTestRangeScreenCommand;
        private ICommand _ShowSettingsScreenCommand;
        private ICommand _ShowAboutScreenCommand;
        private ICommand _OpenHelpCommand;

        #endregion

        #region public properties

        /// <summary>
        /// Created on first access, so the constructor can add to it without a separate
        /// initialiser.
        /// </summary>
        public Dictionary<Type, IPageViewModel> PageViewModels
        {
            get
            {
                return _PageViewModels ?? (_PageViewModels = new Dictionary<Type, IPageViewModel>());
            }
        }

        /// <summary>
        /// Holds null while the sequence page is shown; see ChangePageViewModel.
        /// </summary>
        public IPageViewModel CurrentPageViewModel
        {
            get
            {
                return _CurrentPageViewModel;
            }
            set
            {
                SetProperty(ref _CurrentPageViewModel, value);
            }
        }

        public IPageViewModel LastPageViewModel
        {
            get
            {
                return _LastPageViewModel;
            }
            set
            {
                SetProperty(ref _LastPageViewModel, value);
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if SequenceViewModel was not registered; the constructor
        /// always registers it.
        /// </summary>
        public IPageViewModel SequenceViewModel
        {
            get
            {
                return PageViewModels[typeof(SequenceViewModel)];
            }
        }

        public Version FreshestAvailableDebugVersion
        {
            get
            {
                return _FreshestAvailableDebugVersion ?? (_FreshestAvailableDebugVersion = new Version());
            }
            set
            {
                SetProperty(ref _FreshestAvailableDebugVersion, value);
            }
        }

        public Version FreshestAvailableRelease
        {
            get
            {
                return _FreshestAvailableRelease ?? (_FreshestAvailableRelease = new Version());
            }
            set
            {
                SetProperty(ref _FreshestAvailableRelease, value);
            }
        }

        public ICommand UpdateApplicationCommand
        {
            get
            {
                // CanExecute enables the command when the running assembly is older than the
                // newest release, or, only in Admin mode, older than the newest debug build. Until
                // the background check fills in the versions, both stay 0.0 and the command stays
                // disabled.
                return _UpdateApplicationCommand ?? (_UpdateApplicationCommand = new RelayCommand(
                obj => StartApplicationUpdate(),
                obj => Assembly.GetExecutingAssembly().GetName().Version < FreshestAvailableRelease
                    || CurrentAppMode == Enumerations.AppMode.Admin && Assembly.GetExecutingAssembly().GetName().Version < FreshestAvailableDebugVersion));
            }
        }

        public ICommand ShowInformationScreenCommand
        {
            get
            {
                return _ShowInformationScreenCommand ?? (_ShowInformationScreenCommand = new RelayCommand(
                obj => ChangePageViewModel(typeof(InformationViewModel))));
            }
        }

        public ICommand ShowConfiguraitonScreenCommand
        {
            get
            {
                return _ShowConfiguraitonScreenCommand ?? (_ShowConfiguraitonScreenCommand = new RelayCommand(
                obj => ChangePageViewModel(typeof(ConfigurationViewModel))));
            }
        }

        public ICommand ShowControlScreenCommand
        {
            get
            {
                return _ShowControlScreenCommand ?? (_ShowControlScreenCommand = new RelayCommand(
                obj => ChangePageViewModel(typeof(ControlViewModel))));
            }
        }

        public ICommand ShowSequenceScreenCommand
        {
            get
            {
                // Passes null rather than a type: ChangePageViewModel treats null as the sequence
                // page, which is activated without becoming CurrentPageViewModel.
                return _ShowSequenceScreenCommand ?? (_ShowSequenceScreenCommand = new RelayCommand(
                obj => ChangePageViewModel(null)));
            }
        }

        public ICommand ShowTestRangeScreenCommand
        {
            get
            {
                return _ShowTestRangeScreenCommand ?? (_ShowTestRangeScreenCommand = new RelayCommand(
                obj => ChangePageViewModel(typeof(TestRangeViewModel))));
            }
        }

        public ICommand ShowSettingsScreenCommand
        {
            get
            {
                return _ShowSettingsScreenCommand ?? (_ShowSettingsScreenCommand = new RelayCommand(
                obj => ChangePageViewModel(typeof(SettingsViewModel))));
            }
        }

        public ICommand ShowAboutScreenCommand
        {
            get
            {
                return _ShowAboutScreenCommand ?? (_ShowAboutScreenCommand = new RelayCommand(
                obj => ChangePageViewModel(typeof(AboutViewModel))));
            }
        }

        public ICommand OpenHelpCommand
        {
            get
            {
                return _OpenHelpCommand ?? (_OpenHelpCommand = new RelayCommand(
                obj => KmmHelp.ShowHelp()));
            }
        }

        #endregion

        #region subViewModels

        /// <summary>
        /// Created with the instance and also registered in PageViewModels, so the tree receives
        /// the same Initialize and Closing calls as the pages.
        /// </summary>
        public DevicesTreeViewModel DevicesTreeViewModel { get; } = new DevicesTreeViewModel();

        #endregion

        #region init

        /// <summary>
        /// core goes to BaseViewModel, which keeps or creates the shared core. Initialize is not
        /// called here; the registered pages stay uninitialised until the owner calls Initialize.
        /// </summary>
        internal AppViewModel(ICore core)
            : base(core)
        {
            // Runs on a thread-pool task, so the page setup below does not wait for the download;
            // exceptions inside the method are caught and logged there.
            Task.Factory.StartNew(() => CheckForApplicationUpdates());

            PageViewModels.Add(typeof(InformationViewModel), new InformationViewModel());
            PageViewModels.Add(typeof(ConfigurationViewModel), new ConfigurationViewModel());
            PageViewModels.Add(typeof(ControlViewModel), new ControlViewModel());
            PageViewModels.Add(typeof(SequenceViewModel), new SequenceViewModel());
            PageViewModels.Add(typeof(TestRangeViewModel), new TestRangeViewModel());
            PageViewModels.Add(typeof(SettingsViewModel), new SettingsViewModel());
            PageViewModels.Add(typeof(AboutViewModel), new AboutViewModel());
            PageViewModels.Add(typeof(DevicesTreeViewModel), DevicesTreeViewModel);

            UpdateLogfiles();

            // Must come after the registrations so the information page is found in the dictionary
            // rather than created and initialised through the lazy path.
            ChangePageViewModel(typeof(InformationViewModel));
        }

        /// <summary>
        /// Passes null, so BaseViewModel creates a core only if none exists yet.
        /// </summary>
        public AppViewModel()
            : this(null)
        {
        }

        #endregion

        #region updates

        /// <summary>
        /// Downloads the app-data XML from the configured URL and walks the children of the
        /// VersionControlV2 element. A child named release or debug (any case) with a parseable
        /// version attribute raises the matching Freshest property if it is higher. Children with
        /// another name, or with a missing or unparseable version, are skipped. If the element is
        /// missing, version is null and the resulting exception is caught and logged like any
        /// download or parse error.
        /// </summary>
        private void CheckForApplicationUpdates()
        {
            try
            {
                var appDataFile = string.Empty;
                using (var webClient = new WebClient())
                {
                    appDataFile = webClient.DownloadString(Settings.Default.AppDataDownloadUrl);
                }

                var appDataContent = XElement.Parse(appDataFile);

                var version = appDataContent.Element("VersionControlV2");
                foreach (var element in version.Elements())
                {
                    Version newVersion = null;

                    foreach (var attribute in element.Attributes())
                    {
                        // When several attributes are named version in different case, the last
                        // one wins; an unparseable value resets newVersion to null.
                        if (attribute.Name.LocalName.ToLower() == "version")
                        {
                            newVersion = Version.TryParse(attribute.Value, out var versionout) ? versionout : null;
                        }
                    }

                    if (newVersion != null)
                    {
                        if (element.Name.LocalName.ToLower() == "release")
                        {
                            // Only ever raises the value, so release entries 2.1 and 2.3 in either
                            // order leave the property at 2.3.
                            if (newVersion > FreshestAvailableRelease)
                            {
                                FreshestAvailableRelease = newVersion;
                            }
                        }
                        else if (element.Name.LocalName.ToLower() == "debug")
                        {
                            if (newVersion > FreshestAvailableDebugVersion)
                            {
                                FreshestAvailableDebugVersion = newVersion;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Logger.Warning("Can't load and parse KMManagerAppData.xml", exc);
            }
        }

        /// <summary>
        /// Downloads the updater executable into StorePath, starts it with a setup archive name
        /// (the versioned debug archive when debugVersion is true) and then shuts the application
        /// down. A Status.Error from the download, or an exception while starting the process, is
        /// shown in a message box and the application keeps running.
        /// </summary>
        private void DoApplicationUpdate(bool debugVersion)
        {
            var updaterFilePath = StorePath + "KMMUpdaterTool.exe";
            var status = FileLoader.LoadFile(updaterFilePath, Settings.Default.KMMUpdaterToolDownloadPath, false);
            Logger.Information("Download KMMUpdater.exe Status: " + status.ToString());
            if (status != Status.Error)
            {
                try
                {
                    if (debugVersion)
                    {
                        Process.Start(updaterFilePath, $"SetupKannMOTIONManager2_{FreshestAvailableDebugVersion}.zip");
                    }
                    else
                    {
                        Process.Start(updaterFilePath, "SetupKannMOTIONManager2.zip");
                    }

                    // Reached only when Process.Start did not throw.
                    Application.Current.Shutdown();
                }
                catch (Exception exc)
                {
                    MyMessageBox.Show(exc.Message, "Updater exception", MessageBoxButton.OK);
                }
            }
            else
            {
                Logger.Warning("Can't load updater application.");
                MyMessageBox.Show("Can't load updater application.", "Updater error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// A newer release takes priority: if one exists, only the release update is offered, even
        /// in Admin mode. Otherwise the debug prompt appears only in Admin mode; this branch does
        /// not recheck the debug version itself and relies on the command's CanExecute for that.
        /// Both prompts default to No, and only Yes starts DoApplicationUpdate.
        /// </summary>
        private void StartApplicationUpdate()
        {
            if (FreshestAvailableRelease > Assembly.GetExecutingAssembly().GetName().Version)
            {
                if (MyMessageBox.Show("Update available for KannMOTION Manager\n\n"
                    + $"Local version is {Assembly.GetExecutingAssembly().GetName().Version}.\n"
                    + $"Available version is {FreshestAvailableRelease}.\n\n"
                    + "Do you want to update now?",
                    "Update available", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    DoApplicationUpdate(false);
                }
            }
            else
            {
                if (CurrentAppMode == Enumerations.AppMode.Admin
                    && MyMessageBox.Show("Debug update available\n\n"
                    + $"Local version is {Assembly.GetExecutingAssembly().GetName().Version}.\n"
                    + $"Available debug version is {FreshestAvailableDebugVersion}\n\n"
                    + "Do you want to update now?",
                    "Debug update available", MessageBoxButton.YesNo, MessageBoxImage.Asterisk, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    DoApplicationUpdate(true);
                }
            }
        }

        #endregion

        #region viewModel changer

        /// <summary>
        /// null selects the sequence page: the current page moves to LastPageViewModel,
        /// CurrentPageViewModel becomes null and SequenceViewModel is activated directly. Any other
        /// type is looked up; if it is not registered, it is created through its parameterless
        /// constructor, initialised and added, then made current. In both branches the properties
        /// change first, then the previous page gets Deactivated, then the new page gets Activated.
        /// </summary>
        private void ChangePageViewModel(Type type)
        {
            if (type == null)
            {
                LastPageViewModel = CurrentPageViewModel;
                CurrentPageViewModel = null;

                LastPageViewModel?.Deactivated();

                SequenceViewModel.Activated();
            }
            else
            {
                if (!PageViewModels.ContainsKey(type))
                {
                    // The as cast yields null for a type that is not an IPageViewModel, which then
                    // fails on Initialize before anything is added.
                    var pageViewModel = Activator.CreateInstance(type) as IPageViewModel;
                    pageViewModel.Initialize();
                    PageViewModels.Add(type, pageViewModel);
                }

                // Selecting the page that is already current sets LastPageViewModel to the same
                // instance, so that page is deactivated and then activated again.
                LastPageViewModel = CurrentPageViewModel;
                CurrentPageViewModel = PageViewModels[type];

                LastPageViewModel?.Deactivated();

                CurrentPageViewModel.Activated();
            }
        }

        #endregion

        #region logfile

        /// <summary>
        /// Deletes log files in LogPath whose name holds eight digits, read as year, month and day,
        /// followed by .log, once that date is more than 180 days in the past. Files without that
        /// pattern are left alone, and a missing folder is a no-op.
        /// </summary>
        private void UpdateLogfiles()
        {
            string filename = string.Empty;

            try
            {
                var directoryInfo = new DirectoryInfo(LogPath);
                if (!directoryInfo.Exists)
                {
                    return;
                }

                foreach (var fileInfo in directoryInfo.GetFiles())
                {
                    filename = fileInfo.Name;

                    // The match is unanchored, so any name with eight digits directly before .log
                    // qualifies.
                    var match = Regex.Match(fileInfo.Name, @"(\d{4})(\d{2})(\d{2})\.log");
                    if (match.Success)
                    {
                        var year = int.Parse(match.Groups[1].Value);
                        var month = int.Parse(match.Groups[2].Value);
                        var day = int.Parse(match.Groups[3].Value);
                        // An impossible date such as month 13 throws here. The catch then ends the
                        // whole loop, so later files are not checked in this run, and the warning
                        // names the file that failed.
                        var date = new DateTime(year, month, day);

                        // date is midnight of the file's day, so the age also counts the hours
                        // already elapsed today.
                        if (DateTime.Now - date > TimeSpan.FromDays(180))
                        {
                            Logger.Information("Remove logfile " + fileInfo.Name + ", older than 6 months.");
                            fileInfo.Delete();
                        }
                    }
                }
            }
            catch (Exception)
            {
                Logger.Warning("Logfile " + filename + " could not be removed.");
            }
        }

        #endregion

        #region inherited membes

        /// <summary>
        /// Forwards to every registered page, including DevicesTreeViewModel; pages created later
        /// by ChangePageViewModel are initialised there instead.
        /// </summary>
        public void Initialize()
        {
            foreach (var viewModel in PageViewModels.Values)
            {
                viewModel.Initialize();
            }
        }

        public void Rendered()
        {
        }

        /// <summary>
        /// Pages close first, so settings they change are included in the single
        /// Settings.Default.Save that follows.
        /// </summary>
        public void Closing()
        {
            foreach (var viewModel in PageViewModels.Values)
            {
                viewModel.Closing();
            }

            Settings.Default.Save();
        }

        private string _TempPassword = string.Empty;

        /// <summary>
        /// Keeps a rolling buffer of typed characters: digits from the number pad or the top row,
        /// and letters in upper case when Shift is held and lower case otherwise. Any other key
        /// returns early and leaves the buffer unchanged. After each character, leading characters
        /// are dropped until the buffer is a prefix of the admin code. When the buffer equals the
        /// code, it is cleared and the app mode becomes Admin.
        /// </summary>
        public void KeyboardInput(KeyEventArgs input)
        {
            if ((int)Key.NumPad0 <= (int)input.Key && (int)input.Key <= (int)Key.NumPad9)
            {
                // Appending an int to a string appends its decimal text, so NumPad7 adds "7".
                _TempPassword += (int)input.Key - (int)Key.NumPad0;
            }
            else if ((int)Key.D0 <= (int)input.Key && (int)input.Key <= (int)Key.D9)
            {
                _TempPassword += (int)input.Key - (int)Key.D0;
            }
            else if ((int)Key.A <= (int)input.Key && (int)input.Key <= (int)Key.Z)
            {
                _TempPassword += input.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Shift) ? input.Key.ToString() : input.Key.ToString().ToLower();
            }
            else
            {
                return;
            }

            // Ends at the latest when the buffer is empty, because every string starts with the
            // empty string. Example with a code "12": typing 1, 1, 2 gives "1", then "11" trimmed
            // to "1", then "12", which matches.
            while (!_ADMIN_PASSWORD.StartsWith(_TempPassword.Substring(0, Math.Min(_TempPassword.Length, _ADMIN_PASSWORD.Length))))
            {
                _TempPassword = _TempPassword.Substring(1);
            }

            if (_TempPassword == _ADMIN_PASSWORD)
            {
                _TempPassword = string.Empty;
                CurrentAppMode = Enumerations.AppMode.Admin;
            }
        }

        #endregion
    }
}
