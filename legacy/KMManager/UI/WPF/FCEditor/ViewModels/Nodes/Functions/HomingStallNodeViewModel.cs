/*
 * Builds an editor node that turns three integer settings, plus the node connected after it, into
 * one homing-on-stall statement. Each editor's value becomes an integer literal on a hidden
 * output. The FlowIn output merges those three literals with the statement arriving at the FlowOut
 * input into a single HomingStatement. Data therefore runs against execution order: each node's
 * statement carries its successor inside Flow, so a chain is assembled from its last node back to
 * its first.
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
    public class HomingStallNodeViewModel : FCEditorNodeViewModel
    {
        private const string _FLOW_IN_IDENTIFIER = "FlowIn";
        private const string _FLOW_OUT_IDENTIFIER = "FlowOut";

        /// <summary>
        /// The editor for the Speed path
        /// </summary>
        public IntegerValueEditorViewModel SpeedEditor { get; }

        /// <summary>
        /// The editor for the Torque path
        /// </summary>
        public IntegerValueEditorViewModel TorqueEditor { get; }

        /// <summary>
        /// The editor for the Timeout path
        /// </summary>
        public IntegerValueEditorViewModel TimeoutEditor { get; }

        // Inputs

        /// <summary>
        /// The previous node, if any. Determines how execution flows into this node.
        /// </summary>
        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        /// <summary>
        /// The next node, if any. Determines where execution goes after this node.
        /// </summary>
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        // Outputs

        /// <summary>
        /// Speed [RPM]
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> Speed { get; }

        /// <summary>
        /// Torque [%]
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> Torque { get; }

        /// <summary>
        /// Timeout [ms]
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> Timeout { get; }

        /// <summary>
        /// Runs once, before the first instance is created. It registers a factory with Splat's
        /// locator, so every view resolved for this view model is a new NodeView painted in the
        /// function-node color from settings.
        /// </summary>
        static HomingStallNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView
            {
                Background = new SolidColorBrush(Settings.Default.FunctionNodeColor)
            }, typeof(IViewFor<HomingStallNodeViewModel>));
        }

        public HomingStallNodeViewModel()
        {
            Name = "Homing on Stall";
            IsCollapsed = true;

            SpeedEditor = new IntegerValueEditorViewModel();
            TorqueEditor = new IntegerValueEditorViewModel(100);
            TimeoutEditor = new IntegerValueEditorViewModel();

            // Despite its name this is an input: the next node's FlowIn output connects here.
            // MaxConnections of 1 allows only one successor, so FlowOut.Values holds zero or one
            // statement.
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, Model.PortType.Flow)
            {
                Name = "Out",
                MaxConnections = 1
            };
            Inputs.Add(FlowOut);

            // A null editor value becomes literal 0, so an empty Speed field compiles as speed 0;
            // Torque and Timeout below follow the same rule.
            Speed = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(Model.PortType.Expression)
            {
                Name = "Speed [RPM]",
                Editor = SpeedEditor,
                Value = SpeedEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 })
            };
            Outputs.Add(Speed);

            Torque = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(Model.PortType.Expression)
            {
                Name = "Torque [%]",
                Editor = TorqueEditor,
                Value = TorqueEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 })
            };
            Outputs.Add(Torque);

            Timeout = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(Model.PortType.Expression)
            {
                Name = "Timeout [ms]",
                Editor = TimeoutEditor,
                Value = TimeoutEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 })
            };
            Outputs.Add(Timeout);

            // One HomingStatement is created here and overwritten on every emission below, so
            // subscribers receive the same instance each time rather than a fresh object.
            var value = new HomingStatement();
            // Only recalculate value when flow changes
            var flowChanges = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);
            // StartWith gives the flow stream an initial signal, so CombineLatest does not wait
            // for a connection change. It still waits until Speed, Torque and Timeout have each
            // emitted once, then re-emits whenever any of the four sources emits, including editor
            // edits.
            FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, Model.PortType.Flow)
            {
                Name = "In",
                Value = flowChanges.CombineLatest(Speed.Value, Torque.Value, Timeout.Value, (flowChange, speed, torque, timeout) => (flowChange, speed, torque, timeout))
                                .Select(v =>
                                {
                                    // Reads FlowOut's current items when the emission happens; the
                                    // tuple's flowChange element only signals that something
                                    // changed. With no successor this yields an empty
                                    // SequenceStatement.
                                    value.Flow = new SequenceStatement(FlowOut.Values.Items);
                                    // Mode is set to the constant 4 on every emission; no editor
                                    // or input on this node controls it.
                                    value.Mode = new IntLiteral { Value = 4 };
                                    value.Speed = v.speed ?? new IntLiteral { Value = 0 };
                                    // The Torque output feeds DigInputOrTorque; a null expression
                                    // in any of these three slots falls back to literal 0.
                                    value.DigInputOrTorque = v.torque ?? new IntLiteral { Value = 0 };
                                    value.TimeoutMs = v.timeout ?? new IntLiteral { Value = 0 };
                                    return value;
                                })
            };
            // FlowIn is added to Outputs because it is this node's statement, offered to the
            // previous node's FlowOut input.
            Outputs.Add(FlowIn);
        }
    }
}
