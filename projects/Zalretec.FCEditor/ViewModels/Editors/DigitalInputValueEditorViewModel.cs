/*
 * Integer editor for a digital input value, registered with DigitalInputValueEditorView through
 * Splat in the static constructor; IIntEditor callers store values via SetValue.
 */
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Editors
{
    public class DigitalInputValueEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        static DigitalInputValueEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new DigitalInputValueEditorView(), typeof(ReactiveUI.IViewFor<DigitalInputValueEditorViewModel>));
        }

        public DigitalInputValueEditorViewModel()
        { }

        /// <summary>
        /// Wraps the int into the nullable Value without checks.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
