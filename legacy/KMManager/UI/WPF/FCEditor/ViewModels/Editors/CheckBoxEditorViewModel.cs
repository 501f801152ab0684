/*
 * View model for a check box editor holding a nullable boolean; its static constructor registers
 * the matching view with Splat so ReactiveUI can resolve it.
 */
using Zalretec.KMManager.UI.WPF.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;
using System.Windows;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors
{
    public class CheckBoxEditorViewModel : ValueEditorViewModel<bool?>
    {
        static CheckBoxEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new CheckBoxEditorView(), typeof(ReactiveUI.IViewFor<CheckBoxEditorViewModel>));
        }


        public CheckBoxEditorViewModel()
        {
            // Starts at false so Value is not null before the user or SetValue changes it.
            Value = false;
        }

        public void SetValue(bool value)
        {
            Value = value;
        }
    }
}
