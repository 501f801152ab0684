/*
 * Builds a collapsed graph node that emits a convert expression, mapping an input from an input
 * range onto an output range. There are four integer editors, one for each limit, and each drives
 * an output port through an IntLiteral stream. Those four streams and the input's value stream are
 * combined, so changing any limit or the connected input emits new text. Null values become empty
 * text or 0 before formatting.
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
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Converters
{
    public class ConverterNodeViewModel : FCEditorNodeViewModel
    {
        private const string _INPUT_IDENTIFIER = "Input";

        private const string _OUTPUT_IDENTIFIER = "Output";

        static ConverterNodeViewModel()
        {
            // Uses the same settings colour as the comparator node; the registration runs once,
            // when the type is first used.
            Locator.CurrentMutable.Register(() => new NodeView() { Background = new SolidColorBrush(Settings.Default.ConverterNodeColor) },
                typeof(IViewFor<ConverterNodeViewModel>));
        }

        /// <summary>
        /// Property initializers run before the constructor body, so these editors already exist
        /// when the limit ports bind to their ValueChanged streams.
        /// </summary>
        public IntegerValueEditorViewModel LowerInputEditor { get; } = new IntegerValueEditorViewModel();
        public IntegerValueEditorViewModel HigherInputEditor { get; } = new IntegerValueEditorViewModel();

        public IntegerValueEditorViewModel LowerOutputEditor { get; } = new IntegerValueEditorViewModel();
        public IntegerValueEditorViewModel HigherOutputEditor { get; } = new IntegerValueEditorViewModel();


        public ValueNodeInputViewModel<ITypedExpression<string>> Input { get; }

        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        /// <summary>
        /// Ports holding the two range limits for the incoming value.
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> InputLowerLimit { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> InputHigherLimit { get; }

        /// <summary>
        /// Ports holding the limits of the target range.
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> OutputLowerLimit { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> OutputHigherLimit { get; }

        public ConverterNodeViewModel() : base()
        {
            Name = "Converter";
            IsCollapsed = true;

            // Accepts a single connection; the combiner below treats a null value from it as empty
            // text.
            Input = new FCEditorInputViewModel<ITypedExpression<string>>(_INPUT_IDENTIFIER, PortType.Bool)
            {
                Name = "In",
                MaxConnections = 1
            };
            Inputs.Add(Input);

            // Each limit port takes its value from its editor instead of a connection, and an
            // unset (null) editor value yields 0.
            InputLowerLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Bool)
            {
                Name = "Lower Input Limit",
                Editor = LowerInputEditor,
                Value = LowerInputEditor.ValueChanged.Select(v => new IntLiteral
                {
                    Value = v.GetValueOrDefault()
                })
            };
            Outputs.Add(InputLowerLimit);

            InputHigherLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Bool)
            {
                Name = "Higher Input Limit",
                Editor = HigherInputEditor,
                Value = HigherInputEditor.ValueChanged.Select(v => new IntLiteral
                {
                    Value = v.GetValueOrDefault()
                })
            };
            Outputs.Add(InputHigherLimit);

            OutputLowerLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Bool)
            {
                Name = "Lower Output Limit",
                Editor = LowerOutputEditor,
                Value = LowerOutputEditor.ValueChanged.Select(v => new IntLiteral
                {
                    Value = v.GetValueOrDefault()
                })
            };
            Outputs.Add(OutputLowerLimit);

            OutputHigherLimit = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Bool)
            {
                Name = "Higher Output Limit",
                Editor = HigherOutputEditor,
                Value = HigherOutputEditor.ValueChanged.Select(v => new IntLiteral
                {
                    Value = v.GetValueOrDefault()
                })
            };
            Outputs.Add(OutputHigherLimit);

            Output = new FCEditorOutputViewModel<ITypedExpression<string>>(_OUTPUT_IDENTIFIER, PortType.Bool)
            {
                Name = "Out",
                Value = Input.ValueChanged
                    .CombineLatest(
                        InputLowerLimit.Value, InputHigherLimit.Value, OutputLowerLimit.Value, OutputHigherLimit.Value,
                        (input, inLower, inHigher, outLower, outHigher) => (input, inLower, inHigher, outLower, outHigher))
                    .Select(v =>
                    {
                        var input = v.input is null ? string.Empty : v.input.Value;
                        // Each limit defaults to 0 when its literal is null, so for input x an
                        // untouched node formats as convert(x,0,0,0,0).
                        var inLower = v.inLower is null ? 0 : v.inLower.Value;
                        var inHigher = v.inHigher is null ? 0 : v.inHigher.Value;
                        var outLower = v.outLower is null ? 0 : v.outLower.Value;
                        var outHigher = v.outHigher is null ? 0 : v.outHigher.Value;

                        // Input "t" with limits 0, 1023, 0 and 100 gives convert(t,0,1023,0,100);
                        // the limits are passed through without checks, so a lower limit above the
                        // higher one is kept unchanged.
                        return new StringLiteral
                        {
                            Value = $"convert({input},{inLower},{inHigher},{outLower},{outHigher})"
                        };
                    })
            };
            Outputs.Add(Output);

        }
    }

}
