using System;
using System.Collections.Generic;
using System.Windows;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Lets the user pick the firmware version for a firmware update.
    /// </summary>
    public partial class SelectFirmwareWindow : Window
    {
        #region Constructors

        public SelectFirmwareWindow()
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The chosen firmware version.
        /// </summary>
        public Version SelectedVersion { get; private set; }

        #endregion Properties

        #region Methods

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Entries are version/flag pairs. Only an entry whose flag is true is accepted;
            // otherwise OK leaves the window open. Setting DialogResult closes the dialog.
            if (VersionsListBox.SelectedItem is KeyValuePair<Version, bool> item && item.Value)
            {
                SelectedVersion = item.Key;
                DialogResult = true;
            }
        }

        #endregion Methods
    }
}
