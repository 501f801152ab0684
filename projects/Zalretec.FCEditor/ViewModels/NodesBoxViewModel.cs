/*
 * Holds the palette of node types. Each entry is a sample node shown in the list, mapped back to
 * the factory that made it so that fresh copies can be built.
 */
using Zalretec.FCEditor.Views;

using DynamicData;

using NodeNetwork.ViewModels;

using ReactiveUI;

using Splat;

using System;
using System.Collections.Generic;

namespace Zalretec.FCEditor.ViewModels
{
    public class NodesBoxViewModel : ReactiveObject
    {
        static NodesBoxViewModel ( ) => Locator.CurrentMutable.Register(() => new NodesBoxView(  ), typeof(IViewFor<NodesBoxViewModel>  ) );
        public IObservableList<NodeViewModel> VisibleNodes { get; }
        public Dictionary<NodeViewModel, Func<NodeViewModel>>     NodeFactories { get; } = new Dictionary<NodeViewModel, Func<NodeViewModel>>(  );
        public ISourceList<NodeViewModel>                         Nodes         { get; } = new SourceList<NodeViewModel>();
        /// <summary>
        /// AutoRefresh re-signals a node when its Name changes, so VisibleNodes updates renamed
        /// entries, not only added or removed ones.
        /// </summary>
        public NodesBoxViewModel ( ) => VisibleNodes = Nodes.Connect(  ).AutoRefresh(node => node.Name).AsObservableList(  );
        public void AddNodeType<T> ( Func<T> factory ) where T : NodeViewModel
        {
            // The factory is called once here to make the sample node. Dictionary.Add throws if
            // the factory returns an instance already registered.
            var node = factory(  );
            NodeFactories.Add( node, factory );
            Nodes.Add( node );
        }
    }
}
