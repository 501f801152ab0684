/*
 * Builds a branching node for the flowchart editor whose "In" port emits a ConditionStatement made
 * of a string condition plus a true and a false statement sequence. The ports run opposite to
 * their labels: the "In" flow port is an output that hands the built statement upstream, while the
 * "True" and "False" ports are list inputs that collect the statements connected downstream. A
 * reactive pipeline rebuilds the statement whenever either branch list or the condition value
 * changes.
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
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Branching
{
    public class ConditionNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_IN_IDENTIFIER = "FlowIn";
        private const string TRUE_OUT_IDENTIFIER = "TrueOut";
        private const string FALSE_OUT_IDENTIFIER = "FalseOut";
        private const string CONDITION_IDENTIFIER = "Condition";

        public IntegerValueEditorViewModel ValueEditor { get; }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        public ValueListNodeInputViewModel<IStatement> TrueOut { get; }
        public ValueListNodeInputViewModel<IStatement> FalseOut { get; }

        public ValueNodeInputViewModel<ITypedExpression<string>> Condition { get; }

        /// <summary>
        /// Runs once per type and registers a view factory with the Splat locator, so each
        /// displayed node of this type gets a NodeView tinted with the configured condition color.
        /// </summary>
        static ConditionNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Settings.Default.ConditionNodeColor) }, typeof(IViewFor<ConditionNodeViewModel>));
        }

        public ConditionNodeViewModel()
        {
            ValueEditor = new IntegerValueEditorViewModel();

            Name = CONDITION_IDENTIFIER;
            IsCollapsed = true;

            TrueOut = new FCEditorListInputViewModel<IStatement>(TRUE_OUT_IDENTIFIER, PortType.Flow)
            {
                Name = "True",
                MaxConnections = 1
            };
            FalseOut = new FCEditorListInputViewModel<IStatement>(FALSE_OUT_IDENTIFIER, PortType.Flow)
            {
                Name = "False",
                MaxConnections = 1
            };
            Condition = new FCEditorInputViewModel<ITypedExpression<string>>(CONDITION_IDENTIFIER, PortType.String)
            {
                Name = CONDITION_IDENTIFIER,
                MaxConnections = 1
            };
            Inputs.Add(Condition);
            Inputs.Add(TrueOut);
            Inputs.Add(FalseOut);

            // One ConditionStatement per node is changed in place on each emission, so every value
            // pushed from FlowIn is the same object reference, refreshed with the current branches
            // and condition.
            var instruction = new ConditionStatement();
            // StartWith is needed because CombineLatest emits only after every source has produced
            // a value; without it nothing would flow out until both branch lists had changed. The
            // change payload is discarded because the Select below reads the current Items
            // directly.
            var trueItemsChanged = TrueOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);
            var falseItemsChanged = FalseOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);
            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.Flow)
            {
                Name = "In",
                Value = trueItemsChanged
                    .CombineLatest(falseItemsChanged, Condition.ValueChanged, (trueChange, falseChange, conditionChange) => (trueChange, falseChange, conditionChange))
                    .Select(v =>
                    {
                        instruction.TrueFlow = new SequenceStatement(TrueOut.Values.Items);
                        instruction.FalseFlow = new SequenceStatement(FalseOut.Values.Items);
                        // A null condition value is replaced by an empty string literal, so the
                        // statement's Condition is never null.
                        instruction.Condition = v.conditionChange ?? new StringLiteral() { Value = string.Empty };
                        return instruction;
                    })
            };
            Outputs.Add(FlowIn);
        }
    }
}
