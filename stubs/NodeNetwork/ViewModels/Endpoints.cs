// Stand-in for NodeNetwork (not served): a node's inputs and outputs, their ports and editors, written from the flow-chart editor's calls.
using System;
using DynamicData;
using ReactiveUI;

namespace NodeNetwork.ViewModels
{
    /// <summary>
    /// The side of an endpoint on which its port is drawn.
    /// </summary>
    public enum PortPosition
    {
        Left,
        Right
    }

    /// <summary>
    /// The dot of an endpoint where connections start and end.
    /// </summary>
    public class PortViewModel : ReactiveObject
    {
    }

    /// <summary>
    /// Base class of the editors shown in an endpoint.
    /// </summary>
    public class NodeEndpointEditorViewModel : ReactiveObject
    {
    }

    /// <summary>
    /// An input or output of a node.
    /// </summary>
    public abstract class Endpoint : ReactiveObject
    {
        private NodeViewModel _Parent;
        private string _Name;
        private NodeEndpointEditorViewModel _Editor;
        private PortViewModel _Port;
        private PortPosition _PortPosition;
        private int _MaxConnections;

        internal readonly SourceList<ConnectionViewModel> ConnectionList = new SourceList<ConnectionViewModel>();

        /// <summary>
        /// The node the endpoint belongs to.
        /// </summary>
        public NodeViewModel Parent { get => _Parent; internal set => this.RaiseAndSetIfChanged(ref _Parent, value); }

        public string Name { get => _Name; set => this.RaiseAndSetIfChanged(ref _Name, value); }

        public NodeEndpointEditorViewModel Editor { get => _Editor; set => this.RaiseAndSetIfChanged(ref _Editor, value); }

        public PortViewModel Port { get => _Port; set => this.RaiseAndSetIfChanged(ref _Port, value); }

        public PortPosition PortPosition { get => _PortPosition; set => this.RaiseAndSetIfChanged(ref _PortPosition, value); }

        public int MaxConnections { get => _MaxConnections; set => this.RaiseAndSetIfChanged(ref _MaxConnections, value); }

        /// <summary>
        /// The network's connections that start or end here.
        /// </summary>
        public IObservableList<ConnectionViewModel> Connections { get; }

        /// <summary>
        /// The type of the values carried (the generic argument of the value endpoints); only equal types connect.
        /// </summary>
        internal virtual Type ValueType => null;

        protected Endpoint()
        {
            Connections = ConnectionList.AsObservableList();
            Port = new PortViewModel();
        }
    }

    /// <summary>
    /// An input of a node; by default on the left, with one connection.
    /// </summary>
    public class NodeInputViewModel : Endpoint
    {
        public NodeInputViewModel()
        {
            PortPosition = PortPosition.Left;
            MaxConnections = 1;
        }
    }

    /// <summary>
    /// An output of a node; by default on the right, with any number of connections.
    /// </summary>
    public class NodeOutputViewModel : Endpoint
    {
        public NodeOutputViewModel()
        {
            PortPosition = PortPosition.Right;
            MaxConnections = int.MaxValue;
        }
    }
}
