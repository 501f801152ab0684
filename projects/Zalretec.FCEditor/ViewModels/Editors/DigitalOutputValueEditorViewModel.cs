/*
 * Integer editor for a digital output value: the static constructor maps it to
 * DigitalOutputValueEditorView in Splat, and SetValue stores an int from IIntEditor callers.
 */
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Editors
{
    public class DigitalOutputValueEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        static DigitalOutputValueEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new DigitalOutputValueEditorView(), typeof(ReactiveUI.IViewFor<DigitalOutputValueEditorViewModel>));
        }

        public DigitalOutputValueEditorViewModel()
        { }

        /// <summary>
        /// No range or null handling; any int passes through.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
