using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.ViewModels;
using Zalretec.KMM.UI.WPF.Views;
using AppResources = Zalretec.KMM.UI.WPF.Properties.Resources;

namespace Zalretec.KMM.UI.WPF
{
    public partial class App : Application
    {
        #region Startup

        protected override void OnStartup(StartupEventArgs args)
        {
            //Show the splash window while the application is loading
            SplashWindow splash = new SplashWindow();
            splash.VersionString = string.Format("Version {0}{1}", Assembly.GetExecutingAssembly().GetName().Version, AppResources.VersionAddition);
            splash.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // The splash must be shown before the screen lookup below, because that lookup reads
            // its window handle.
            splash.Show();

            base.OnStartup(args);

            //The main window is opened on the screen which shows the splash window
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(splash).Handle);

            AppWindow appWindow = new AppWindow();
            Current.MainWindow = appWindow;

            AppViewModel appViewModel = new AppViewModel();
            appViewModel.Initialize();

            appWindow.ContentRendered += (sender, e) => appViewModel.Rendered();
            appWindow.KeyDown += (sender, input) => appViewModel.KeyboardInput(input);
            appWindow.Closing += (sender, e) =>
            {
                appViewModel.Closing();
                // Runs after appViewModel.Closing so the logger is still open for anything that
                // call writes.
                Logger.Close();
            };

            appWindow.DataContext = appViewModel;
            appWindow.Title = "ObleRix Manager v" + Assembly.GetExecutingAssembly().GetName().Version.ToString() + AppResources.VersionAddition;

            //Center the main window on the working area of the screen
            appWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            // Example: working area left 0, width 1920, window width 1200 gives left 0 + 720 / 2 =
            // 360.
            appWindow.Left = screen.WorkingArea.Left + (screen.WorkingArea.Width - appWindow.Width) / 2d;
            appWindow.Top = screen.WorkingArea.Top + (screen.WorkingArea.Height - appWindow.Height) / 2d;

            //Close the splash window as soon as the main window is shown
            appWindow.ContentRendered += (sender, e) => splash.Close();
            // This handler is added after the one that calls appViewModel.Rendered, so on first
            // render the splash closes only once Rendered has returned.
            appWindow.Show();
        }

        #endregion Startup
    }
}
