/*
 * Holds the palette of node types: each type is represented by one sample node from its factory,
 * listed for display and mapped back to that factory for making new instances.
 */
using Zalretec.KMManager.UI.WPF.FCEditor.Views;
using DynamicData;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels
{
    public class NodesBoxViewModel : ReactiveObject
    {
        static NodesBoxViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodesBoxView(), typeof(IViewFor<NodesBoxViewModel>));
        }

        public ISourceList<NodeViewModel> Nodes { get; } = new SourceList<NodeViewModel>();
        public Dictionary<NodeViewModel, Func<NodeViewModel>> NodeFactories { get; } = new Dictionary<NodeViewModel, Func<NodeViewModel>>();
        public IObservableList<NodeViewModel> VisibleNodes { get; }

        public NodesBoxViewModel() =>
            VisibleNodes = Nodes.Connect().AutoRefresh(node => node.Name).AsObservableList();

        public void AddNodeType<T>(Func<T> factory) where T : NodeViewModel
        {
            var defaultNode = factory();
            // The sample node itself is the key, so looking up a node shown in the palette returns
            // the factory that made it.
            NodeFactories.Add(defaultNode, factory);
            Nodes.Add(defaultNode);
        }
    }
}
