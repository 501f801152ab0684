/*
 * Defines a collapsed node that produces a parametrization statement carrying the constant
 * parameter number 18 and an integer value taken from an inline editor. The editor's values become
 * IntLiteral expressions on the Value output. The In output recombines whenever that value or the
 * list of statements on the Out input changes. It rewrites one shared ParametrizationStatement and
 * emits it again. Out accepts at most one connection, and its statements become the statement's
 * Flow.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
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

using Settings = Zalretec.FCEditor.Properties.Settings;

namespace Zalretec.FCEditor.ViewModels.Nodes.Parametrization
{
    public class SetAccelerationNodeViewModel : FCEditorNodeViewModel
    {
        private const           string                                                                      _FLOW_IN_IDENTIFIER  = nameof( FlowIn );
        private const           string                                                                      _FLOW_OUT_IDENTIFIER = nameof( FlowOut );
        public                  IntegerValueEditorViewModel                                                 ValueEditor         { get; } = new IntegerValueEditorViewModel();
        public                  ValueNodeOutputViewModel<IStatement>                                        FlowIn              { get; }
        public                  ValueListNodeInputViewModel<IStatement>                                     FlowOut             { get; }
        public                  ValueNodeOutputViewModel<ITypedExpression<int>>                            Value               { get; }

        static SetAccelerationNodeViewModel ( ) => Locator.CurrentMutable.Register( () => new NodeView() { Background = new SolidColorBrush( Settings.Default.ParametrizationNodeColor ) }, typeof( IViewFor<SetAccelerationNodeViewModel> ) );

        public SetAccelerationNodeViewModel ( )
        {
            Name         = "Set Acceleration";
            IsCollapsed = true;

            // Out is an input port: execution statements flow into this node from the next node in
            // the chain. MaxConnections 1 keeps the chain linear.
            FlowOut = new FCEditorListInputViewModel<IStatement>( _FLOW_OUT_IDENTIFIER, PortType.Execution ) { Name = "Out", MaxConnections = 1 };
            Inputs.Add( FlowOut );

            // A null editor value becomes 0, so the output always carries a literal rather than
            // nothing.
            Value = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer ) { Name = "Value [%]", Editor = ValueEditor, Value = ValueEditor.ValueChanged.Select( v => new IntLiteral() { Value = v ?? 0 } ) };
            Outputs.Add( Value );

            var instruction = new ParametrizationStatement();
            // Turns each change to the connected statement list into a bare tick. StartWith
            // supplies the first tick, so CombineLatest can emit before any connection changes.
            // Without it, In would stay silent until something was connected.
            var additionalFlowInfo = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);
            FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, PortType.Execution)
            {
                Name = "In",
                Value = additionalFlowInfo.CombineLatest( Value.Value, ( flowChange,acc )
                    => (flowChange,acc) ).Select(( v ) =>
                    {
                        // Reads the current items on every emission, so Flow always reflects the
                        // connections present when the editor value or the list last changed.
                        instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
                        instruction.ParamID = new IntLiteral() { Value = 18 };
                        // Falls back to a literal 0 if the value expression is null.
                        instruction.Value = v.acc ?? new IntLiteral() { Value = 0 };
                        return instruction;
                    })
            };            

            Outputs.Add( FlowIn );
        }
    }
}
