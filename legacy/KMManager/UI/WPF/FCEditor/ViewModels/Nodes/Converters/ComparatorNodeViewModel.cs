/*
 * Builds a collapsed graph node whose output is a textual compare expression made from an input, a
 * mode chosen in an editor, and a compare value. The mode editor feeds an output port through an
 * IntLiteral stream. That stream is combined with the value streams of both inputs, so a change to
 * any of them emits a new expression. Nulls become empty text or 0 before formatting.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Converters
{
    public class ComparatorNodeViewModel : FCEditorNodeViewModel
    {
        private const string _INPUT_IDENTIFIER = "Input";

        private const string _OUTPUT_IDENTIFIER = "Output";

        private const string _COMPARE_VALUE_IDENTIFIER = "CompareValue";

        static ComparatorNodeViewModel()
        {
            // Registers a node view tinted with the converter colour from settings, once per type.
            Locator.CurrentMutable.Register(() => new NodeView() { Background = new SolidColorBrush(Settings.Default.ConverterNodeColor) },
                typeof(IViewFor<ComparatorNodeViewModel>));
        }

        public ComparisonModeEditorViewModel CompareModeEditor { get; }
        public ValueNodeInputViewModel<ITypedExpression<string>> Input { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> CompareMode { get; }

        public ValueNodeInputViewModel<ITypedExpression<string>> CompareValue { get; }

        /// <summary>
        /// Output
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        public ComparatorNodeViewModel() : base()
        {
            // Created first because the Mode port below binds to this editor's ValueChanged
            // stream.
            CompareModeEditor = new ComparisonModeEditorViewModel();
            Name = "Comparator";
            IsCollapsed = true;

            // Only one connection may feed this input.
            Input = new FCEditorInputViewModel<ITypedExpression<string>>(_INPUT_IDENTIFIER, PortType.Bool)
            {
                Name = "In",
                MaxConnections = 1
            };
            Inputs.Add(Input);

            // The Mode port gets its value from the editor instead of a connection; a null editor
            // value becomes 0 through GetValueOrDefault.
            CompareMode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Bool)
            {
                Name = "Mode",
                Editor = CompareModeEditor,
                Value = CompareModeEditor.ValueChanged.Select(v => new IntLiteral
                {
                    Value = v.GetValueOrDefault()
                })
            };
            Outputs.Add(CompareMode);

            CompareValue = new FCEditorInputViewModel<ITypedExpression<string>>(_COMPARE_VALUE_IDENTIFIER, PortType.Value)
            {
                Name = "Compare Value",
                MaxConnections = 1
            };
            Inputs.Add(CompareValue);


            Output = new FCEditorOutputViewModel<ITypedExpression<string>>(_OUTPUT_IDENTIFIER, PortType.Bool)
            {
                Name = "Out",
                Value = Input.ValueChanged
                    .CombineLatest(CompareMode.Value, CompareValue.ValueChanged, (input, mode, value) => (input, mode, value))
                    .Select(v =>
                    {
                        var input = v.input is null ? string.Empty : v.input.Value;
                        // The int is cast to the CompareMode enum, so interpolation prints the
                        // member name when one is defined and the number otherwise.
                        var mode = (Zalretec.KMManager.Model.CompareMode)(v.mode is null ? 0 : v.mode.Value);
                        var value = v.value is null ? string.Empty : v.value.Value;

                        // For input "a", mode 0 and value "5", the text is compare(a,X,5), where X
                        // is mode 0 formatted as above; null inputs leave empty slots.
                        return new StringLiteral
                        {
                            Value = $"compare({input},{mode},{value})"
                        };
                    })
            }
            ;
            Outputs.Add(Output);
        }
    }
}
