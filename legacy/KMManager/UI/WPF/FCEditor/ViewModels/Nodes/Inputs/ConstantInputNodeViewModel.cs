/*
 * Provides a collapsed node whose single output turns the integer typed into its embedded editor
 * into a string literal, so downstream nodes receive the number as text.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using DynamicData;
using DynamicData.Binding;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Inputs
{
    public class ConstantInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string OUTPUT_IDENTIFIER = "Output";

        /// <summary>
        /// Created with the instance, so it exists before the constructor wires its ValueChanged
        /// stream into Output.
        /// </summary>
        public IntegerValueEditorViewModel OutputEditor { get; } = new IntegerValueEditorViewModel();

        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        static ConstantInputNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            {
                Background = new SolidColorBrush(Zalretec.KMManager.UI.WPF.FCEditor.Properties.Settings.Default.InputNodeColor)
            }, typeof(IViewFor<ConstantInputNodeViewModel>));
        }

        public ConstantInputNodeViewModel()
        {
            Name = "Constant";

            IsCollapsed = true;

            Output = new FCEditorOutputViewModel<ITypedExpression<string>>(OUTPUT_IDENTIFIER, PortType.FC)
            {
                Name = "Out",
                Editor = OutputEditor,
                Value = OutputEditor.ValueChanged.Select(v => new StringLiteral() { Value = (v ?? 0).ToString()})
            };

            Outputs.Add(Output);
        }

    }
}
