/*
 * Defines a value input whose port is an FCEditorInvisiblePortViewModel, so the port is drawn by
 * FCEditorInvisiblePortView. Unlike FCEditorInputViewModel it has no ID or identifier.
 * VariableReference inputs are placed on the right side.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.Views;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels
{
    public class FCEditorInvisibleInputViewModel<T> : ValueNodeInputViewModel<T>
    {
        static FCEditorInvisibleInputViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeInputView(), typeof(IViewFor<FCEditorInvisibleInputViewModel<T>>));
        }

        public FCEditorInvisibleInputViewModel(PortType type)
        {
            Port = new FCEditorInvisiblePortViewModel()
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
