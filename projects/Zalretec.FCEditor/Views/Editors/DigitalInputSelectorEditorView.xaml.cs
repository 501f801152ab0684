/*
 * Shows a DigitalInputSelectorEditorViewModel as a combo box of inputs. The index of the selected
 * item is the input number. The typed ViewModel dependency property holds the model that
 * ReactiveUI assigns through the untyped IViewFor.ViewModel.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Chooses a digital input (the index is the input number).
    /// </summary>
    public partial class DigitalInputSelectorEditorView : UserControl, IViewFor<DigitalInputSelectorEditorViewModel>
    {
        #region ViewModel member

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(DigitalInputSelectorEditorViewModel),
            typeof(DigitalInputSelectorEditorView),
            new PropertyMetadata());

        public DigitalInputSelectorEditorViewModel ViewModel
        {
            get => (DigitalInputSelectorEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A null value passes through; a view model of any other type makes the cast throw
            // InvalidCastException.
            set => ViewModel = (DigitalInputSelectorEditorViewModel)value;
        }
        #endregion

        public DigitalInputSelectorEditorView()
        {
            InitializeComponent();

            // Two-way while active: choosing the third item stores 2, and a model Value of 2
            // selects the third item. Inserting or reordering items therefore shifts every stored
            // input number. The binding is disposed through d on deactivation.
            this.WhenActivated(d =>
            {
                // Updates the view based on the input and vice versa.
                this.Bind(this.ViewModel, vm => vm.Value, v => v.InputComboBox.SelectedIndex)
                    .DisposeWith(d);
            });
        }
    }
}
