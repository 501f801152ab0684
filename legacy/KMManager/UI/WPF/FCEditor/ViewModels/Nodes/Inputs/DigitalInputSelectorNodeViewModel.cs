/*
 * Provides a collapsed node whose output is an integer literal taken from an embedded selector
 * editor; unlike the string-valued input nodes, its port carries an ITypedExpression<int>.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Localization;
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
    public class DigitalInputSelectorNodeViewModel : FCEditorNodeViewModel
    {
        /// <summary>
        /// Port identifier passed to the output; it differs from the "Output" identifier the
        /// sibling input nodes use.
        /// </summary>
        private const string OUTPUT_IDENTIFIER = "DigSelector";

        /// <summary>
        /// Initialised with the instance, before the constructor reads Selector.ValueChanged and
        /// sets it as the output's editor.
        /// </summary>
        public DigitalInputSelectorEditorViewModel Selector { get; } = new DigitalInputSelectorEditorViewModel();

        public ValueNodeOutputViewModel<ITypedExpression<int>> Output { get; }

        static DigitalInputSelectorNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            {
                Background = new SolidColorBrush(Zalretec.KMManager.UI.WPF.FCEditor.Properties.Settings.Default.InputNodeColor)
            }, typeof(IViewFor<DigitalInputSelectorNodeViewModel>));
        }

        public DigitalInputSelectorNodeViewModel()
        {
            Name = "DigIn Selection";

            IsCollapsed = true;

            Output = new FCEditorOutputViewModel<ITypedExpression<int>>(OUTPUT_IDENTIFIER, PortType.AutoInt)
            {
                Name = "Out",
                Editor = Selector,
                Value = Selector.ValueChanged.Select(v => new IntLiteral() { Value = v ?? 0 })
            };

            Outputs.Add(Output);
        }

    }
}
