/*
 * Defines a flowchart editor node that builds a rotate statement from a velocity input and the
 * statements connected after it. Whenever the connected follow-on list or the velocity expression
 * changes, the same RotateStatement object is updated and pushed out again through the In output.
 * An unconnected velocity is replaced by the string literal for 0.
 */
#region Using
using System;
using System.Reactive;
using System.Reactive.Linq;
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Windows.Media;
#endregion

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Functions
{
    public class RotateNodeViewModel : FCEditorNodeViewModel
    {
        static RotateNodeViewModel()
        {
            // As a static constructor this runs once, before the first instance, and maps this
            // view model type to a NodeView colored with the function-node color.
            Locator.CurrentMutable.Register(() => new NodeView { Background = new SolidColorBrush(Settings.Default.FunctionNodeColor) }, typeof(IViewFor<RotateNodeViewModel>));
        }

        private const string FLOW_IN_IDENTIFIER = "FlowIn";
        private const string FLOW_OUT_IDENTIFIER = "FlowOut";
        private const string VELOCITY_IDENTIFIER = "Velocity";

        public RotateNodeViewModel()
        {
            Name = "Rotate";
            IsCollapsed = true;

            // The Out port is an input list that holds the single statement following the
            // rotation; its items become the statement's Flow.
            FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER)
            {
                Name = "Out",
                MaxConnections = 1
            };
            Inputs.Add(FlowOut);

            // No MaxConnections is set here, so the velocity input keeps the input class's default
            // connection limit.
            Velocity = new FCEditorInputViewModel<ITypedExpression<string>>(VELOCITY_IDENTIFIER, PortType.Double) { Name = "Velocity [RPM]" };
            Inputs.Add(Velocity);

            // A single statement instance is reused and mutated on each emission, so subscribers
            // always receive the same reference.
            RotateStatement value = new RotateStatement();
            // StartWith supplies the first value that CombineLatest needs, so the In output can
            // emit before the Out list ever changes.
            IObservable<Unit> flowChange = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);

            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER)
            {
                Name = "In",
                Value =
                    flowChange.CombineLatest(
                        Velocity.ValueChanged,
                        (change, velocity) => (change, velocity)).Select(v =>
                    {
                        // Flow is rebuilt from all currently connected items each time, and a null
                        // velocity falls back to a string literal of 0.
                        value.Flow = new SequenceStatement(FlowOut.Values.Items);
                        value.Velocity = v.velocity ?? new StringLiteral {Value = 0.ToString()};
                        return value;
                    })
            };
            Outputs.Add(FlowIn);
        }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }
        public ValueNodeInputViewModel<ITypedExpression<string>> Velocity { get; }
    }
}
