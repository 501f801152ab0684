/*
 * Defines a list-valued input (ValueListNodeInputViewModel) with a PortType-carrying
 * FCEditorPortViewModel, a fixed identifier and a numeric ID. The ID numbering matches
 * FCEditorInputViewModel, but this class has its own static counter, one per type argument. The
 * two kinds of input therefore number independently and can share ID values.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Linq;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels
{
    public class FCEditorListInputViewModel<T> : ValueListNodeInputViewModel<T>, IEnumeratedViewModel
    {
        static FCEditorListInputViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeInputView(), typeof(IViewFor<FCEditorListInputViewModel<T>>));
        }

        private static uint _IDCounter = 0;
        private uint _ID;
        public uint ID
        {
            get => _ID;
            set
            {
                _ID = value;
                // value + 1 is uint arithmetic, so in an unchecked context an ID of uint.MaxValue
                // wraps to 0 and leaves the counter unchanged; otherwise the counter ends one
                // above the largest ID seen.
                FCEditorListInputViewModel<T>._IDCounter = Math.Max(FCEditorListInputViewModel<T>._IDCounter, value + 1);
            }
        }

        public string Identifier { get; }

        public FCEditorListInputViewModel(string identifier, PortType type)
        {
            ID = FCEditorListInputViewModel<T>._IDCounter;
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
