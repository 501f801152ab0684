/*
 * Defines a node-editor value input with a PortType-carrying FCEditorPortViewModel, a fixed
 * identifier string and a numeric ID. A new instance takes the next number from a static counter,
 * and setting ID directly moves that counter past the given value, so IDs assigned afterwards do
 * not repeat it.
 */
using System;
using System.Linq;
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels
{
    public class FCEditorInputViewModel<T> : ValueNodeInputViewModel<T>, IEnumeratedViewModel
    {
        static FCEditorInputViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeInputView(), typeof(IViewFor<FCEditorInputViewModel<T>>));
        }

        /// <summary>
        /// Static fields of a generic class exist once per type argument, so each T numbers its
        /// inputs on its own.
        /// </summary>
        private static uint _IDCounter = 0;
        private uint _ID;
        public uint ID
        {
            get => _ID;
            set
            {
                _ID = value;
                // Keeps the counter one above the largest ID seen: with the counter at 3, ID = 7
                // sets it to 8, and a later ID = 2 leaves it at 8.
                FCEditorInputViewModel<T>._IDCounter = Math.Max(FCEditorInputViewModel<T>._IDCounter, value + 1);
            }
        }

        public string Identifier { get; }

        public FCEditorInputViewModel(string identifier, PortType type)
        {
            ID = FCEditorInputViewModel<T>._IDCounter;
            Identifier = identifier;
            Port = new FCEditorPortViewModel()
            {
                PortType = type
            };
            if (type == PortType.VariableReference)
            {
                PortPosition = PortPosition.Right;
            }
        }
    }
}
