/*
 * Condition node that builds one ConditionStatement from a condition expression and two statement
 * branches. The True and False execution inputs collect the statements wired to them, and the In
 * output republishes the statement whenever either branch list or the condition changes, so
 * connected nodes read the finished statement from FlowIn.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.ViewModels.Nodes;
using Zalretec.FCEditor.ViewModels.Outputs;
using Zalretec.FCEditor.Views;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using Splat;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Branching
{
    public class ConditionNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_IN_IDENTIFIER = "FlowIn";
        private const string TRUE_OUT_IDENTIFIER = "TrueOut";
        private const string FALSE_OUT_IDENTIFIER = "FalseOut";
        private const string CONDITION_IDENTIFIER = "Condition";

        public IntegerValueEditorViewModel ValueEditor { get; } = new IntegerValueEditorViewModel();

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
        public ValueListNodeInputViewModel<IStatement> TrueOut { get; }
        public ValueListNodeInputViewModel<IStatement> FalseOut { get; }
        public ValueNodeInputViewModel<ITypedExpression<string>> Condition { get; }

        static ConditionNodeViewModel()
        {
            Locator.CurrentMutable.Register((() => new NodeView { Background = new SolidColorBrush(Properties.Settings.Default.ConditionNodeColor) }), typeof(ReactiveUI.IViewFor<ConditionNodeViewModel>));
        }

        public ConditionNodeViewModel()
        {
            Name = CONDITION_IDENTIFIER;
            IsCollapsed = true;

            // MaxConnections of 1 limits each branch list to one connected statement.
            TrueOut = new FCEditorListInputViewModel<IStatement>(TRUE_OUT_IDENTIFIER, PortType.Execution) { Name = "True", MaxConnections = 1 };
            FalseOut = new FCEditorListInputViewModel<IStatement>(FALSE_OUT_IDENTIFIER, PortType.Execution) { Name = "False", MaxConnections = 1 };
            // The condition uses an Integer-typed port while carrying a string expression.
            Condition = new FCEditorInputViewModel<ITypedExpression<string>>(CONDITION_IDENTIFIER, PortType.Integer) { Name = CONDITION_IDENTIFIER, MaxConnections = 1 };

            Inputs.Add(Condition);
            Inputs.Add(TrueOut);
            Inputs.Add(FalseOut);

            // One statement instance is created per node and mutated on every emission, so every
            // subscriber receives the same object with its fields overwritten.
            var value = new ConditionStatement();

            // StartWith seeds each branch stream so CombineLatest can emit before either list
            // changes; only the condition still has to produce a first value.
            var trueChanged = TrueOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);
            var falseChanged = FalseOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);

            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.Execution)
            {
                Name = "In",
                Value =
                    trueChanged
                    .CombineLatest(falseChanged, Condition.ValueChanged, (trueChange, falseChange, conditionChange) => (trueChange, falseChange, conditionChange))
                    .Select(v =>
                    {
                        // Branches are rebuilt from the lists' current items, not from the change
                        // set that triggered the emission.
                        value.TrueFlow = new SequenceStatement(TrueOut.Values.Items);
                        value.FalseFlow = new SequenceStatement(FalseOut.Values.Items);
                        // A missing condition becomes an empty string literal rather than null.
                        value.Condition = v.conditionChange ?? new StringLiteral { Value = string.Empty };
                        return value;
                    })
            };
            Outputs.Add(FlowIn);
        }
    }
}
