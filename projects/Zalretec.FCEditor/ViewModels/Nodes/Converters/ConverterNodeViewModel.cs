/*
 * Converter node that renders an input expression and four integer limits as a convert(...) call
 * string. Each limit is an output on an invisible port whose value comes from its own integer
 * editor, and the Out value combines the input with those four limit streams. Nothing is evaluated
 * here; the node only formats text for whatever consumes its Out port.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using Zalretec.FCEditor.Views;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using Splat;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Converters
{
    public class ConverterNodeViewModel : FCEditorNodeViewModel
    {
        private const string _INPUT_IDENTIFIER = "Input";
        private const string _OUTPUT_IDENTIFIER = "Output";

        public ValueNodeInputViewModel<ITypedExpression<string>> Input { get; }
        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        /// <summary>
        /// These limit outputs carry editor values; the node's own Output subscribes to them as
        /// well as exposing them as ports.
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> InputLowerLimit { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> InputHigherLimit { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> OutputLowerLimit { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> OutputHigherLimit { get; }

        /// <summary>
        /// Each editor backs one limit output and is shown on that output through its Editor
        /// property.
        /// </summary>
        public IntegerValueEditorViewModel LowerInputEditor { get; } = new IntegerValueEditorViewModel();
        public IntegerValueEditorViewModel HigherInputEditor { get; } = new IntegerValueEditorViewModel();
        public IntegerValueEditorViewModel LowerOutputEditor { get; } = new IntegerValueEditorViewModel();
        public IntegerValueEditorViewModel HigherOutputEditor { get; } = new IntegerValueEditorViewModel();

        static ConverterNodeViewModel()
        {
            Locator.CurrentMutable.Register((() => new NodeView { Background = new SolidColorBrush(Properties.Settings.Default.ConverterNodeColor) }), typeof(ReactiveUI.IViewFor<ConverterNodeViewModel>));
        }

        public ConverterNodeViewModel()
        {
            Name = "Converter";
            IsCollapsed = true;

            // One connection only, so the input carries a single expression.
            Input = new FCEditorInputViewModel<ITypedExpression<string>>(_INPUT_IDENTIFIER, PortType.Integer) { Name = "In", MaxConnections = 1 };
            Inputs.Add(Input);

            // An empty editor yields null, which GetValueOrDefault turns into a literal 0.
            InputLowerLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer) { Name = "Lower Input Limit", Editor = LowerInputEditor,
                Value = LowerInputEditor.ValueChanged
                                         .Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(InputLowerLimit);

            InputHigherLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer) { Name = "Higher Input Limit", Editor = HigherInputEditor,
                Value = HigherInputEditor.ValueChanged
                                         .Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(InputHigherLimit);

            OutputLowerLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer) { Name = "Lower Output Limit", Editor = LowerOutputEditor,
                Value = LowerOutputEditor.ValueChanged
                                         .Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(OutputLowerLimit);

            OutputHigherLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer) { Name = "Higher Output Limit", Editor = HigherOutputEditor,
                Value = HigherOutputEditor.ValueChanged
                                         .Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(OutputHigherLimit);

            // CombineLatest emits only after the input and all four limits have produced a value,
            // then again on any later change to one of them.
            Output = new FCEditorOutputViewModel<ITypedExpression<string>>(_OUTPUT_IDENTIFIER, PortType.Integer)
            {
                Name = "Out",
                Value = Input.ValueChanged.CombineLatest(InputLowerLimit.Value, InputHigherLimit.Value, OutputLowerLimit.Value, OutputHigherLimit.Value, (input, inLower, inHigher, outLower, outHigher) =>
                             (input, inLower, inHigher, outLower, outHigher))
                             .Select(v => {
                                 // A disconnected input arrives as null and is written as an empty
                                 // argument.
                                 string input = v.input != null ? v.input.Value : string.Empty;
                                 // Null limits fall back to 0, matching the editor's empty case.
                                 int inLower = v.inLower != null ? v.inLower.Value : 0;
                                 int inHigher = v.inHigher != null ? v.inHigher.Value : 0;
                                 int outLower = v.outLower != null ? v.outLower.Value : 0;
                                 int outHigher = v.outHigher != null ? v.outHigher.Value : 0;
                                 // Example: input text "x" with limits 0, 1023, 0 and 100 gives
                                 // "convert(x,0,1023,0,100)"; with no input it gives
                                 // "convert(,0,1023,0,100)".
                                 return new StringLiteral { Value = $"convert({input},{inLower},{inHigher},{outLower},{outHigher})" };
                             })
            };
            Outputs.Add(Output);
        }
    }
}
