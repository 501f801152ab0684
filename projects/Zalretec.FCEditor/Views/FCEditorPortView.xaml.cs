/*
 * Draws a connectable port as an ellipse whose fill shows the port's PortType. The colour is
 * chosen in the ViewModel setter, each time ReactiveUI assigns a model through IViewFor.
 */
using System.Windows.Controls;
using System.Windows.Media;
using ReactiveUI;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.ViewModels.Ports;

namespace Zalretec.FCEditor.Views
{
    /// <summary>
    /// A port that can be connected: a dot coloured by its <see cref="PortType"/>.
    /// </summary>
    public partial class FCEditorPortView : UserControl, IViewFor<FCEditorPortViewModel>
    {
        private FCEditorPortViewModel _ViewModel;

        public FCEditorPortViewModel ViewModel
        {
            get => _ViewModel;
            set
            {
                _ViewModel = value;
                // A null model, or a PortType with no arm here, falls to the default arm and gives
                // a white dot; for example, PortType.Enum gives orange. The fill is set only on
                // assignment, so if PortType later changes on the same model the dot keeps its old
                // colour.
                PortEllipse.Fill = value?.PortType switch
                {
                    PortType.Integer => Brushes.SteelBlue,
                    PortType.String => Brushes.ForestGreen,
                    PortType.Enum => Brushes.Orange,
                    PortType.Bool => Brushes.Purple,
                    _ => Brushes.White,
                };
            }
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (FCEditorPortViewModel)value;
        }

        public FCEditorPortView()
        {
            InitializeComponent();
        }
    }
}
