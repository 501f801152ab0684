/*
 * Builds an editor node that sets two digital outputs and then continues to the node connected
 * after it. Values from the two digital-output editors become integer literals on hidden outputs.
 * FlowIn combines those literals with the statement at the FlowOut input into one
 * DigitalOutputsStatement, which holds its successor as Flow.
 */
using ReactiveUI;
using Splat;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Functions
{
    public class SetDigitalOutputsNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_IN_IDENTIFIER = "FlowIn";
        private const string FLOW_OUT_IDENTIFIER = "FlowOut";

        /// <summary>
        /// The editor for the DO 1 path
        /// </summary>
        public DigitalOutputValueEditorViewModel FirstEditor { get; }

        /// <summary>
        /// The editor for the DO 2 path
        /// </summary>
        public DigitalOutputValueEditorViewModel SecondEditor { get; }

        // Inputs

        /// <summary>
        /// The next node, if any. Determines where execution goes after this node.
        /// </summary>
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        // Outputs

        /// <summary>
        /// DO 1
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> FirstDigNode { get; }

        /// <summary>
        /// DO 2
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> SecondDigNode { get; }

        /// <summary>
        /// The previous node, if any. Determines how execution flows into this node.
        /// </summary>
        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        /// <summary>
        /// Runs once per type and registers a Splat factory, so each resolved view is a new
        /// NodeView in the function-node color.
        /// </summary>
        static SetDigitalOutputsNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView
            {
                Background = new SolidColorBrush(Settings.Default.FunctionNodeColor)
            }, typeof(IViewFor<SetDigitalOutputsNodeViewModel>));
        }

        public SetDigitalOutputsNodeViewModel()
        {
            Name = "Digital Outputs";
            IsCollapsed = true;

            FirstEditor = new DigitalOutputValueEditorViewModel();
            SecondEditor = new DigitalOutputValueEditorViewModel();

            // Only one successor can connect, so the sequence built below contains zero or one
            // statement.
            FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, Model.PortType.Flow)
            {
                Name = "Out",
                MaxConnections = 1
            };
            Inputs.Add(FlowOut);

            // A null editor value is emitted as literal 0; DO 2 below does the same.
            FirstDigNode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(Model.PortType.Expression)
            {
                Name = "DO 1",
                Editor = FirstEditor,
                Value = FirstEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 })
            };
            Outputs.Add(FirstDigNode);

            SecondDigNode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(Model.PortType.Expression)
            {
                Name = "DO 2",
                Editor = SecondEditor,
                Value = SecondEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 })
            };
            Outputs.Add(SecondDigNode);

            // A single statement instance is reused and overwritten on each emission, so every
            // emitted value is the same object.
            var value = new DigitalOutputsStatement();
            // Only recalculate value when flow changes
            var flowChanges = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);
            // CombineLatest first emits once FirstDigNode and SecondDigNode have each produced a
            // value, since StartWith already supplies the flow signal. After that it emits again
            // whenever either editor changes or FlowOut's connections change.
            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, Model.PortType.Flow)
            {
                Name = "In",
                Value = flowChanges.CombineLatest(FirstDigNode.Value, SecondDigNode.Value, (flowChange, first, second) => (flowChange, first, second))

                                .Select(v =>
                                {
                                    // Flow is rebuilt from FlowOut's current items rather than
                                    // from the tuple, whose flowChange element is only a Unit
                                    // signal.
                                    value.Flow = new SequenceStatement(FlowOut.Values.Items);

                                    // A null expression falls back to literal 0, so for example a
                                    // null DO 1 value still yields DigOut1 = 0 instead of a
                                    // missing operand.
                                    value.DigOut1 = v.first ?? new IntLiteral { Value = 0 };
                                    value.DigOut2 = v.second ?? new IntLiteral { Value = 0 };

                                    return value;
                                })
            };
            Outputs.Add(FlowIn);
        }
    }
}
