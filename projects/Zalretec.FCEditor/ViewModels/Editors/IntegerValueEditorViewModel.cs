/*
 * Holds a nullable whole number edited in a text box, which callers set as a plain int through the
 * constructor or the IIntEditor SetValue method.
 */
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Editors
{
    /// <summary>
    /// An editor of a whole number (a text box).
    /// </summary>
    public class IntegerValueEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        /// <summary>
        /// Runs once, before the type is first used, and registers a factory so that ReactiveUI
        /// creates a fresh IntegerValueEditorView for each of these view models.
        /// </summary>
        static IntegerValueEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new IntegerValueEditorView(), typeof(ReactiveUI.IViewFor<IntegerValueEditorViewModel>));
        }

        public IntegerValueEditorViewModel()
        { }

        public IntegerValueEditorViewModel(int value)
        {
            Value = value;
        }

        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
