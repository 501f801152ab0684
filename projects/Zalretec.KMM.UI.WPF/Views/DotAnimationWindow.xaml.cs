using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Small window showing a message with running dots until it is stopped.
    /// </summary>
    public partial class DotAnimationWindow : Window
    {
        #region Fields

        /// <summary>
        /// A DispatcherTimer ticks on the thread that created the window, so Tick can update the
        /// text block directly.
        /// </summary>
        private readonly DispatcherTimer _DotTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        private readonly TaskCompletionSource<bool> _Closed = new TaskCompletionSource<bool>();
        private string _Message = string.Empty;
        private int _DotCount;

        #endregion Fields

        #region Constructors

        public DotAnimationWindow(Window owner)
        {
            InitializeComponent();

            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            _DotTimer.Tick += (sender, e) =>
            {
                // Cycles through 0 to 3 dots: "Busy", "Busy.", "Busy..", "Busy...", then back to
                // none.
                _DotCount = (_DotCount + 1) % 4;
                MessageTextBlock.Text = _Message + new string('.', _DotCount);
            };
            // Runs however the window is closed, by the user or by StopAsync. It stops the ticks
            // and completes the task returned by ShowAndWaitForCloseAsync.
            Closed += (sender, e) =>
            {
                _DotTimer.Stop();
                _Closed.TrySetResult(true);
            };
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Shows the window with the given message; the task ends when the window is closed.
        /// </summary>
        public Task ShowAndWaitForCloseAsync(string message)
        {
            // Must run on the window's UI thread, because it calls Show.
            _Message = message;
            MessageTextBlock.Text = message;
            _DotTimer.Start();
            Show();
            return _Closed.Task;
        }

        /// <summary>
        /// Closes the window; may be called from any thread.
        /// </summary>
        public Task StopAsync()
        {
            return Dispatcher.InvokeAsync(() =>
            {
                // A window that is not visible, including one never shown, is left as it is.
                if (IsVisible)
                {
                    Close();
                }
            }).Task;
        }

        #endregion Methods
    }
}
