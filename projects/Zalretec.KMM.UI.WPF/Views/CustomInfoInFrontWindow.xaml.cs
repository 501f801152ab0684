using System.Windows;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Topmost window showing a message during a device operation.
    /// </summary>
    public partial class CustomInfoInFrontWindow : Window
    {
        #region Constructors

        public CustomInfoInFrontWindow()
        {
            InitializeComponent();
            // WPF refuses an owner that has not been shown yet. The owner is therefore set only
            // once the main window is loaded; otherwise the window has no owner.
            if (Application.Current?.MainWindow?.IsLoaded == true)
            {
                Owner = Application.Current.MainWindow;
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The message shown.
        /// </summary>
        public string MessageString
        {
            get { return MessageTextBlock.Text; }
            set { MessageTextBlock.Text = value; }
        }

        #endregion Properties
    }
}
