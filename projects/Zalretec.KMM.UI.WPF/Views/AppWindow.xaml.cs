using System.Windows;
using Zalretec.KMM.UI.WPF.Interfaces;
using Zalretec.KMM.UI.WPF.ViewModels;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Main window of the application: device tree, page buttons and the current page.
    /// </summary>
    public partial class AppWindow : Window
    {
        #region Constructors

        public AppWindow()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Event handlers

        /// <summary>
        /// The device selected in the tree becomes the selected element of all view models.
        /// </summary>
        private void DevicesTreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (DataContext is AppViewModel appViewModel)
            {
                // A cleared selection, or one that is not an IVisualElement, sets the selected
                // element to null. Nothing happens when the DataContext is not an AppViewModel.
                appViewModel.DevicesTreeViewModel.SelectedElement = e.NewValue as IVisualElement;
            }
        }

        #endregion Event handlers
    }
}
