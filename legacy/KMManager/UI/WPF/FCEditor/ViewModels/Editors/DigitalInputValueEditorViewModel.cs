/*
 * Nullable int editor for a digital input value, with its view registered in Splat by the static
 * constructor, which runs once per type.
 */
using Zalretec.KMManager.UI.WPF.FCEditor.Views.Editors;
using NodeNetwork.Toolkit.ValueNode;
using Splat;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors
{
    public class DigitalInputValueEditorViewModel : ValueEditorViewModel<int?>, IIntEditor
    {
        static DigitalInputValueEditorViewModel()
        {
            Locator.CurrentMutable.Register(() => new DigitalInputValueEditorView(), typeof(ReactiveUI.IViewFor<DigitalInputValueEditorViewModel>));
        }

        /// <summary>
        /// Leaves Value at its default, null, until SetValue is called.
        /// </summary>
        public DigitalInputValueEditorViewModel() : base()
        {
        }

        public void SetValue(int value)
        {
            Value = value;
        }
    }
}
