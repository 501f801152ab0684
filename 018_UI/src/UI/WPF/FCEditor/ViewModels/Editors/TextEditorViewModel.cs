using Zalretec.KMManager.UI.WPF.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors
{
    public class TextEditorViewModel : ValueEditorViewModel<string>, IStringEditor
    {
        static TextEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new NoteTextEditorView(), typeof(ReactiveUI.IViewFor<TextEditorViewModel>));
        }

        public TextEditorViewModel()
        {
            Value = "";
        }

        public void SetValue(string text)
        {
            Value = text;
        }
    }
}
