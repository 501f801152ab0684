/*
 * Builds a collapsed "Delay" node whose "In" output emits a DelayStatement made from an interval
 * and the statements connected to its "Out" list input. The integer editor's values become
 * IntLiteral expressions on a hidden interval output. Any change to the connected statements or to
 * the interval rebuilds the statement's Flow and Interval. Each node creates one DelayStatement,
 * then mutates and re-emits that same instance.
 */
using Zalretec.FCEditor.ViewModels.Editors;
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
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels.Inputs;
using Unit = System.Reactive.Unit;

namespace Zalretec.FCEditor.ViewModels.Nodes.Functions;

public class DelayNodeViewModel : FCEditorNodeViewModel
{
  private const string _FLOW_IN_IDENTIFIER = "FlowIn";
  private const string _FLOW_OUT_IDENTIFIER = "FlowOut";

  public IntegerValueEditorViewModel ValueEditor { get; }
  public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
  public ValueListNodeInputViewModel<IStatement> FlowOut { get; }
  public ValueNodeOutputViewModel<ITypedExpression<int>> IntervalMs { get; }

  static DelayNodeViewModel() => Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Zalretec.FCEditor.Properties.Settings.Default.FunctionNodeColor), }, typeof(IViewFor<DelayNodeViewModel>));
  public DelayNodeViewModel()
  {
    ValueEditor = new IntegerValueEditorViewModel();
    Name = "Delay";
    IsCollapsed = true;

    // MaxConnections = 1 allows one connected source, but Values is still a list, so it is wrapped
    // into a SequenceStatement below.
    FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, PortType.Execution) { Name = "Out", MaxConnections = 1 };
    Inputs.Add(FlowOut);

    IntervalMs = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
    {
      Name = "Interval [ms]",
      Editor = ValueEditor,
      Value = ValueEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 })
    };
    Outputs.Add(IntervalMs);

    var instruction = new DelayStatement();

    // StartWith emits once at the start, so CombineLatest does not wait for a first connection
    // change before it can build the statement.
    var flowChangeObservable = FlowOut.Values.Connect().Select(_ => Unit.Default)
      .StartWith(Unit.Default);

    FlowIn = new FCEditorOutputViewModel<IStatement>(_FLOW_IN_IDENTIFIER, PortType.Execution)
    {
      Name = "In",
      Value = flowChangeObservable
            .CombineLatest(IntervalMs.Value, (flowChange, intervalMs) => (flowChange, intervalMs))
            .Select(v =>
            {
              instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
              // This fallback gives a 0 ms interval if the interval stream yields null.
              instruction.Interval = v.intervalMs ?? new IntLiteral { Value = 0 };
              return instruction;
            })
    };
    Outputs.Add(FlowIn);
  }
}
