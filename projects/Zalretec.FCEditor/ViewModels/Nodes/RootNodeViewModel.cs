/*
 * Provides the starting node of a flow. It has no outputs and a single execution input that
 * collects the first statement chain. Its view is drawn in the configured root color.
 */
using Splat;
using NodeNetwork.Views;
using Zalretec.FCEditor.Properties;
using System.Windows.Media;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels.Inputs;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.ViewModels.Outputs;
using NodeNetwork.Toolkit.ValueNode;
using DynamicData;
using ReactiveUI;
using System.Reactive.Linq;
using NodeNetwork.ViewModels;

namespace Zalretec.FCEditor.ViewModels.Nodes
{
    public class RootNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_OUT_IDENTIFIER = "FlowOut";
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; } 

        static RootNodeViewModel()
        {
            // Background is one static property shared by every node subclass, and several static
            // constructors assign it. The value seen depends on which type was initialized last.
            // The view registered below uses the settings color instead.
            Background = Brushes.Black;
            Locator.CurrentMutable.Register(() => new NodeView() { Background = new SolidColorBrush( Settings.Default.RootNodeColor ) }, typeof( IViewFor<RootNodeViewModel> ) );
        }
        public RootNodeViewModel()
        {
            // The identifier is passed when the input is created, and MaxConnections 1 lets only
            // one chain start here.
            FlowOut     = new FCEditorListInputViewModel<IStatement>( FLOW_OUT_IDENTIFIER, PortType.Execution ) { MaxConnections = 1 };
            Inputs.Add( FlowOut );
        }
    }
}
