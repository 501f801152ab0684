using Zalretec.FCEditor.Interfaces;
using NodeNetwork.Toolkit.ValueNode;

namespace Zalretec.FCEditor.ViewModels.Editors
{
    /// <summary>
    /// An editor of the positioning mode. Its view does not implement IViewFor, so it is not registered (the node never shows it).
    /// </summary>
    public class PositioningModeValueEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        public PositioningModeValueEditorViewModel()
        { }

        /// <summary>
        /// Lets LoadNodes restore a saved value through IIntEditor even though this editor is never
        /// shown.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
