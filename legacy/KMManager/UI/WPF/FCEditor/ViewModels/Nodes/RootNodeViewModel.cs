/*
 * Starting node of the flow chart: it has no output port, only a list input taking at most one
 * statement that begins the program.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes
{
    public class RootNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_OUT_IDENTIFIER = "FlowOut";

        static RootNodeViewModel()
        {
            // Background is static on the base class, so this sets one shared value that the
            // terminator nodes also assign.
            Background = Brushes.Black;

            Locator.CurrentMutable.Register(() => new NodeView
            {
                Background = new SolidColorBrush(Settings.Default.RootNodeColor)
            }, typeof(IViewFor<RootNodeViewModel>));
        }

        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        public RootNodeViewModel()
        {
            // No Name is set here, unlike the other nodes.
            FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, PortType.Instruction) { MaxConnections = 1 };

            Inputs.Add(FlowOut);
        }
    }
}
