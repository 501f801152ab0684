/*
 * Builds a collapsed function node that produces a DigitalOutputsStatement holding two digital
 * output values and the statements that follow it. Each value comes from its own editor through an
 * invisible integer output. The Out list input collects the next statements in the flow. A change
 * to that list or to either value refills the statement and pushes it through the In output, which
 * is how the node joins the execution chain.
 */
using DynamicData;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Outputs;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Functions
{
	public class SetDigitalOutputsNodeViewModel : FCEditorNodeViewModel
	{
		private const string FLOW_IN_IDENTIFIER = "FlowIn";
		private const string FLOW_OUT_IDENTIFIER = "FlowOut";

		public DigitalOutputValueEditorViewModel FirstEditor { get; } = new DigitalOutputValueEditorViewModel();
		public DigitalOutputValueEditorViewModel SecondEditor { get; } = new DigitalOutputValueEditorViewModel();

		public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

		public ValueNodeOutputViewModel<ITypedExpression<int>> FirstDigNode { get; }
		public ValueNodeOutputViewModel<ITypedExpression<int>> SecondDigNode { get; }

		public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

		static SetDigitalOutputsNodeViewModel()
		{
			// Registers this node type's NodeView factory with the function-node colour from
			// settings.
			Splat.Locator.CurrentMutable.Register(() => new NodeView
			{
				Background = new SolidColorBrush(Zalretec.FCEditor.Properties.Settings.Default.FunctionNodeColor)
			}, typeof(ReactiveUI.IViewFor<SetDigitalOutputsNodeViewModel>));
		}

		public SetDigitalOutputsNodeViewModel()
		{
			Name = "Digital Outputs";
			IsCollapsed = true;

			FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, PortType.Execution)
			{
				Name = "Out",
				MaxConnections = 1,
			};

			Inputs.Add(FlowOut);

			FirstDigNode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
			{
				Name = "DO 1",
				Editor = FirstEditor,
				Value = FirstEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 }),
			};

			Outputs.Add(FirstDigNode);

			SecondDigNode = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(PortType.Integer)
			{
				Name = "DO 2",
				Editor = SecondEditor,
				Value = SecondEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 }),
			};

			Outputs.Add(SecondDigNode);

			// One statement object per node is mutated on each emission, so In always pushes the
			// same instance with updated fields.
			var instruction = new DigitalOutputsStatement();

			// Turns each change set of the connected statements into a bare signal. StartWith adds
			// one at once, so CombineLatest can emit before anything is connected to Out.
			IObservable<Unit> flowChanged = FlowOut.Values
				.Connect()
				.Select(_ => Unit.Default)
				.StartWith(Unit.Default);

			FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.Execution)
			{
				Name = "In",

				Value = flowChanged
					.CombineLatest(
						FirstDigNode.Value,
						SecondDigNode.Value,
						(flowChange, first, second) => (flowChange, first, second))
					.Select(v =>
					{
						// Rebuilt from the list's current items rather than the change set, so
						// Flow holds every statement connected at this moment.
						instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
						// Missing values fall back to 0 literals, so both fields are always set.
						instruction.DigOut1 = v.first ?? new IntLiteral { Value = 0 };
						instruction.DigOut2 = v.second ?? new IntLiteral { Value = 0 };

						return instruction;
					}),
			};

			Outputs.Add(FlowIn);
		}
	}
}
