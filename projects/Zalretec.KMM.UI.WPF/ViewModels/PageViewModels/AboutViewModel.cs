using Zalretec.FCEditor;
using Zalretec.KM.Framework;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Properties;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Input;
using Zalretec.Loader;
using Zalretec.KMAPI.LLL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.BAL;

namespace Zalretec.KMM.UI.WPF.ViewModels.PageViewModels
{
    public class AboutViewModel : BaseViewModel, IPageViewModel
    {
        #region private fields

        private ICommand _OpenReleaseNotesCommand;

        #endregion

        #region public properties

        public string VersionString
        {
            get
            {
                // The resource string VersionAddition is appended directly after the numeric
                // version.
                return $"Version {Assembly.GetExecutingAssembly().GetName().Version}{Resources.VersionAddition}";
            }
        }

        public Version AppVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        public Version FCEditorVersion
        {
            get
            {
                // This and the following version properties report the version of whichever
                // assembly defines the named type.
                return Assembly.GetAssembly(typeof(EditorControl)).GetName().Version;
            }
        }

        public Version FileLoaderVersion
        {
            get
            {
                return Assembly.GetAssembly(typeof(FileLoader)).GetName().Version;
            }
        }

        public Version KMFrameworkVersion
        {
            get
            {
                return Assembly.GetAssembly(typeof(ExtensionMethods)).GetName().Version;
            }
        }

        public Version LLLVersion
        {
            get
            {
                return Assembly.GetAssembly(typeof(Connection)).GetName().Version;
            }
        }

        public Version HALVersion
        {
            get
            {
                return Assembly.GetAssembly(typeof(HALManager)).GetName().Version;
            }
        }

        public Version BALVersion
        {
            get
            {
                return Assembly.GetAssembly(typeof(BALManager)).GetName().Version;
            }
        }

        public string BootloaderRS232VersionString
        {
            get
            {
                // All three bootloader properties fall back to N/A through GetBootloaderVersion
                // when the file is missing or unreadable.
                return GetBootloaderVersion("BootloaderRS232_190092.exe");
            }
        }

        public string BootloaderRS485VersionString
        {
            get
            {
                return GetBootloaderVersion("BootloaderRS485_190108.exe");
            }
        }

        public string BootloaderCanOpenVersionString
        {
            get
            {
                return GetBootloaderVersion("BootloaderCAN_190109.exe");
            }
        }

        public static string UpdaterVersionString
        {
            get
            {
                // Same path as StorePath plus the updater file name; a missing file yields N/A
                // instead of an exception.
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION Manager\KMMUpdaterTool.exe";
                return File.Exists(path) ? FileVersionInfo.GetVersionInfo(path).FileVersion.ToString() : "N/A";
            }
        }

        public string KMHomepageUrl
        {
            get
            {
                return Settings.Default.KMHomepageUrl;
            }
        }

        public string KMMReleaseNotesUrl
        {
            get
            {
                return Settings.Default.KMMReleaseNotesUrl;
            }
        }

        /// <summary>
        /// Same folder as StorePath but without the trailing backslash, so the paths built from it
        /// add a leading one.
        /// </summary>
        public string AppDataKmmPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION Manager";
            }
        }

        public string HeaderFilesPath
        {
            get
            {
                return AppDataKmmPath + @"\GCC\src\headers";
            }
        }

        public string ApiXmlKmmPath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION\API";
            }
        }

        public string CopyrightClaim
        {
            get
            {
                // The year comes from the clock each time the property is read.
                return $"Copyright by Zalretec AG, {DateTime.Now.Year}. All rights reserved.";
            }
        }

        public ICommand OpenReleaseNotesCommand
        {
            get
            {
                // Starts a process for the configured release-notes URL; no CanExecute is given,
                // so the command is always enabled.
                return _OpenReleaseNotesCommand ?? (_OpenReleaseNotesCommand = new RelayCommand(
                obj => Process.Start(new ProcessStartInfo(KMMReleaseNotesUrl))));
            }
        }

        #endregion

        #region inherited members

        public void Initialize()
        {
        }

        public void Activated()
        {
        }

        public void Deactivated()
        {
        }

        public void Closing()
        {
        }

        #endregion

        #region private methods

        /// <summary>
        /// Reads the file version of an executable in the local data folder. Any exception, such as
        /// a missing file or a null FileVersion on a file without version info, returns N/A.
        /// </summary>
        private static string GetBootloaderVersion(string fileName)
        {
            try
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Adlos\KannMOTION Manager\" + fileName;
                return FileVersionInfo.GetVersionInfo(path).FileVersion.ToString();
            }
            catch { return "N/A"; }
        }

        #endregion
    }
}
