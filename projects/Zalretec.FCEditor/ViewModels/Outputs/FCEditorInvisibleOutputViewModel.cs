/*
 * Defines a value output whose port is an FCEditorInvisiblePortViewModel and which, unlike
 * FCEditorOutputViewModel, has no ID or identifier. Its static constructor maps it to
 * NodeOutputView once per type argument. Outputs of PortType.Execution are placed on the left
 * side.
 */
using Splat;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.ViewModels.Ports;
using Zalretec.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;

namespace Zalretec.FCEditor.ViewModels.Outputs
{
    public class FCEditorInvisibleOutputViewModel<T> : ValueNodeOutputViewModel<T>
    {
        static FCEditorInvisibleOutputViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeOutputView(), typeof(IViewFor<FCEditorInvisibleOutputViewModel<T>>));
        }

        public FCEditorInvisibleOutputViewModel(PortType type)
        {
            Port = new FCEditorInvisiblePortViewModel()
            {
                PortType = type
            };
            if (type == PortType.Execution)
            {
                PortPosition = PortPosition.Left;
            }
        }
    }
}
