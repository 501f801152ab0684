/*
 * Builds a node that emits a parametrization statement with parameter ID 19 and a value taken from
 * an integer editor. Its "In" port is an output carrying the statement to the node before it, and
 * its "Out" port is a list input receiving the statement that follows. The statement is rebuilt
 * each time the following connection or the edited value changes.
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
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Parametrization
{
    public class SetDecelerationNodeViewModel : FCEditorNodeViewModel
    {
        private const string _FLOW_IN_IDENTIFIER = "FlowIn";
        private const string _FLOW_OUT_IDENTIFIER = "FlowOut";

        static SetDecelerationNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView
            {
                Background = new SolidColorBrush(Settings.Default.ParametrizationNodeColor)
            }, typeof(IViewFor<SetDecelerationNodeViewModel>));
        }

        public IntegerValueEditorViewModel ValueEditor { get; }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> Value { get; }


        public SetDecelerationNodeViewModel()
        {
            ValueEditor = new IntegerValueEditorViewModel();

            Name = "Set Deceleration";
            IsCollapsed = true;

            // Only one following statement may connect, and its items become the statement's Flow
            // below.
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, PortType.Instruction)
            {
                Name = "Out",
                MaxConnections = 1
            };

            Inputs.Add(FlowOut);

            // A null editor value becomes a literal 0 here, so this port emits an IntLiteral
            // rather than null.
            Value = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Int)
            {
                Name = "Value [%]",
                Editor = ValueEditor,
                Value = ValueEditor.ValueChanged.Select(v => new IntLiteral() { Value = v ?? 0 })
            };

            Outputs.Add(Value);

            //Handle Instruction generation
            var instruction = new ParametrizationStatement();
            // StartWith gives CombineLatest an initial tick, so the statement emits as soon as the
            // value port does, without waiting for a change on Out.
            var flowChange =
                FlowOut.Values.Connect()
                .Select(_ => Unit.Default)
                .StartWith(Unit.Default);

            FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, PortType.Instruction)
            {
                Name = "In",
                Value = flowChange
                        .CombineLatest(Value.Value, (flowChange, dec) => (flowChange, dec))
                        .Select(v =>
                        {
                            // Items is read at emission time, so Flow holds whatever is connected
                            // when either source fires.
                            instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
                            instruction.ParamID = new IntLiteral() { Value = 19 };
                            instruction.Value = v.Item2 ?? new IntLiteral() { Value = 0 }; ;
                            return instruction;
                        })
            };

            Outputs.Add(FlowIn);
        }
    }
}
