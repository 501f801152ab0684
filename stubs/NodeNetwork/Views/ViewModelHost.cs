// Stand-in for NodeNetwork (not served): shows the view that ReactiveUI's view locator finds for a view model.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NodeNetwork.ViewModels;
using ReactiveUI;

namespace NodeNetwork.Views
{
    /// <summary>
    /// Shows the registered view (<c>IViewFor&lt;T&gt;</c>) of <see cref="ViewModel"/>.
    /// </summary>
    internal class ViewModelHost : ContentControl
    {
        private object _ViewModel;

        public object ViewModel
        {
            get => _ViewModel;
            set
            {
                if (ReferenceEquals(_ViewModel, value))
                {
                    return;
                }
                _ViewModel = value;
                IViewFor view = value == null ? null : ViewLocator.Current.ResolveView(value);
                if (view != null)
                {
                    view.ViewModel = value;
                }
                Content = view;
            }
        }

        /// <summary>
        /// The first element of type <typeparamref name="T"/> from <paramref name="element"/> up the visual tree.
        /// </summary>
        internal static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            return (T)element;
        }
    }

    /// <summary>
    /// Holds the port view of an endpoint; connections are drawn to its centre and dragged from it.
    /// </summary>
    internal class PortHost : ViewModelHost
    {
        public Endpoint Endpoint { get; set; }
    }
}
