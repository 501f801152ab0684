/*
 * Defines a collapsed function node that assembles one GoToPositionStatement from its connected
 * inputs and value editors. The constructor creates integer editors whose change streams feed
 * hidden outputs, then adds an execution list input and a position input. It combines the
 * execution connections, the position expression and the editor-backed values into the Value
 * stream of the FlowIn output. Each time any of these sources changes, the same statement instance
 * is refilled, with literal defaults wherever a source yields null, and emitted again.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.Models.Types;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using Zalretec.FCEditor.Views.Editors;
using DynamicData;
using NodeNetwork.Toolkit.NodeViewModel;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Functions
{
    public class GoToPositionNodeViewModel
        : FCEditorNodeViewModel
    {
        /// <summary>
        /// Identifier strings passed to the execution and position ports when they are constructed
        /// in the instance constructor.
        /// </summary>
        private const string _FLOW_IN_IDENTIFIER = "FlowIn";
        private const string _FLOW_OUT_IDENTIFIER = "FlowOut";
        private const string _TARGET_POSITION_IDENTIFIER = "TargetPosition";

        #region properties

        public PositioningModeValueEditorViewModel EnumEditor { get; }
        public IntegerValueEditorViewModel SpeedPercentEditor { get; }
        public IntegerValueEditorViewModel PositionToleranceEditor { get; }
        public IntegerValueEditorViewModel MaximumWaitTimeEditor { get; }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }
        public ValueNodeInputViewModel<ITypedExpression<string>> TargetPosition { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> PositioningMode { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> SpeedPercent { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> PositionTolerance { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> MaximumWaitTime { get; }

        #endregion properties

        /// <summary>
        /// Runs once per type. It registers a factory with Splat so every GoToPositionNodeViewModel
        /// is drawn by a NodeView whose background is the configured function node color.
        /// </summary>
        static GoToPositionNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView
            {
                Background = new SolidColorBrush(Zalretec.FCEditor.Properties.Settings.Default.FunctionNodeColor)
            }, typeof(IViewFor<GoToPositionNodeViewModel>));
        }

        public GoToPositionNodeViewModel()
        {
            EnumEditor = new PositioningModeValueEditorViewModel();
            // Speed starts at 100, matching the 100 fallbacks used for a null editor value and a
            // null speed expression below.
            SpeedPercentEditor = new IntegerValueEditorViewModel(100);
            PositionToleranceEditor = new IntegerValueEditorViewModel(0);
            MaximumWaitTimeEditor = new IntegerValueEditorViewModel(0);

            Name = "Go To Position";

            IsCollapsed = true;

            // Although this is a list input, MaxConnections limits it to one execution connection,
            // so the sequence built from its items holds zero or one statement.
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, PortType.Execution)
            {
                Name = "Out",
                MaxConnections = 1
            };
            Inputs.Add(FlowOut);

            // The position expression is typed as a string expression even though the port type is
            // Integer.
            TargetPosition = new FCEditorInputViewModel<ITypedExpression<string>>(_TARGET_POSITION_IDENTIFIER, PortType.Integer)
            {
                Name = "Position [0.1°] / [μm]",
                MaxConnections = 1
            };
            Inputs.Add(TargetPosition);

            PositioningMode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Mode",
                Editor = EnumEditor,
                Value = EnumEditor.ValueChanged.Select(v => new IntLiteral() { Value = v ?? 0 })
            };

            // Each editor-backed output turns every editor change into a fresh IntLiteral. A null
            // editor value becomes the same default that the editor was constructed with.
            SpeedPercent = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Speed [%]",
                Editor = SpeedPercentEditor,
                Value = SpeedPercentEditor.ValueChanged.Select(v => new IntLiteral() { Value = v ?? 100 })
            };
            Outputs.Add(SpeedPercent);

            PositionTolerance = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Tolerance [0.1°] / [μm]",
                Editor = PositionToleranceEditor,
                Value = PositionToleranceEditor.ValueChanged.Select(v => new IntLiteral() { Value = v ?? 0 })
            };
            Outputs.Add(PositionTolerance);

            MaximumWaitTime = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Max Wait Time [ms]",
                Editor = MaximumWaitTimeEditor,
                Value = MaximumWaitTimeEditor.ValueChanged.Select(v => new IntLiteral() { Value = v ?? 0 })
            };
            Outputs.Add(MaximumWaitTime);

            // A single statement instance is shared by every emission of FlowIn.Value. Subscribers
            // therefore receive the same object each time, with its properties overwritten.
            GoToPositionStatement instruction = new GoToPositionStatement();

            // Emits a Unit on each change to the connected execution statements. StartWith
            // supplies one Unit up front, so CombineLatest can fire before anything is connected.
            IObservable<Unit> flowOuts = FlowOut.Values
                .Connect()
                .Select(_ => Unit.Default)
                .StartWith(Unit.Default);

            // CombineLatest emits only after all five sources have produced at least one value,
            // then again on each later change from any one of them. The tuple is only used to pick
            // out the nullable pieces.
            FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, PortType.Execution)
            {
                Name = "In",
                Value = flowOuts.CombineLatest(
                    TargetPosition.ValueChanged,
                    SpeedPercent.Value,
                    PositionTolerance.Value,
                    MaximumWaitTime.Value,
                    (flowChange, position, speed, tolerance, waitTime) => (flowChange, position, speed, tolerance, waitTime)
                ).Select(v =>
                {
                    // Rebuilds the sequence from the current FlowOut items rather than from the
                    // flowChange value, which only signals that the list changed.
                    instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
                    // With nothing connected to the position input, the statement falls back to a
                    // string literal "0".
                    instruction.Position = v.position ?? new StringLiteral() { Value = 0.ToString() };
                    instruction.Mode = new IntLiteral() { Value = 0 };
                    instruction.Speed = v.speed ?? new IntLiteral() { Value = 100 };
                    instruction.PositionTolerance = v.tolerance ?? new IntLiteral() { Value = 0 };
                    instruction.MaximumWaitTime = v.waitTime ?? new IntLiteral() { Value = 0 };
                    return instruction;
                })
            };
            Outputs.Add(FlowIn);
        }
    }
}
