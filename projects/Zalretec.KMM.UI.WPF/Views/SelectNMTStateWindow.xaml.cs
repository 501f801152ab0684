using System.Collections.Generic;
using System.Windows;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Lets the user pick the NMT state to send to a CANopen node.
    /// </summary>
    public partial class SelectNMTStateWindow : Window
    {
        #region Constructors

        /// <param name="states">NMT commands the converter offers (code, name)</param>
        /// <param name="currentState">Text of the node's current state</param>
        public SelectNMTStateWindow(Dictionary<byte, string> states, string currentState)
        {
            InitializeComponent();
            Owner = Application.Current?.MainWindow;

            CurrentTextBlock.Text = "Current NMT state: " + currentState;
            // Binding the dictionary makes each item a KeyValuePair<byte, string>, which
            // OkButton_Click relies on. No item is preselected.
            StatesComboBox.ItemsSource = states;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The chosen NMT state (code, name).
        /// </summary>
        public KeyValuePair<byte, string> SelectedNMTState { get; private set; }

        #endregion Properties

        #region Methods

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, OK does nothing and SelectedNMTState keeps its default pair.
            if (StatesComboBox.SelectedItem is KeyValuePair<byte, string> state)
            {
                SelectedNMTState = state;
                DialogResult = true;
            }
        }

        #endregion Methods
    }
}
