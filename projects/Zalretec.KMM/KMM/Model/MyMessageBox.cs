using System.Windows;

namespace Zalretec.KMM.Model
{
    /// <summary>
    /// Wrappers around the WPF MessageBox that try to own the box by the main window.
    /// </summary>
    public static class MyMessageBox
    {
        /// <summary>
        /// Implements a show messagebox function that always has the mainwindow
        /// as parent windows for call centric.
        /// </summary>
        /// <param name="messageBoxText">Message text</param>
        /// <returns><see cref="MessageBoxResult"/></returns>
        public static MessageBoxResult Show(string messageBoxText)
        {
            // The overloads chain: an empty caption, then the OK button, then no icon.
            return Show(messageBoxText, string.Empty);
        }

        /// <summary>
        /// Implements a show messagebox function that always has the mainwindow
        /// as parent windows for call centric.
        /// </summary>
        /// <param name="messageBoxText">Message text</param>
        /// <param name="caption">Window title</param>
        /// <returns><see cref="MessageBoxResult"/></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return Show(messageBoxText, caption, MessageBoxButton.OK);
        }

        /// <summary>
        /// Implements a show messagebox function that always has the mainwindow
        /// as parent windows for call centric.
        /// </summary>
        /// <param name="messageBoxText">Message text</param>
        /// <param name="caption">Window title</param>
        /// <param name="button">Button combi</param>
        /// <returns><see cref="MessageBoxResult"/></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Show(messageBoxText, caption, button, MessageBoxImage.None);
        }

        /// <summary>
        /// Implements a show messagebox function that always has the mainwindow
        /// as parent windows for call centric.
        /// </summary>
        /// <param name="messageBoxText">Message text</param>
        /// <param name="caption">Window title</param>
        /// <param name="button">Button combi</param>
        /// <param name="icon">Icon shown</param>
        /// <returns><see cref="MessageBoxResult"/></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            // Reading MainWindow from a non-UI thread throws, and so does a null
            // Application.Current. Any exception raised in the owned call falls back to an
            // ownerless box.
            try
            {
                return MessageBox.Show(Application.Current.MainWindow, messageBoxText, caption, button, icon);
            }
            catch
            {
                return MessageBox.Show(messageBoxText, caption, button, icon);
            }
        }

        /// <summary>
        /// Implements a show messagebox function that always has the mainwindow
        /// as parent windows for call centric.
        /// </summary>
        /// <param name="messageBoxText">Message text</param>
        /// <param name="caption">Window title</param>
        /// <param name="button">Button combi</param>
        /// <param name="icon">Icon shown</param>
        /// <param name="defaultResult">Send a default messagebox result</param>
        /// <returns><see cref="MessageBoxResult"/></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            // Same fallback as above, with defaultResult passed to both calls.
            try
            {
                return MessageBox.Show(Application.Current.MainWindow, messageBoxText, caption, button, icon, defaultResult);
            }
            catch
            {
                return MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
            }
        }
    }
}
