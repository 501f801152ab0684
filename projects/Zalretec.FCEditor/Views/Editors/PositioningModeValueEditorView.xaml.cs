/*
 * Code-behind for a user control with no view-model binding; construction only loads its XAML.
 */
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Interaction logic for PositioningModeValueEditorView.xaml
    /// </summary>
    public partial class PositioningModeValueEditorView : UserControl
    {
        public PositioningModeValueEditorView()
        {
            InitializeComponent();
        }
    }
}
