/*
 * A modal dialog for picking a node address. It opens with the current address in both the label
 * and the input box. On OK it accepts only whole numbers from 1 to 127, stores the value in
 * SelectedNodeAddr and closes with DialogResult true. Any other input shows a warning and leaves
 * the dialog open.
 */
using System.Windows;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Lets the user enter a new CANopen node address.
    /// </summary>
    public partial class SelectNodeAddressWindow : Window
    {
        #region Constructors

        public SelectNodeAddressWindow(byte currentNodeAddress)
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;

            CurrentTextBlock.Text = "Current node address: " + currentNodeAddress;
            NodeAddressTextBox.Text = currentNodeAddress.ToString();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The entered node address.
        /// </summary>
        public byte SelectedNodeAddr { get; private set; }

        #endregion Properties

        #region Methods

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // CANopen node addresses are 1..127
            if (byte.TryParse(NodeAddressTextBox.Text, out byte node) && node >= 1 && node <= 127)
            {
                SelectedNodeAddr = node;
                // Setting DialogResult closes a dialog opened with ShowDialog, so SelectedNodeAddr
                // is set first. If the dialog is cancelled, SelectedNodeAddr stays 0.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(this, "Enter a node address from 1 to 127.", "Change node address", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        #endregion Methods
    }
}
