/*
 * Base class for the editor's nodes: each gets a numeric ID from a shared static counter and is
 * drawn with NodeNetwork's stock NodeView.
 */
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes
{
    public class FCEditorNodeViewModel : NodeViewModel
    {
        internal static uint IDCounter = 3;

        private uint _ID;
        public uint ID
        {
            get => _ID;
            internal set
            {
                _ID = value;
                // Setting any ID keeps the counter ahead of it, so an ID of 10 raises the counter
                // to at least 11 and later nodes don't take 10 again.
                IDCounter = Math.Max(IDCounter, value + 1);
            }
        }

        public static SolidColorBrush Background { get; protected set; }

        static FCEditorNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView(), typeof(IViewFor<FCEditorNodeViewModel>));
        }

        public FCEditorNodeViewModel()
        {
            ID = IDCounter;
        }
    }
}
