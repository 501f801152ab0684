using System;
using System.Windows;

namespace ProgressWindowProject
{
    /// <summary>
    /// Modal window showing the progress of a long running operation.
    /// <see cref="ReportProgress"/> and <see cref="Close"/> may be called from any thread.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        #region Fields

        private bool _CloseRequested;

        #endregion Fields

        #region Constructors

        public ProgressWindow()
        {
            InitializeComponent();
            // WPF throws if Owner is set to a window that has not been shown yet.
            if (Application.Current?.MainWindow?.IsLoaded == true)
            {
                Owner = Application.Current.MainWindow;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // A close requested before the window was shown is carried out once it is shown.
            ContentRendered += (sender, e) =>
            {
                if (_CloseRequested)
                {
                    CloseNow();
                }
            };
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the window modally with a caption and a first message.
        /// </summary>
        public bool? ShowDialog(string caption, string message)
        {
            Title = caption;
            MessageTextBlock.Text = message;
            return ShowDialog();
        }

        /// <summary>
        /// Shows a progress report.
        /// </summary>
        public void ReportProgress(ProgressReport report)
        {
            if (report == null)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A TotalProgress of zero or less falls back to 100, so CurrentProgress is then
                // read as a percentage.
                Bar.Maximum = report.TotalProgress > 0 ? report.TotalProgress : 100;
                // Clamps into 0..Maximum; with Maximum 100, a CurrentProgress of 150 shows 100 and
                // -5 shows 0.
                Bar.Value = Math.Min(Bar.Maximum, Math.Max(0, report.CurrentProgress));
                if (!string.IsNullOrEmpty(report.ProgressMessage))
                {
                    MessageTextBlock.Text = report.ProgressMessage;
                }
            }));
        }

        /// <summary>
        /// Closes the window once the operation has ended.
        /// </summary>
        public new void Close()
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (IsLoaded)
                {
                    CloseNow();
                }
                else
                {
                    // IsLoaded is read on the UI thread; ContentRendered picks this flag up later.
                    _CloseRequested = true;
                }
            }));
        }

        private void CloseNow()
        {
            // base.Close is needed here because this.Close would only queue another close.
            base.Close();
        }

        #endregion Methods
    }
}
