using Splat;
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels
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
            if (type == PortType.VariableReference)
            {
                PortPosition = PortPosition.Left;
            }
        }
    }
}
