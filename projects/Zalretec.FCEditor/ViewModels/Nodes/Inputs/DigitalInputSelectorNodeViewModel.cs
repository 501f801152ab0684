/*
 * Builds a node whose integer output follows a digital-input selector editor and turns each
 * selection into an integer literal. The editor is attached to the port for display, and its
 * ValueChanged stream feeds the output value. The static constructor registers the input-colored
 * NodeView through Splat.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Extensions;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.Properties;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Inputs;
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
    public class DigitalInputSelectorNodeViewModel : FCEditorNodeViewModel
    {
        private const string OUTPUT_IDENTIFIER = "DigSelector";

        static DigitalInputSelectorNodeViewModel ( )
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            { Background = new SolidColorBrush(Settings.Default.InputNodeColor) }, typeof(IViewFor<DigitalInputSelectorNodeViewModel>));
        }

        public DigitalInputSelectorNodeViewModel ( )
        {
            this.Name = "DigIn Selection";
            IsCollapsed = true;

            // Selector is created by its property initializer, which runs before this constructor
            // body, so it is non-null here. A null selection becomes 0, and a selection of 3
            // becomes an IntLiteral with value 3.
            this.Output = new FCEditorOutputViewModel<ITypedExpression<int>>(OUTPUT_IDENTIFIER, PortType.Integer)
            {
                Name = "Out",
                Editor = this.Selector,
                Value = this.Selector.ValueChanged
                    .Select(v => new IntLiteral() { Value = v ?? 0 })
            };
            Outputs.Add(this.Output);
        }

        public ValueNodeOutputViewModel<ITypedExpression<int>> Output { get; }

        public DigitalInputSelectorEditorViewModel Selector { get; } = new DigitalInputSelectorEditorViewModel();
    }
}
