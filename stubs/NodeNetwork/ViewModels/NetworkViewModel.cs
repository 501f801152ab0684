// Stand-in for NodeNetwork (not served): the network of nodes and connections, written from the flow-chart editor's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using DynamicData;
using ReactiveUI;

namespace NodeNetwork.ViewModels
{
    /// <summary>
    /// The nodes of a chart and the connections between their endpoints.
    /// </summary>
    public class NetworkViewModel : ReactiveObject
    {
        /// <summary>
        /// The nodes; a node added here gets this network as its <see cref="NodeViewModel.Parent"/>, a node removed loses its connections.
        /// </summary>
        public ISourceList<NodeViewModel> Nodes { get; } = new SourceList<NodeViewModel>();

        /// <summary>
        /// The connections; each one is listed in the <see cref="Endpoint.Connections"/> of its input and output.
        /// </summary>
        public ISourceList<ConnectionViewModel> Connections { get; } = new SourceList<ConnectionViewModel>();

        /// <summary>
        /// Makes a connection (not yet added) between an input and an output.
        /// </summary>
        public Func<NodeInputViewModel, NodeOutputViewModel, ConnectionViewModel> ConnectionFactory { get; set; }

        public NetworkViewModel()
        {
            ConnectionFactory = (input, output) => new ConnectionViewModel(input, output);

            Nodes.Connect()
                .OnItemAdded(node => node.Parent = this)
                .OnItemRemoved(node =>
                {
                    node.Parent = null;
                    Connections.RemoveMany(Connections.Items.Where(c => c.Input.Parent == node || c.Output.Parent == node).ToList());
                })
                .Subscribe();

            Connections.Connect()
                .OnItemAdded(c =>
                {
                    c.Input.ConnectionList.Add(c);
                    c.Output.ConnectionList.Add(c);
                })
                .OnItemRemoved(c =>
                {
                    c.Input.ConnectionList.Remove(c);
                    c.Output.ConnectionList.Remove(c);
                })
                .Subscribe();
        }

        /// <summary>
        /// Whether the output may be connected to the input: other nodes, the same value type, free connection places,
        /// not yet connected, and no cycle (the output's node must not already depend on the input's node).
        /// </summary>
        public bool CanConnect(NodeInputViewModel input, NodeOutputViewModel output)
        {
            return input?.Parent != null && output?.Parent != null && input.Parent != output.Parent
                && input.ValueType != null && input.ValueType == output.ValueType
                && input.Connections.Count < input.MaxConnections && output.Connections.Count < output.MaxConnections
                && !Connections.Items.Any(c => c.Input == input && c.Output == output)
                && !DependsOn(output.Parent, input.Parent, new HashSet<NodeViewModel>());
        }

        /// <summary>
        /// Connects the output to the input if <see cref="CanConnect"/> allows it.
        /// </summary>
        /// <returns>The new connection, or null.</returns>
        public ConnectionViewModel TryConnect(NodeInputViewModel input, NodeOutputViewModel output)
        {
            if (!CanConnect(input, output))
            {
                return null;
            }
            ConnectionViewModel connection = ConnectionFactory(input, output);
            Connections.Add(connection);
            return connection;
        }

        private static bool DependsOn(NodeViewModel node, NodeViewModel other, HashSet<NodeViewModel> visited)
        {
            if (node == other)
            {
                return true;
            }
            return visited.Add(node) && node.Inputs.Items.SelectMany(input => input.Connections.Items).Any(c => DependsOn(c.Output.Parent, other, visited));
        }
    }

    /// <summary>
    /// A connection from a node's output to another node's input.
    /// </summary>
    public class ConnectionViewModel : ReactiveObject
    {
        public NodeInputViewModel Input { get; }

        public NodeOutputViewModel Output { get; }

        public ConnectionViewModel(NodeInputViewModel input, NodeOutputViewModel output)
        {
            Input = input;
            Output = output;
        }
    }
}
