/*
 * Lists the palette's visible nodes and raises NodeChosen with the node that was double-clicked.
 * Each time ViewModel is set, the old subscription is dropped and VisibleNodes' change set is
 * bound into a read-only collection that the list box shows. Handlers of NodeChosen decide what to
 * create from the chosen node.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using DynamicData;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Zalretec.FCEditor.ViewModels;

namespace Zalretec.FCEditor.Views
{
    /// <summary>
    /// The palette of node types; a double-click asks for a new node of the chosen type.
    /// </summary>
    public partial class NodesBoxView : UserControl, IViewFor<NodesBoxViewModel>
    {
        private NodesBoxViewModel _ViewModel;
        private IDisposable _Binding;

        /// <summary>
        /// Raised with the palette node whose type the user chose.
        /// </summary>
        public event EventHandler<NodeViewModel> NodeChosen;

        public NodesBoxViewModel ViewModel
        {
            get => _ViewModel;
            set
            {
                // Dispose the previous subscription before switching, so changes from the old
                // model no longer flow into a collection that is no longer shown.
                _Binding?.Dispose();
                _Binding = null;
                _ViewModel = value;
                NodesListBox.ItemsSource = null;
                if (value != null)
                {
                    // Bind fills nodes with the current items and keeps the collection updated for
                    // as long as _Binding lives. Subscribe starts that flow. Setting null leaves
                    // the list empty.
                    _Binding = value.VisibleNodes.Connect().Bind(out ReadOnlyObservableCollection<NodeViewModel> nodes).Subscribe();
                    NodesListBox.ItemsSource = nodes;
                }
            }
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (NodesBoxViewModel)value;
        }

        public NodesBoxView()
        {
            InitializeComponent();
        }

        private void NodesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The selected item is used instead of the item under the cursor. Nothing is raised
            // when no item is selected.
            if (NodesListBox.SelectedItem is NodeViewModel node)
            {
                NodeChosen?.Invoke(this, node);
            }
        }
    }
}
