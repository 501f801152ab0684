/*
 * Thin static wrappers around the WPF MessageBox.Show overloads; every overload returns void, so
 * the MessageBoxResult is discarded and callers cannot learn which button was pressed. The two
 * exception overloads show fixed warning text with an OK button and use the exception's type name
 * as the caption. They never show the exception's own message.
 */
using Serilog;
using System;
using System.Windows;

namespace Zalretec.KMM.UI.WPF.Models
{
    public static class KmmMessenger
    {
        public static void Show(string message) {
            MessageBox.Show(message);
        }

        public static void Show(string message, string caption) {
            MessageBox.Show(message, caption);
        }

        public static void Show(string message, string caption, MessageBoxButton buttons) {
            MessageBox.Show(message, caption, buttons);
        }

        public static void Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon) {
            MessageBox.Show(message, caption, buttons, icon);
        }

        public static void Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult) {
            MessageBox.Show(message, caption, buttons, icon, defaultResult);
        }

        public static void Show(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult defaultResult, MessageBoxOptions options) {
            MessageBox.Show(message, caption, buttons, icon, defaultResult, options);
        }

        /// <summary>
        /// Overload resolution picks this method over Show(Exception) only when the argument's
        /// static type is TimeoutException; a TimeoutException held in an Exception variable gets
        /// the generic text instead.
        /// </summary>
        public static void Show(TimeoutException ex) {
            MessageBox.Show("Timeout exception in serial communication.\nCommand not executed.", ex.GetType().Name, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Show(Exception ex) {
            MessageBox.Show("Unexpected exception occured!", ex.GetType().Name, MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
