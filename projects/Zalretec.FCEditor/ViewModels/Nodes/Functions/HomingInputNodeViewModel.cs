/*
 * Builds a node that turns a homing setup into one HomingStatement. Mode, speed and timeout come
 * from inline editors that are exposed as integer outputs. The sensor comes from a connected
 * input, and the execution list on FlowOut supplies the statements that follow. The FlowIn output
 * combines all of these into a single reactive stream. On every change it rewrites the fields of
 * one shared HomingStatement instance and emits it.
 */
using System.Reactive.Linq;
using System.Reactive.Linq;
using System.Linq;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel.DataAnnotations;
using ReactiveUI;
using DynamicData;
using NodeNetwork.ViewModels;
using NodeNetwork.Toolkit;
using NodeNetwork.Toolkit.NodeList;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Toolkit.Layout.ForceDirected;
using NodeNetwork.Views;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Enumerations;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Nodes.Functions
{
    /// <summary>
    /// Represents the listening for a given sensor pin and executing homing with the given mode and speed
    /// </summary>
    public class HomingInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_IN_IDENTIFIER = "FlowIn";
        private const string FLOW_OUT_IDENTIFIER = "FlowOut";
        private const string SENSOR_INPUT_IDENTIFIER = "SensorInput";

        public HomingModeEditorViewModel ModeEditor { get; }

        public IntegerValueEditorViewModel SpeedEditor { get; }

        public IntegerValueEditorViewModel TimeoutEditor { get; }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        public ValueNodeInputViewModel<ITypedExpression<int>> SensorInput { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> HomingMode { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> Speed { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> Timeout { get; }

        static HomingInputNodeViewModel()
        {
            // Registers the view for this view model type with Splat's locator once per type,
            // before any instance exists; each resolve builds a new NodeView tinted with the
            // function node color from settings.
            Locator.CurrentMutable.Register(() => new NodeView { Background = new System.Windows.Media.SolidColorBrush(Properties.Settings.Default.FunctionNodeColor) }, typeof(IViewFor<HomingInputNodeViewModel>));
        }

        public HomingInputNodeViewModel()
        {
            Name = "Homing on Input";
            IsCollapsed = true;
            ModeEditor = new HomingModeEditorViewModel();
            SpeedEditor = new IntegerValueEditorViewModel();
            TimeoutEditor = new IntegerValueEditorViewModel();
            // Execution port that collects the statements run after homing; a MaxConnections of 1
            // limits it to a single link.
            FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, PortType.Execution)
            {
                Name = "Out",
                MaxConnections = 1
            };
            this.Inputs.Add(FlowOut);
            // The sensor port accepts one connection, and its latest value feeds the
            // DigInputOrTorque field of the statement.
            SensorInput = new FCEditorInputViewModel<ITypedExpression<int>>(SENSOR_INPUT_IDENTIFIER, PortType.String)
            {
                Name = "Sensor Input",
                MaxConnections = 1
            };
            this.Inputs.Add(SensorInput);
            // Mode, Speed and Timeout are outputs driven only by their editors; an empty (null)
            // editor value becomes a literal of 0 through GetValueOrDefault, so a cleared speed
            // field emits an IntLiteral with Value 0.
            HomingMode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Mode",
                Editor = ModeEditor,
                Value = ModeEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            this.Outputs.Add(HomingMode);
            Speed = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Speed [RPM]",
                Editor = SpeedEditor,
                Value = SpeedEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            this.Outputs.Add(Speed);
            Timeout = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
            {
                Name = "Timeout [ms]",
                Editor = TimeoutEditor,
                Value = TimeoutEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            this.Outputs.Add(Timeout);
            // One statement object is created per node and reused: each FlowIn emission mutates
            // and returns this same instance rather than a new one.
            var value = new HomingStatement();
            // Maps every change of the FlowOut value list to a Unit signal; StartWith supplies an
            // initial signal because CombineLatest emits nothing until each of its sources has
            // produced at least one value.
            IObservable<System.Reactive.Unit> flowChanges = FlowOut.Values.Connect().Select(_ => System.Reactive.Unit.Default).StartWith(System.Reactive.Unit.Default);

            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.Execution)
            {
                Name = "In",
                Value = flowChanges.CombineLatest(HomingMode.Value, Speed.Value, SensorInput.ValueChanged, Timeout.Value,
                (flowChange, mode, setting, input, timeout) => (flowChange, mode, setting, input, timeout))
                .Select(v => {
                    // Reads the current FlowOut items directly rather than using the signal
                    // payload, so the sequence matches the list at the moment any of the five
                    // sources changes.
                    value.Flow = new SequenceStatement(FlowOut.Values.Items);
                    value.Mode = v.Item2 ?? new IntLiteral { Value = 0 };
                    value.Speed = v.Item3 ?? new IntLiteral { Value = 0 };
                    // A missing sensor expression falls back to -1, while the other fields fall
                    // back to 0.
                    value.DigInputOrTorque = v.Item4 ?? new IntLiteral { Value = -1 };
                    value.TimeoutMs = v.Item5 ?? new IntLiteral { Value = 0 };
                    return value; })
            };
            this.Outputs.Add(FlowIn);
        }


    }
}
