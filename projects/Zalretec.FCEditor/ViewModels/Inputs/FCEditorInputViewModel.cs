/*
 * Input port carrying a numeric ID and a fixed identifier string for IEnumeratedViewModel. Each
 * new instance takes the next ID from a static counter, and any ID set later moves the counter
 * past it. Because the counter is a static field of a generic class, each closed type, such as the
 * one for IStatement, keeps its own sequence.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.ViewModels.Ports;
using Zalretec.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Inputs
{
    public class FCEditorInputViewModel<T> : ValueNodeInputViewModel<T>, IEnumeratedViewModel
    {
        private static uint _IDCounter = 0;

        public uint ID
        {
            get => _ID;
            set
            {
                _ID = value;
                // Example: with the counter at 3, setting ID to 7 moves the counter to 8.
                _IDCounter = System.Math.Max(_IDCounter, value + 1u);
            }
        }
        public string Identifier { get; }

        private uint _ID;

        static FCEditorInputViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeInputView(), typeof(ReactiveUI.IViewFor<FCEditorInputViewModel<T>>));
        }

        public FCEditorInputViewModel(string identifier, PortType type)
            : base(ValidationAction.DontPropagate, ValidationAction.WaitForValid)
        {
            // Goes through the setter, so taking the counter's value also advances it by one.
            ID = _IDCounter;
            Identifier = identifier;
            Port = new FCEditorPortViewModel { PortType = type };
            if (type == PortType.Execution)
            {
                PortPosition = PortPosition.Right;
            }
        }
    }
}
