/*
 * Builds a homing statement for a flow-chart editor from a sensor input and three editor-backed
 * integer settings. The constructor creates the editors, adds the "Out" flow list input and the
 * sensor input, then three hidden outputs whose values are integer literals taken from those
 * editors. The "In" output combines changes in the connected flow list with the latest mode,
 * speed, sensor and timeout values, and on each emission refills one shared HomingStatement. The
 * static constructor registers the view that displays this node type.
 */
using DynamicData;
using DynamicData.Binding;
using NodeNetwork.Views;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows.Media;
using Node = NodeNetwork.ViewModels.NodeViewModel;
using NodeInput = NodeNetwork.ViewModels.NodeInputViewModel;
using NodeOutput = NodeNetwork.ViewModels.NodeOutputViewModel;
using Splat;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using System.Reactive.Disposables;
using System.Windows;
using Zalretec.KMManager.Model;
using NodeNetwork.Toolkit.ValueNode;
using System.Reactive;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Editor = Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.NodeEditorViewModel;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Functions {
    public class HomingInputNodeViewModel : FCEditorNodeViewModel {
        const string FLOW_IN_IDENTIFIER = "FlowIn";
        const string FLOW_OUT_IDENTIFIER = "FlowOut";

        const string SENSOR_INPUT_IDENTIFIER = "SensorInput";

        static HomingInputNodeViewModel() {
            // Runs once for the type: registers a Splat factory so ReactiveUI resolves a NodeView
            // with the configured function-node background for this view model.
            Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Settings.Default.FunctionNodeColor) }, typeof(IViewFor<HomingInputNodeViewModel>));
        }

        public HomingModeEditorViewModel ModeEditor { get; }

        public IntegerValueEditorViewModel SpeedEditor { get; }

        public IntegerValueEditorViewModel TimeoutEditor { get; }

        //  Output
        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        //  Inputs
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        public ValueNodeInputViewModel<ITypedExpression<int>> SensorInput { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> HomingMode { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> Speed { get; }

        public ValueNodeOutputViewModel<ITypedExpression<int>> Timeout { get; }

        public HomingInputNodeViewModel() {
            this.Name = "Homing on Input";
            this.IsCollapsed = true;

            this.ModeEditor = new HomingModeEditorViewModel();
            SpeedEditor = new IntegerValueEditorViewModel();

            this.TimeoutEditor = new IntegerValueEditorViewModel();
            #region Inputs
            // FlowOut allows at most one connection; its Values list is what the In output turns
            // into the statement's Flow sequence.
            FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, PortType.FlowTo) {
                Name = "Out",
                MaxConnections = 1
            };
            this.Inputs.Add(FlowOut);
            SensorInput = new FCEditorInputViewModel<ITypedExpression<int>>(SENSOR_INPUT_IDENTIFIER, PortType.IntEnum) {
                Name = "Sensor Input",
                MaxConnections = 1
            };
            this.Inputs.Add(SensorInput);
            #endregion
            #region Outputs
            // Invisible outputs expose only their editor; GetValueOrDefault turns an empty editor
            // value into a literal 0 rather than a null expression.
            HomingMode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.IntValue) {
                Name = "Mode",
                Editor = ModeEditor,
                Value = ModeEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            this.Outputs.Add(HomingMode);

            Speed = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.IntValue) {
                Name = "Speed [RPM]",
                Editor = SpeedEditor,
                Value = SpeedEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            this.Outputs.Add(Speed);
            this.Timeout = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.IntValue) {
                Name = "Timeout [ms]",
                Editor = TimeoutEditor,
                Value = TimeoutEditor.ValueChanged.Select(v => new IntLiteral { Value = v.GetValueOrDefault() })
            };
            this.Outputs.Add(Timeout);

            // One statement object is created here and mutated on every emission, so each value
            // pushed by FlowIn is the same instance, updated in place.
            var value = new HomingStatement();
            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.FlowTo) {
                Name = "In",
                #region Logic
                Value = Observable.Select(
                    this.FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default)
                    .CombineLatest(
                        this.HomingMode.Value,
                        this.Speed.Value,
                        this.SensorInput.ValueChanged,
                        this.Timeout.Value, (flowChange, mode, setting, input, timeout) => (flowChange, mode, setting, input, timeout)),
                    delegate ((Unit, ITypedExpression<int>, ITypedExpression<int>, ITypedExpression<int>, ITypedExpression<int>) v) {
                        // Flow is rebuilt from the list's current Items rather than from the
                        // change set, so it always reflects every connected statement at the time
                        // of emission.
                        value.Flow = new SequenceStatement(this.FlowOut.Values.Items);
                        // Null expressions fall back to literals: mode, speed and timeout become
                        // 0.
                        value.Mode = v.Item2 ?? new IntLiteral { Value = 0 };
                        value.Speed = v.Item3 ?? new IntLiteral { Value = 0 };
                        // A null sensor value becomes -1, unlike the other settings, which default
                        // to 0.
                        value.DigInputOrTorque = v.Item4 ?? new IntLiteral { Value = -1 };
                        value.TimeoutMs = v.Item5 ?? new IntLiteral { Value = 0 };
                        return value;
                    })
                #endregion
            };
            this.Outputs.Add(FlowIn);
            #endregion
        }
    }
}
