/*
 * Port view model that carries a PortType, registered so ReactiveUI's view locator builds an
 * FCEditorInvisiblePortView for it. PortType raises a change notification only when the value
 * actually differs.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels
{
    public class FCEditorInvisiblePortViewModel : PortViewModel
    {
        static FCEditorInvisiblePortViewModel()
        {
            Locator.CurrentMutable.Register(() => new FCEditorInvisiblePortView(), typeof(IViewFor<FCEditorInvisiblePortViewModel>));
        }

        private PortType _portType;
        public PortType PortType
        {
            get => _portType;
            set => this.RaiseAndSetIfChanged(ref _portType, value);
        }


    }
}
