/*
 * Builds a collapsed Rotate node whose In output yields a rotate statement. The statement combines
 * a velocity expression received through an input port with the statements attached to the Out
 * list, which become its follow-on sequence. The statement is rebuilt each time the Out
 * connections or the velocity value change.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using Zalretec.FCEditor.Properties;
using DynamicData;

namespace Zalretec.FCEditor.ViewModels.Nodes.Functions
{
    public class RotateNodeViewModel : FCEditorNodeViewModel
    {
        const String FLOW_IN_IDENTIFIER = "FlowIn";
        const String FLOW_OUT_IDENTIFIER = "FlowOut";
        const String VELOCITY_IDENTIFIER = "Velocity";

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }
        public ValueNodeInputViewModel<ITypedExpression<String>> Velocity { get; }

        static RotateNodeViewModel()
        {
            // Each view resolved for this view model is a new NodeView with the configured
            // function node background color.
            Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Settings.Default.FunctionNodeColor) },
                typeof(IViewFor<RotateNodeViewModel>));
        }

        public RotateNodeViewModel()
        {
            Name = "Rotate";

            IsCollapsed = true;

            FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, PortType.Execution) { Name = "Out", MaxConnections = 1 };
            Inputs.Add(FlowOut);

            // Velocity has no inline editor here, so its value arrives only through the port, and
            // a null value is replaced below.
            Velocity = new FCEditorInputViewModel<ITypedExpression<String>>(VELOCITY_IDENTIFIER, PortType.Integer) { Name = "Velocity [RPM]" };
            Inputs.Add(Velocity);

            var value = new RotateStatement();

            // StartWith lets CombineLatest emit before any change on Out, as soon as Velocity has
            // produced a value.
            var flow = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);

            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.Execution)
            {
                Name = "In",
                Value = flow.CombineLatest(Velocity.ValueChanged, (flowChange, velocity) => (flowChange, velocity))
                            .Select(v =>
                            {
                                // The same RotateStatement is mutated and returned each time, and
                                // a missing velocity becomes a string literal holding zero.
                                value.Flow = new SequenceStatement(FlowOut.Values.Items);
                                value.Velocity = v.velocity ?? new StringLiteral { Value = 0.ToString() };
                                return value;
                            })
            };
            Outputs.Add(FlowIn);
        }
    }
}
