/*
 * Builds an execution-flow node that writes an integer percentage from an editor to the parameter
 * with fixed ID 16. A one-connection input holds the next statement and an invisible output
 * carries the editor value. FlowIn merges them into a ParametrizationStatement that is refreshed
 * on every connection change or value edit. The static constructor registers a NodeView in the
 * parametrization color with Splat.
 */
using Zalretec.FCEditor.Adlib.Rex;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Extensions;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.Properties;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;


namespace Zalretec.FCEditor.ViewModels.Nodes.Parametrization
{
    public class SetRunTorqueNodeViewModel : FCEditorNodeViewModel
    {
        private const string _FLOW_IN_IDENTIFIER = "FlowIn";
        private const string _FLOW_OUT_IDENTIFIER = "FlowOut";


        static SetRunTorqueNodeViewModel ( )
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            { Background = new SolidColorBrush(Settings.Default.ParametrizationNodeColor) }, typeof(IViewFor<SetRunTorqueNodeViewModel>));
        }

        public SetRunTorqueNodeViewModel ( )
        {
            this.Name = "Set Run Torque";
            IsCollapsed = true;

            // I/O & editor
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, PortType.Execution)
            {
                Name = "Out",
                MaxConnections = 1
            };
            // FlowOut is an input port despite its name, and it accepts at most one connected
            // statement.
            this.Inputs.Add(FlowOut);

            ValueEditor = new IntegerValueEditorViewModel();
            // Value has to exist before FlowIn is created, because FlowIn's pipeline reads
            // Value.Value. An empty editor gives 0.
            Value = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Value [%]",
                Editor = ValueEditor,
                Value = ValueEditor.ValueChanged.Select(v => new IntLiteral() { Value = v ?? 0 })
            };
            this.Outputs.Add(Value);

            // Created once and captured by the lambda below, so every emission mutates and returns
            // this same object.
            var instruction = new ParametrizationStatement();
            // Without StartWith, CombineLatest would wait for a connection change before producing
            // the first statement.
            this.FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, PortType.Execution)
            {
                Name = "In",
                Value = FlowOut.Values
                    .Connect()
                    .Select(c => Unit.Default)
                    .StartWith(Unit.Default)
                    .CombineLatest(Value.Value, (flowChange, torque) => (flowChange, torque))
                    .Select(v =>
                    {
                        // The sequence is taken from the full current list of connected values,
                        // not from the incoming changeset.
                        instruction.Flow = new SequenceStatement(this.FlowOut.Values.Items);
                        instruction.ParamID = new IntLiteral() { Value = 16 };
                        // A null value is replaced by a literal 0.
                        instruction.Value = v.torque ?? new IntLiteral() { Value = 0 };

                        return instruction;
                    })
            };
            this.Outputs.Add(this.FlowIn);
        }
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        public IntegerValueEditorViewModel ValueEditor { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> Value { get; }
    }
}
