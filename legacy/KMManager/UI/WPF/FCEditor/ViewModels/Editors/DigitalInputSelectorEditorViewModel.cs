/*
 * Nullable int editor for choosing a digital input; the static constructor registers its view
 * once, before the first instance is created or any static member is used.
 */
using Zalretec.KMManager.UI.WPF.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors
{
    public class DigitalInputSelectorEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        static DigitalInputSelectorEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new DigitalInputSelectorEditorView(), typeof(ReactiveUI.IViewFor<DigitalInputSelectorEditorViewModel>));
        }

        public DigitalInputSelectorEditorViewModel() : base()
        {
            
        }

        /// <summary>
        /// Stores a plain int, so Value is not null after this call.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
