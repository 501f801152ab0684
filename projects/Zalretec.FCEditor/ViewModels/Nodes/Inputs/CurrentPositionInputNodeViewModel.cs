/*
 * Builds a collapsed node with one string output that always carries the literal
 * "CurrentPosition", emitted once through Observable.Return. The static constructor registers with
 * Splat a NodeView using the input-node background, so ReactiveUI can resolve the view from the
 * view model type.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Extensions;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Properties;
using Zalretec.FCEditor.ViewModels.Outputs;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Inputs
{
    public class CurrentPositionInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string OUTPUT_IDENTIFIER = "Output";

        static CurrentPositionInputNodeViewModel ( )
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            { Background = new SolidColorBrush(Settings.Default.InputNodeColor) }, typeof(IViewFor<CurrentPositionInputNodeViewModel>));
        }

        public CurrentPositionInputNodeViewModel ( )
        {
            this.Name = "Current Position";
            IsCollapsed = true;

            // No editor is attached, so the port offers no way to change the literal it carries.
            this.Output = new FCEditorOutputViewModel<ITypedExpression<string>>(OUTPUT_IDENTIFIER, PortType.String)
            {
                Name = "Out",
                Value = Observable.Return(new StringLiteral() { Value = "CurrentPosition" })
            };
            Outputs.Add(Output);
        }

        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }
    }
}
