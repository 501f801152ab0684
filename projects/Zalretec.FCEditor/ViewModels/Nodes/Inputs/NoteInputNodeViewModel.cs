/*
 * Builds a collapsed, yellow "Note" node whose hidden string output wraps each text editor value
 * in a StringLiteral.
 */
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using System.Reactive.Linq;
using System.Windows.Media;
using ReactiveUI;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.ViewModels.Outputs;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Nodes.Inputs;

public class NoteInputNodeViewModel : FCEditorNodeViewModel
{
  private const string OUTPUT_IDENTIFIER = "Output";

  public TextEditorViewModel InputEditor { get; } = new TextEditorViewModel();
  public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

  /// <summary>
  /// Unlike the other nodes, the colours here are fixed rather than read from settings, and the
  /// foreground is set to black so text stays readable on yellow.
  /// </summary>
  static NoteInputNodeViewModel() => Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Colors.Yellow), Foreground = new SolidColorBrush(Colors.Black) },
    typeof(IViewFor<NoteInputNodeViewModel>));
  public NoteInputNodeViewModel()
  {
    Name = "Note";
    IsCollapsed = true;

    Output = new FCEditorInvisibleOutputViewModel<ITypedExpression<string>>(PortType.String)
    {
      Editor = InputEditor,
      Value = InputEditor.ValueChanged.Select(v => new StringLiteral() { Value = v })
    };
    Outputs.Add(Output);
  }
}
