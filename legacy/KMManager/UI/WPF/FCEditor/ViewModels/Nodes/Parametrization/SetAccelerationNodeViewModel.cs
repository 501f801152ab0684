/*
 * Builds a parametrization node whose "In" flow port emits a ParametrizationStatement that sets a
 * constant parameter ID to an integer entered in an inline editor, then continues with the
 * statements connected to its "Out" port. The editor value reaches the statement through a hidden
 * Value output. One statement instance per node is rebuilt in place whenever that value or the
 * downstream list changes.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using Zalretec.KMManager.UI.WPF.FCEditor.Views.EditingControls;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Splat;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Parametrization
{
    public class SetAccelerationNodeViewModel : FCEditorNodeViewModel
    {
        private const string _FLOW_IN_IDENTIFIER = "FlowIn";
        private const string _FLOW_OUT_IDENTIFIER = "FlowOut";

        public IntegerValueEditorViewModel ValueEditor { get; }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }
        public ValueNodeOutputViewModel<ITypedExpression<int>> Value { get; }

        static SetAccelerationNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Settings.Default.ParametrizationNodeColor) }, typeof(IViewFor<SetAccelerationNodeViewModel>));
        }

        public SetAccelerationNodeViewModel()
        {
            ValueEditor = new IntegerValueEditorViewModel();

            Name = "Set Acceleration";
            IsCollapsed = true;

            // Out is a list input limited to one connection, and its items become the continuation
            // sequence of the statement.
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, PortType.Flow)
            {
                Name = "Out",
                MaxConnections = 1
            };
            Inputs.Add(FlowOut);

            // An invisible output carries the editor value as an IntLiteral. GetValueOrDefault
            // turns a null editor value into 0, so a cleared field emits IntLiteral 0.
            Value = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Int)
            {
                Name = "Value [%]",
                Editor = ValueEditor,
                Value = ValueEditor.ValueChanged.Select(v => new IntLiteral() { Value = v.GetValueOrDefault() })
            };
            Outputs.Add(Value);

            var instruction = new ParametrizationStatement();
            // StartWith seeds this stream so that CombineLatest can emit as soon as the editor
            // value arrives, before any downstream connection changes.
            var itemsChanged = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);

            FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, PortType.Flow)
            {
                Name = "In",
                Value = itemsChanged
                    .CombineLatest(Value.Value, (flowChange, acc) => (flowChange, acc))
                    .Select(v =>
                    {
                        instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
                        // The parameter ID is the constant 18, rewritten on every emission. This
                        // constant and the node name are what set this node apart from
                        // SetRunTorqueNodeViewModel.
                        instruction.ParamID = new IntLiteral() { Value = 18 };
                        instruction.Value = v.acc ?? new IntLiteral() { Value = 0 };
                        return instruction;
                    })
            };
            Outputs.Add(FlowIn);
        }
    }
}
