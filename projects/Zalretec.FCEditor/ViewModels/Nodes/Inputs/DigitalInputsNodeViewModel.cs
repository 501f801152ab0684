/*
 * Builds a collapsed "Digital Inputs" node that turns five digital input editors into one string
 * literal. Each editor feeds its own hidden integer output, and a null value is mapped to 0. The
 * five integer streams are combined into a single string output shaped as "DI(a,b,c,d,e)". Because
 * it uses CombineLatest, the string output produces nothing until every one of the five outputs
 * has emitted at least once. After that, a change in any editor emits a new literal.
 */
using Zalretec.FCEditor.ViewModels.Outputs;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using Splat;
using System.Reactive.Linq;
using System.Windows.Media;
using ReactiveUI;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;

namespace Zalretec.FCEditor.ViewModels.Nodes.Inputs;

public class DigitalInputsNodeViewModel : FCEditorNodeViewModel
{
  private const string OUTPUT_IDENTIFIER = "Output";

  public DigitalInputValueEditorViewModel ZeroEditor { get; } = new DigitalInputValueEditorViewModel();
  public DigitalInputValueEditorViewModel FirstEditor { get; } = new DigitalInputValueEditorViewModel();
  public DigitalInputValueEditorViewModel SecondEditor { get; } = new DigitalInputValueEditorViewModel();
  public DigitalInputValueEditorViewModel ThirdEditor { get; } = new DigitalInputValueEditorViewModel();
  public DigitalInputValueEditorViewModel FourthEditor { get; } = new DigitalInputValueEditorViewModel();
  public ValueNodeOutputViewModel<int> ZeroDigNode { get; }
  public ValueNodeOutputViewModel<int> FirstDigNode { get; }
  public ValueNodeOutputViewModel<int> SecondDigNode { get; }
  public ValueNodeOutputViewModel<int> ThirdDigNode { get; }
  public ValueNodeOutputViewModel<int> FourthDigNode { get; }
  public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

  /// <summary>
  /// The static constructor runs before the first instance is created. It registers the NodeView
  /// with the input-node colour that the locator resolves for this view model.
  /// </summary>
  static DigitalInputsNodeViewModel() => Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Zalretec.FCEditor.Properties.Settings.Default.InputNodeColor) },
    typeof(IViewFor<DigitalInputsNodeViewModel>));
  public DigitalInputsNodeViewModel()
  {
    Name = "Digital Inputs";
    IsCollapsed = true;

    // The order in which the outputs are added here sets their order on the node, from DI 0 to DI
    // 4, followed by Out.
    ZeroDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.Integer) { Name = "DI 0", Editor = ZeroEditor, Value = ZeroEditor.ValueChanged.Select(v => v ?? 0) };
    Outputs.Add(ZeroDigNode);

    FirstDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.Integer) { Name = "DI 1", Editor = FirstEditor, Value = FirstEditor.ValueChanged.Select(v => v ?? 0) };
    Outputs.Add(FirstDigNode);

    SecondDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.Integer) { Name = "DI 2", Editor = SecondEditor, Value = SecondEditor.ValueChanged.Select(v => v ?? 0) };
    Outputs.Add(SecondDigNode);

    ThirdDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.Integer) { Name = "DI 3", Editor = ThirdEditor, Value = ThirdEditor.ValueChanged.Select(v => v ?? 0) };
    Outputs.Add(ThirdDigNode);

    FourthDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.Integer) { Name = "DI 4", Editor = FourthEditor, Value = FourthEditor.ValueChanged.Select(v => v ?? 0) };
    Outputs.Add(FourthDigNode);

    Output = new FCEditorOutputViewModel<ITypedExpression<string>>(OUTPUT_IDENTIFIER, PortType.String)
    {
      Name = "Out",
      Value = Observable
            .CombineLatest(ZeroDigNode.Value, FirstDigNode.Value, SecondDigNode.Value, ThirdDigNode.Value, FourthDigNode.Value,
              (zero, first, second, third, fourth) => (zero, first, second, third, fourth))
            .Select(v => new StringLiteral() { Value = $"DI({v.zero},{v.first},{v.second},{v.third},{v.fourth})" })
    };
    Outputs.Add(Output);
  }
}
