/*
 * Defines a flowchart editor node that turns its connected inputs and inline editors into a single
 * go-to-position statement for the compiler model. The target position comes in through an input
 * port. Speed, tolerance and maximum wait time come from integer editors that are wrapped in
 * invisible outputs. Changes to the connected follow-on statements, to the position and to those
 * three editor values are merged into one stream. Each emission rewrites and republishes the same
 * statement object through the In output.
 */
#region Using
using System;
using System.Reactive;
using System.Reactive.Linq;
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Windows.Media;
#endregion

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Functions
{
    public class GoToPositionNodeViewModel : FCEditorNodeViewModel
    {
        static GoToPositionNodeViewModel()
        {
            // Registers the view factory once, before the first node of this type is created, so
            // every node of this kind is drawn as a NodeView with the function-node background
            // color from the application settings.
            Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Settings.Default.FunctionNodeColor) }, typeof(IViewFor<GoToPositionNodeViewModel>));
        }

        private const string _FLOW_IN_IDENTIFIER = "FlowIn";
        private const string _FLOW_OUT_IDENTIFIER = "FlowOut";
        private const string _TARGET_POSITION_IDENTIFIER = "TargetPosition";
        public PositioningModeValueEditorViewModel EnumEditor { get; }
        public IntegerValueEditorViewModel SpeedPercentEditor { get; }
        public IntegerValueEditorViewModel PositionToleranceEditor { get; }
        public IntegerValueEditorViewModel MaximumWaitTimeEditor { get; }

        public GoToPositionNodeViewModel()
        {
            EnumEditor = new PositioningModeValueEditorViewModel();
            // Speed starts at 100, while tolerance and wait time start at 0; these match the
            // fallbacks used further down when an editor value or an output value is null.
            SpeedPercentEditor = new IntegerValueEditorViewModel(100);
            PositionToleranceEditor = new IntegerValueEditorViewModel(0);
            MaximumWaitTimeEditor = new IntegerValueEditorViewModel(0);

            Name = "Go To Position";
            IsCollapsed = true;

            // Although named Out, this port is an input: the statements connected here become the
            // Flow that follows this statement, and MaxConnections allows only one link.
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER)
            {
                Name = "Out",
                MaxConnections = 1
            };
            Inputs.Add(FlowOut);

            // The position is a string-typed expression on a Double port, and at most one
            // connection may feed it.
            TargetPosition = new FCEditorInputViewModel<ITypedExpression<string>>(_TARGET_POSITION_IDENTIFIER, PortType.Double)
            {
                Name = "Position [0.1°] / [μm]",
                MaxConnections = 1
            };
            Inputs.Add(TargetPosition);

            PositioningMode =
                new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Double)
                {
                    Name = "Mode",
                    Editor = EnumEditor,
                    Value = EnumEditor.ValueChanged
                        .Select(v => new IntLiteral {Value = v.GetValueOrDefault()})
                };

            // Editor values are nullable, and an empty speed editor becomes a literal 100 rather
            // than 0; for example, clearing the field yields Speed = 100.
            SpeedPercent =
                new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Double)
                {
                    Name = "Speed [%]",
                    Editor = SpeedPercentEditor,
                    Value = SpeedPercentEditor.ValueChanged
                        .Select(v => new IntLiteral {Value = v ?? 100})
                };
            Outputs.Add(SpeedPercent);

            // A null tolerance, like a null wait time below, becomes a literal 0 through
            // GetValueOrDefault.
            PositionTolerance =
                new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Double)
                {
                    Name = "Tolerance [0.1°] / [μm]",
                    Editor = PositionToleranceEditor,
                    Value = PositionToleranceEditor.ValueChanged
                        .Select(v => new IntLiteral {Value = v.GetValueOrDefault()})
                };
            Outputs.Add(PositionTolerance);

            MaximumWaitTime =
                new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Double)
                {
                    Name = "Max Wait Time [ms]",
                    Editor = MaximumWaitTimeEditor,
                    Value = MaximumWaitTimeEditor.ValueChanged
                        .Select(v => new IntLiteral {Value = v.GetValueOrDefault()})
                };
            Outputs.Add(MaximumWaitTime);

            // One statement instance is created per node and mutated on every emission, so
            // subscribers receive the same reference each time instead of a fresh object.
            GoToPositionStatement instruction = new GoToPositionStatement();
            // Connect emits a change set whenever the list of connected follow-on statements
            // changes. Mapping it to Unit keeps only the fact that something changed. StartWith
            // gives CombineLatest an initial value, so the statement can be built before any
            // connection is made.
            IObservable<Unit> flowChange = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);

            // CombineLatest fires when any of the five sources changes, once each has produced at
            // least one value, and packs the latest values into a tuple.
            FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER)
            {
                Name = "In",
                Value =
                    flowChange.CombineLatest(
                        TargetPosition.ValueChanged,
                        SpeedPercent.Value,
                        PositionTolerance.Value,
                        MaximumWaitTime.Value,
                        (change, position, speed, tolerance, waitTime) => (change, position, speed, tolerance, waitTime)
                    ).Select(v =>
                    {
                        // The body is rebuilt from the current items of the Out list rather than
                        // from the change set, so it reflects every statement connected at this
                        // moment.
                        instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
                        // Missing values fall back to literals: an unconnected position becomes
                        // the string form of 0, an absent speed becomes 100, and an absent
                        // tolerance or wait time becomes 0.
                        instruction.Position = v.position ?? new StringLiteral {Value = 0.ToString()};
                        instruction.Mode = new IntLiteral {Value = 0};
                        instruction.Speed = v.Item3 ?? new IntLiteral {Value = 100};
                        instruction.PositionTolerance = v.Item4 ?? new IntLiteral {Value = 0};
                        instruction.MaximumWaitTime = v.Item5 ?? new IntLiteral {Value = 0};
                        return instruction;
                    })
            };
            Outputs.Add(FlowIn);
        }

        /// <summary>
        /// The port properties are typed as the NodeNetwork base classes but hold the
        /// editor-specific subclasses created in the constructor.
        /// </summary>
        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }
        public ValueNodeInputViewModel<ITypedExpression<string>> TargetPosition { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> PositioningMode { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> SpeedPercent { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> PositionTolerance { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> MaximumWaitTime { get; }
    }
}
