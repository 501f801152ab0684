/*
 * Editable string for a node, registered with its view in Splat by a static constructor that runs
 * once per type.
 */
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Editors
{
    public class TextEditorViewModel : ValueEditorViewModel<string>, IStringEditor
    {
        static TextEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new TextEditorView(), typeof(ReactiveUI.IViewFor<TextEditorViewModel>));
        }

        public TextEditorViewModel()
        {
            // Begins as empty text rather than null.
            Value = "";
        }

        /// <summary>
        /// Passes the text through unchanged, null included.
        /// </summary>
        public void SetValue(string text)
        {
            Value = text;
        }
    }
}
