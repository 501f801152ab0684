/*
 * Terminal node whose single output emits an ExitStatement to the node before it; with no Out
 * input, nothing can follow it in the flow.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.Properties;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Terminator
{
    public class ExitNodeViewModel : FCEditorNodeViewModel
    {
        private const string FLOW_IN_IDENTIFIER = "FlowIn";

        static ExitNodeViewModel()
        {
            // This writes the base class's shared static Background, not a per-type value; the
            // view below uses the settings colour.
            Background = Brushes.Black;

            Locator.CurrentMutable.Register(() => new NodeView
            {
                Background = new SolidColorBrush(Settings.Default.RootNodeColor)
            }, typeof(IViewFor<ExitNodeViewModel>));
        }

        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        public ExitNodeViewModel()
        {
            Name = "Exit";
            IsCollapsed = true;

            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, PortType.Instruction)
            {
                Value = Observable.Return(new ExitStatement())
            };

            Outputs.Add(FlowIn);
        }
    }
}
