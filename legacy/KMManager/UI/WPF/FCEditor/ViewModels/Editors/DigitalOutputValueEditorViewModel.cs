/*
 * Nullable int editor for a digital output value; a static constructor registers a view factory so
 * ReactiveUI can resolve a view for this type.
 */
using Zalretec.KMManager.UI.WPF.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors
{
    public class DigitalOutputValueEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        static DigitalOutputValueEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new DigitalOuputValueEidtorView(), typeof(ReactiveUI.IViewFor<DigitalOutputValueEditorViewModel>));
        }

        public DigitalOutputValueEditorViewModel() : base()
        {
        }

        /// <summary>
        /// Any int is accepted; no range is checked here.
        /// </summary>
        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
