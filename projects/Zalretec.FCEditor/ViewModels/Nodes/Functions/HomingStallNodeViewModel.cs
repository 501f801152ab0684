/*
 * Builds a collapsed node that produces a homing statement. Speed, torque percentage and timeout
 * come from inline editors as integer literals. The In execution output publishes that statement
 * again whenever those values or the statements connected to the Out list change. The statement's
 * Flow wraps whatever is connected to Out in a sequence, so this node chains into the following
 * step through that input.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;
using Zalretec.FCEditor.Properties;
using DynamicData;

namespace Zalretec.FCEditor.ViewModels.Nodes.Functions
{
    public class HomingStallNodeViewModel : FCEditorNodeViewModel
    {
        public IntegerValueEditorViewModel SpeedEditor { get; }
        public IntegerValueEditorViewModel TorqueEditor { get; }
        public IntegerValueEditorViewModel TimeoutEditor { get; }

        const string _FLOW_IN_IDENTIFIER = "FlowIn";
        const string _FLOW_OUT_IDENTIFIER = "FlowOut";

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> Speed { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> Torque { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> Timeout { get; }

        static HomingStallNodeViewModel()
        {
            // Registers a view factory with Splat, so each view resolved for this view model is a
            // new NodeView tinted with the configured function node color.
            Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Settings.Default.FunctionNodeColor) },
                typeof(IViewFor<HomingStallNodeViewModel>));
        }

        public HomingStallNodeViewModel()
        {
            Name = "Homing on Stall";

            SpeedEditor = new IntegerValueEditorViewModel();
            // Only the torque editor receives a constructor argument, 100; speed and timeout use
            // the parameterless constructor.
            TorqueEditor = new IntegerValueEditorViewModel(100);
            TimeoutEditor = new IntegerValueEditorViewModel();

            IsCollapsed = true;

            // This execution input takes at most one connection, and its values become the
            // statements that run after this one.
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, PortType.Execution)
            {
                Name = "Out",
                MaxConnections = 1
            };
            Inputs.Add(FlowOut);

            // Each invisible output is fed by its own editor, and GetValueOrDefault turns a null
            // editor value into 0, so an empty field still yields a literal.
            Speed = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Speed [RPM]",
                Editor = SpeedEditor,
                Value = SpeedEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(Speed);
            Torque = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Torque [%]",
                Editor = TorqueEditor,
                Value = TorqueEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(Torque);
            Timeout = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Timeout [ms]",
                Editor = TimeoutEditor,
                Value = TimeoutEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(Timeout);

            // A single statement instance is created here and mutated on every emission below, so
            // every subscriber of FlowIn holds the same object.
            var value = new HomingStatement();

            // StartWith supplies a first flow signal because CombineLatest waits for every source
            // to emit; without it, In would stay silent until something on Out changed.
            var flow = FlowOut.Values.Connect().Select(_ => Unit.Default)
                                .StartWith(Unit.Default);

            FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, PortType.Execution)
            {
                Name = "In",
                Value = flow.CombineLatest(Speed.Value, Torque.Value, Timeout.Value, (flowChange, speed, torque, timeout) => (flowChange, speed, torque, timeout))
                .Select(v =>
                {
                    {
                        value.Flow = new SequenceStatement(FlowOut.Values.Items);

                        value.Mode = new IntLiteral { Value = 4 };
                        // Items 2 to 4 are speed, torque and timeout in CombineLatest's order, and
                        // a null expression falls back to a literal 0. Mode is always set to the
                        // fixed literal 4.
                        value.Speed = v.Item2 ?? new IntLiteral { Value = 0 };
                        value.DigInputOrTorque = v.Item3 ?? new IntLiteral { Value = 0 };
                        value.TimeoutMs = v.Item4 ?? new IntLiteral { Value = 0 };

                        return value;
                    }
                })
            };
            Outputs.Add(FlowIn);
        }

    }
}
