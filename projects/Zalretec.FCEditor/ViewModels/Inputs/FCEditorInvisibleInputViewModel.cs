/*
 * Input port with no ID or identifier, using FCEditorInvisiblePortViewModel as its port and the
 * standard NodeInputView, registered per closed generic type in the static constructor.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.ViewModels.Ports;
using Zalretec.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Inputs
{
    public class FCEditorInvisibleInputViewModel<T> : ValueNodeInputViewModel<T>
    {
        static FCEditorInvisibleInputViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeInputView(), typeof(ReactiveUI.IViewFor<FCEditorInvisibleInputViewModel<T>>));
        }

        public FCEditorInvisibleInputViewModel(PortType type)
            : base(ValidationAction.DontPropagate, ValidationAction.WaitForValid)
        {
            Port = new FCEditorInvisiblePortViewModel { PortType = type };
            // Execution inputs sit on the node's right side; other port types keep the default
            // position.
            if (type == PortType.Execution)
            {
                PortPosition = PortPosition.Right;
            }
        }
    }
}
