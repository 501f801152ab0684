/*
 * Builds a collapsed graph node with one output whose value is the fixed string literal
 * "AnalogInput", which the node gives no way to change. The static constructor registers with
 * Splat's locator a factory for a NodeView tinted with the input-node color, so ReactiveUI can
 * resolve a view from this view model type.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Extensions;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Properties;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Outputs;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Inputs
{
    public class AnalogInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string _OUTPUT_IDENTIFIER = "Output";

        /// <summary>
        /// Runs once, before the first instance is created or any static member is used, so the
        /// view registration is in place before any instance exists.
        /// </summary>
        static AnalogInputNodeViewModel ( )
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            { Background = new SolidColorBrush(Settings.Default.InputNodeColor) }, typeof(IViewFor<AnalogInputNodeViewModel>));
        }

        public AnalogInputNodeViewModel ( )
        {
            this.Name = "Analog Input";
            IsCollapsed = true;

            // Observable.Return emits this one literal and then completes; no editor is attached.
            this.Output = new FCEditorOutputViewModel<ITypedExpression<string>>(_OUTPUT_IDENTIFIER, PortType.Enum)
            {
                Name = "Out [mV] / [0.01mA]",
                Value = Observable.Return(new StringLiteral() { Value = "AnalogInput" })
            };
            this.Outputs.Add(Output);
        }

        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }
    }
}
