/*
 * Defines a value output with a PortType-carrying FCEditorPortViewModel, a fixed identifier and a
 * numeric ID drawn from a static counter. Because the class is generic, each type argument has its
 * own counter and its own NodeOutputView registration.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.ViewModels.Ports;
using Zalretec.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Linq;

namespace Zalretec.FCEditor.ViewModels.Outputs
{
    public class FCEditorOutputViewModel<T> : ValueNodeOutputViewModel<T>, IEnumeratedViewModel
    {
        static FCEditorOutputViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeOutputView(), typeof(IViewFor<FCEditorOutputViewModel<T>>));
        }

        private static uint _IDCounter = 0;
        private uint _ID;
        public uint ID
        {
            get => _ID;
            set
            {
                _ID = value;
                // The constructor assigns the current counter, which this setter then bumps by
                // one. Restoring ID = 10 on an existing output makes the next new output of the
                // same T get 11, unless the counter is already higher.
                FCEditorOutputViewModel<T>._IDCounter = Math.Max(FCEditorOutputViewModel<T>._IDCounter, value + 1);
            }
        }

        public string Identifier { get; }

        public FCEditorOutputViewModel(string identifier, PortType type)
        {
            ID = FCEditorOutputViewModel<T>._IDCounter;
            Identifier = identifier;
            Port = new FCEditorPortViewModel()
            {
                PortType = type
            };
            // Execution outputs are moved to the left side; other port types keep the default
            // position.
            if (type == PortType.Execution)
            {
                PortPosition = PortPosition.Left;
            }
        }
    }
}
