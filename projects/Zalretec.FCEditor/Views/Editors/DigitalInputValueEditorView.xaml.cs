/*
 * Shows a DigitalInputValueEditorViewModel as a combo box of input states. The selected index
 * equals the DigitalInputState value. ReactiveUI assigns the model through the untyped
 * IViewFor.ViewModel, which casts it into the typed dependency property.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Chooses the state of a digital input (the index is the DigitalInputState value).
    /// </summary>
    public partial class DigitalInputValueEditorView : UserControl, IViewFor<DigitalInputValueEditorViewModel>
    {
        #region ViewModel member

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(DigitalInputValueEditorViewModel),
            typeof(DigitalInputValueEditorView),
            new PropertyMetadata());

        public DigitalInputValueEditorViewModel ViewModel
        {
            get => (DigitalInputValueEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A null value passes through; a view model of any other type makes the cast throw
            // InvalidCastException.
            set => ViewModel = (DigitalInputValueEditorViewModel)value;
        }
        #endregion

        public DigitalInputValueEditorView()
        {
            InitializeComponent();

            // While the view is active, the combo box's SelectedIndex and the model's Value mirror
            // each other. Selecting item 1 stores the state whose numeric value is 1, so the item
            // order must match the enum. The binding is disposed through d on deactivation.
            this.WhenActivated(d =>
            {
                // Updates the view based on the input and vice versa.
                this.Bind(this.ViewModel, vm => vm.Value, v => v.StateComboBox.SelectedIndex)
                    .DisposeWith(d);
            });
        }
    }
}
