/*
 * Base view model for every editor node: it gives each node a numeric ID from a shared counter and
 * maps the node type to a NodeView through Splat's locator.
 */
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes
{
    public class FCEditorNodeViewModel : NodeViewModel
    {
        internal static uint IDCounter = 3;
        public static SolidColorBrush Background { get; protected set; }
        private uint _ID;
        public uint ID {
            get => _ID;
            internal set {
                _ID     = value;
                // Raises the shared counter past any assigned ID. For example, if the counter is 3
                // and the ID is set to 10, the counter becomes 11, so later nodes never reuse 10.
                IDCounter = Math.Max( IDCounter,value + 1 );
            }
        }

        static FCEditorNodeViewModel() => Locator.CurrentMutable.Register(() => new NodeView(), typeof( IViewFor<FCEditorNodeViewModel> ) );

        /// <summary>
        /// A new node takes the current counter as its ID, and the setter then moves the counter
        /// one higher.
        /// </summary>
        public FCEditorNodeViewModel() => this.ID = IDCounter;
    }
}
