/*
 * Integer editor for picking a digital input; the static constructor registers
 * DigitalInputSelectorEditorView with Splat, and SetValue lets IIntEditor callers write a plain
 * int into Value.
 */
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Editors
{
    public class DigitalInputSelectorEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        static DigitalInputSelectorEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new DigitalInputSelectorEditorView(), typeof(ReactiveUI.IViewFor<DigitalInputSelectorEditorViewModel>));
        }

        public DigitalInputSelectorEditorViewModel()
        { }

        /// <summary>
        /// Takes any int; no range is checked here.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
