/*
 * Defines a collapsed editor node with a single output whose value is always the same string
 * literal, "AnalogInput", and registers the view used to draw it.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using DynamicData;
using DynamicData.Binding;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Inputs
{
    public class AnalogInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string _OUTPUT_IDENTIFIER = "Output";

        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        /// <summary>
        /// Runs once per type before first use, registering with Splat a factory so ReactiveUI can
        /// find a NodeView for this view model; the background brush is built from the settings
        /// colour each time the factory runs, not once here.
        /// </summary>
        static AnalogInputNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            {
                Background = new SolidColorBrush(Properties.Settings.Default.InputNodeColor)
            }, typeof(IViewFor<AnalogInputNodeViewModel>));
        }

        public AnalogInputNodeViewModel()
        {
            Name = "Analog Input";

            IsCollapsed = true;




            Output = new FCEditorOutputViewModel<ITypedExpression<string>>(_OUTPUT_IDENTIFIER, PortType.Auto)
            {
                Name = "Out [mV]",
                Value = Observable.Return(new StringLiteral() { Value = "AnalogInput" })
            };

            Outputs.Add(Output);
        }

    }
}
