/*
 * Holds a comparison mode as a nullable int for a node editor, and registers the matching view
 * with Splat once per type.
 */
using Zalretec.KMManager.UI.WPF.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors
{
    public class ComparisonModeEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        static ComparisonModeEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new ComparisonModeEditorView(), typeof(ReactiveUI.IViewFor<ComparisonModeEditorViewModel>));
        }
        /// <summary>
        /// Value stays at its default, null, here; the comparator node turns a null mode into 0.
        /// </summary>
        public ComparisonModeEditorViewModel()
        {

        }

        public void SetValue(int value)
        {
            Value = value;
        }
    }

}
