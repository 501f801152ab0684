using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Editors
{
    /// <summary>
    /// An editor of the homing mode on an input (a list of the first four HomingMode values).
    /// </summary>
    public class HomingModeEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        /// <summary>
        /// Runs once before this type is first used, so NodeNetwork can look up the view for this
        /// editor through Splat.
        /// </summary>
        static HomingModeEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new HomingModeEditorView(), typeof(ReactiveUI.IViewFor<HomingModeEditorViewModel>));
        }

        public HomingModeEditorViewModel()
        { }

        /// <summary>
        /// Lets loading code set the value through IIntEditor without knowing the concrete editor
        /// type.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
