/*
 * Defines a collapsed, yellow note node whose text editor content becomes a string literal on a
 * hidden output; its view is registered with fixed colours rather than the settings colour the
 * other input nodes use.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using DynamicData;
using DynamicData.Binding;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Inputs
{
    public class NoteInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string OUTPUT_IDENTIFIER = "Output";

        public TextEditorViewModel InputEditor { get; } = new TextEditorViewModel();
        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        static NoteInputNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            {
                Background = new SolidColorBrush(Colors.Yellow),
                Foreground = new SolidColorBrush(Colors.Black)
            }, typeof(IViewFor<NoteInputNodeViewModel>));
        }

        public NoteInputNodeViewModel()
        {
            Name = "Note";

            IsCollapsed = true;

            Output = new FCEditorInvisibleOutputViewModel<ITypedExpression<string>>(PortType.FC)
            {
                Editor = InputEditor,
                Value = InputEditor.ValueChanged.Select(v => new StringLiteral() { Value = v })
            };

            Outputs.Add(Output);
        }

    }
}
