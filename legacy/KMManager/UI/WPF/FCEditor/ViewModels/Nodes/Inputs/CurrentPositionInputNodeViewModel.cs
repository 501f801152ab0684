/*
 * Provides a collapsed node with one output that carries a fixed string literal,
 * "CurrentPosition", and has no editor, so nothing the user does changes its value.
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
    public class CurrentPositionInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string OUTPUT_IDENTIFIER = "Output";

        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        /// <summary>
        /// Registers with Splat, once before the type is first used, the factory ReactiveUI
        /// resolves as this node's view; the settings colour is read inside the factory, so each
        /// new view gets its own brush.
        /// </summary>
        static CurrentPositionInputNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            {
                Background = new SolidColorBrush(Zalretec.KMManager.UI.WPF.FCEditor.Properties.Settings.Default.InputNodeColor)
            }, typeof(IViewFor<CurrentPositionInputNodeViewModel>));
        }

        public CurrentPositionInputNodeViewModel()
        {
            Name = "Current Position";

            IsCollapsed = true;



            Output = new FCEditorOutputViewModel<ITypedExpression<string>>(OUTPUT_IDENTIFIER, PortType.FC)
            {
                Name = "Out",
                Value = Observable.Return(new StringLiteral() { Value = "CurrentPosition" })
            };

            Outputs.Add(Output);
        }

    }
}
