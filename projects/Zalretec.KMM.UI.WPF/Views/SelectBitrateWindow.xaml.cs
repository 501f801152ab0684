/*
 * Shows the CAN bitrates passed in under their enum descriptions and preselects the current one.
 * On OK, the chosen bitrate goes to SelectedBitrate and the dialog closes with a true result, so
 * callers read SelectedBitrate only after ShowDialog returns true.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.UI.WPF.Models.Enumerations;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Lets the user pick a CAN bitrate among those the device offers.
    /// </summary>
    public partial class SelectBitrateWindow : Window
    {
        #region Constructors

        public SelectBitrateWindow(List<CanBitrates> bitrates, CanBitrates currentBitrate)
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;

            CurrentTextBlock.Text = "Current bitrate: " + currentBitrate.GetEnumDescription();
            var items = bitrates.Select(b => new KeyValuePair<CanBitrates, string>(b, b.GetEnumDescription())).ToList();
            BitratesComboBox.ItemsSource = items;
            // FirstOrDefault yields a default pair when the current bitrate is not among those
            // offered.
            BitratesComboBox.SelectedItem = items.FirstOrDefault(i => i.Key == currentBitrate);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The chosen bitrate.
        /// </summary>
        public CanBitrates SelectedBitrate { get; private set; }

        #endregion Properties

        #region Methods

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, SelectedItem is null, the pattern fails, and the dialog stays
            // open.
            if (BitratesComboBox.SelectedItem is KeyValuePair<CanBitrates, string> bitrate)
            {
                SelectedBitrate = bitrate.Key;
                DialogResult = true;
            }
        }

        #endregion Methods
    }
}
