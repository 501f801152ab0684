/*
 * Builds a collapsed converter node that turns a string input, a comparison mode picked in an
 * editor and a string compare value into one string expression. The mode editor feeds an invisible
 * integer output. That output's Value stream is combined with both inputs' ValueChanged streams,
 * and each new combination yields a fresh StringLiteral on the Out port. The static constructor
 * registers the node's view before the first instance is built.
 */
using DynamicData;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Converters
{
	public class ComparatorNodeViewModel : FCEditorNodeViewModel
	{
		private const string _INPUT_IDENTIFIER = "Input";
		private const string _OUTPUT_IDENTIFIER = "Output";
		private const string _COMPARE_VALUE_IDENTIFIER = "CompareValue";

		public ComparisonModeEditorViewModel CompareModeEditor { get; } = new ComparisonModeEditorViewModel();

		public ValueNodeInputViewModel<ITypedExpression<string>> Input { get; }
		public ValueNodeOutputViewModel<ITypedExpression<int>> CompareMode { get; }
		public ValueNodeInputViewModel<ITypedExpression<string>> CompareValue { get; }
		public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

		static ComparatorNodeViewModel()
		{
			// Registers a Splat factory for this node type's IViewFor, so its view is a NodeView
			// in the converter colour from settings.
			Splat.Locator.CurrentMutable.Register(() => new NodeView
			{
				Background = new SolidColorBrush(Zalretec.FCEditor.Properties.Settings.Default.ConverterNodeColor)
			}, typeof(ReactiveUI.IViewFor<ComparatorNodeViewModel>));
		}

		public ComparatorNodeViewModel()
		{
			Name = "Comparator";
			IsCollapsed = true;

			Input = new FCEditorInputViewModel<ITypedExpression<string>>(_INPUT_IDENTIFIER, PortType.Integer)
			{
				Name = "In",
				MaxConnections = 1,
			};

			Inputs.Add(Input);

			// A null editor value becomes 0, so the mode stream always carries an IntLiteral.
			CompareMode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
			{
				Name = "Mode",
				Editor = CompareModeEditor,
				Value = CompareModeEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 }),
			};

			Outputs.Add(CompareMode);

			CompareValue = new FCEditorInputViewModel<ITypedExpression<string>>(_COMPARE_VALUE_IDENTIFIER, PortType.String)
			{
				Name = "Compare Value",
				MaxConnections = 1,
			};

			Inputs.Add(CompareValue);

			// CombineLatest emits nothing until all three streams have produced a value, then
			// re-emits on any change. Missing parts become empty text or mode 0. For example,
			// input "a", mode 0 and value "5" give compare(a,X,5), where X is CompareMode 0's enum
			// name, or 0 if it has none.
			Output = new FCEditorOutputViewModel<ITypedExpression<string>>(_OUTPUT_IDENTIFIER, PortType.Integer)
			{
				Name = "Out",

				Value = Input.ValueChanged
					.CombineLatest(
						CompareMode.Value,
						CompareValue.ValueChanged,
						(input, mode, value) => (input, mode, value))
					.Select(v =>new StringLiteral
					{
						Value = $"compare({(v.input?.Value ?? string.Empty)},{(Enumerations.CompareMode)(v.mode?.Value ?? 0)},{(v.value?.Value ?? string.Empty)})"
					}),
			};

			Outputs.Add(Output);
		}
	}
}
