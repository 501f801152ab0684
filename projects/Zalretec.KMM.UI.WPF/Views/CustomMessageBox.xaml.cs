using System.Windows;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Message box with a scrollable text, for messages too long for a standard message box.
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        #region Constructors

        public CustomMessageBox()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the message modally in front of the main window.
        /// </summary>
        public static void Show(string caption, string message)
        {
            var box = new CustomMessageBox { Title = caption };
            box.MessageTextBox.Text = message;
            // Same rule as CustomInfoInFrontWindow: an owner is set only once the main window is
            // loaded, because WPF rejects one not yet shown.
            if (Application.Current?.MainWindow?.IsLoaded == true)
            {
                box.Owner = Application.Current.MainWindow;
            }
            // ShowDialog blocks until the box is closed. Its result is not used.
            box.ShowDialog();
        }

        #endregion Methods
    }
}
