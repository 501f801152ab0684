/*
 * Defines a terminal node: it has no inputs and one execution output. That output always supplies
 * the same ExitStatement, so connecting it ends a chain with an exit. The node is shown collapsed
 * in the root color.
 */
using NodeNetwork.ViewModels;
using Splat;
using NodeNetwork.Views;
using Zalretec.FCEditor.Properties;
using System.Windows.Media;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.ViewModels.Outputs;
using NodeNetwork.Toolkit.ValueNode;
using DynamicData;
using ReactiveUI;
using System.Reactive.Linq;

namespace Zalretec.FCEditor.ViewModels.Nodes.Terminator
{
    public class ExitNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_IN_IDENTIFIER = "FlowIn";
        public ValueNodeOutputViewModel<IStatement> FlowIn { get; } 

        static ExitNodeViewModel()
        {
            // Assigns the static Background shared by all node types, not a value specific to this
            // class.
            Background = Brushes.Black;
            Locator.CurrentMutable.Register(() => new NodeView() { Background = new SolidColorBrush( Settings.Default.RootNodeColor ) }, typeof( IViewFor<ExitNodeViewModel> ) );
        }
        public ExitNodeViewModel()
        {
            this.Name   = "Exit";
    		this.IsCollapsed = true;
            FlowIn = new FCEditorOutputViewModel<IStatement>( FLOW_IN_IDENTIFIER, PortType.Execution )
            {
                Value = Observable.Return(new ExitStatement())
            };

            Outputs.Add( FlowIn );
        }
    }
}
