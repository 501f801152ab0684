/*
 * Port view model that carries a PortType, with FCEditorPortView registered in Splat's locator as
 * its view the first time the type is used. Setting PortType notifies bindings only when the value
 * differs.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Views;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Splat;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels
{
    public class FCEditorPortViewModel : PortViewModel
    {
        static FCEditorPortViewModel()
        {
            Locator.CurrentMutable.Register(() => new FCEditorPortView(), typeof(IViewFor<FCEditorPortViewModel>));
        }

        private PortType _portType;
        public PortType PortType
        {
            get => _portType;
            set => this.RaiseAndSetIfChanged(ref _portType, value);
        }


    }
}
