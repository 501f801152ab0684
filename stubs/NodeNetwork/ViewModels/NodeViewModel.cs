// Stand-in for NodeNetwork (not served): a node of the network, written from the flow-chart editor's calls.
using System;
using System.Windows;
using DynamicData;
using ReactiveUI;

namespace NodeNetwork.ViewModels
{
    /// <summary>
    /// A node with its inputs and outputs; an endpoint added here gets this node as its <see cref="Endpoint.Parent"/>.
    /// </summary>
    public class NodeViewModel : ReactiveObject
    {
        private NetworkViewModel _Parent;
        private string _Name;
        private Point _Position;
        private bool _IsCollapsed;
        private bool _CanBeRemovedByUser = true;

        /// <summary>
        /// The network the node is in.
        /// </summary>
        public NetworkViewModel Parent { get => _Parent; internal set => this.RaiseAndSetIfChanged(ref _Parent, value); }

        public string Name { get => _Name; set => this.RaiseAndSetIfChanged(ref _Name, value); }

        /// <summary>
        /// The top left corner in the network view.
        /// </summary>
        public Point Position { get => _Position; set => this.RaiseAndSetIfChanged(ref _Position, value); }

        /// <summary>
        /// Whether only the connected endpoints are shown.
        /// </summary>
        public bool IsCollapsed { get => _IsCollapsed; set => this.RaiseAndSetIfChanged(ref _IsCollapsed, value); }

        public bool CanBeRemovedByUser { get => _CanBeRemovedByUser; set => this.RaiseAndSetIfChanged(ref _CanBeRemovedByUser, value); }

        public ISourceList<NodeInputViewModel> Inputs { get; } = new SourceList<NodeInputViewModel>();

        public ISourceList<NodeOutputViewModel> Outputs { get; } = new SourceList<NodeOutputViewModel>();

        public NodeViewModel()
        {
            Inputs.Connect().OnItemAdded(input => input.Parent = this).Subscribe();
            Outputs.Connect().OnItemAdded(output => output.Parent = this).Subscribe();
        }
    }
}
