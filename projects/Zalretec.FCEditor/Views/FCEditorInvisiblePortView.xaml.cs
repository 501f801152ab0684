using System.Windows.Controls;
using ReactiveUI;
using Zalretec.FCEditor.ViewModels.Ports;

namespace Zalretec.FCEditor.Views
{
    /// <summary>
    /// The port of an editor value: draws nothing, so it cannot be connected.
    /// </summary>
    public partial class FCEditorInvisiblePortView : UserControl, IViewFor<FCEditorInvisiblePortViewModel>
    {
        /// <summary>
        /// A plain property, not a dependency property, because the view draws nothing from its
        /// view model and nothing in this class reads it.
        /// </summary>
        public FCEditorInvisiblePortViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (FCEditorInvisiblePortViewModel)value;
        }

        public FCEditorInvisiblePortView()
        {
            InitializeComponent();
        }
    }
}
