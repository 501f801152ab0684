/*
 * Builds a collapsed function node whose In output emits a SetPositionToZeroStatement followed by
 * the statements connected to its Out list input. The statement is created once and re-emitted
 * with a rebuilt Flow whenever that list changes.
 */
using DynamicData;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Statements;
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
	public class SetPositionToZeroNodeViewModel : FCEditorNodeViewModel
	{
		private const string FLOW_IN_IDENTIFIER = "FlowIn";
		private const string FLOW_OUT_IDENTIFIER = "FlowOut";

		public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
		public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

		static SetPositionToZeroNodeViewModel()
		{
			// Registers this type's NodeView factory with the function-node colour from settings.
			Splat.Locator.CurrentMutable.Register(() => new NodeView
			{
				Background = new SolidColorBrush(Zalretec.FCEditor.Properties.Settings.Default.FunctionNodeColor)
			}, typeof(ReactiveUI.IViewFor<SetPositionToZeroNodeViewModel>));
		}

		public SetPositionToZeroNodeViewModel()
		{
			Name = "Set Zero Position";
			IsCollapsed = true;

			FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, PortType.Execution)
			{
				Name = "Out",
				MaxConnections = 1,
			};

			Inputs.Add(FlowOut);

			var instruction = new SetPositionToZeroStatement();

			// Signals each change set of the connected statements, plus one at once via StartWith,
			// so In has a value before anything is connected.
			IObservable<Unit> flowChange = FlowOut.Values
				.Connect()
				.Select(_ => Unit.Default)
				.StartWith(Unit.Default);

			FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.Execution)
			{
				Name = "In",

				Value = flowChange.Select(v =>
					{
						// Mutates the shared instruction, so each emission is the same object with
						// Flow set to the list's current items.
						instruction.Flow = new SequenceStatement(FlowOut.Values.Items);

						return instruction;
					}),
			};

			Outputs.Add(FlowIn);
		}
	}
}
