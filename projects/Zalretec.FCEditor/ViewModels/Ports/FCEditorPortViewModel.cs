/*
 * Regular port view model holding a PortType, with FCEditorPortView registered in Splat for
 * ReactiveUI to resolve when the port is drawn.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Views;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Splat;

namespace Zalretec.FCEditor.ViewModels.Ports
{
    public class FCEditorPortViewModel : PortViewModel
    {
        private PortType _portType;
        public PortType PortType
        {
            get { return _portType; }
            // Setting the same type again raises no change notification.
            set { this.RaiseAndSetIfChanged(ref _portType, value); }
        }

        static FCEditorPortViewModel()
        {
            Locator.CurrentMutable.Register(() => new FCEditorPortView(), typeof(ReactiveUI.IViewFor<FCEditorPortViewModel>));
        }
    }
}
