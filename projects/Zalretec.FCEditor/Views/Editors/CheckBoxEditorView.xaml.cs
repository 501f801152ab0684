/*
 * Shows a CheckBoxEditorViewModel as a check box. The model lives in the typed ViewModel
 * dependency property, and the untyped IViewFor.ViewModel casts into it. While the view is active,
 * a two-way binding keeps the model's Value and IsChecked in step.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// A check box.
    /// </summary>
    public partial class CheckBoxEditorView : UserControl, IViewFor<CheckBoxEditorViewModel>
    {
        #region ViewModel member

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(CheckBoxEditorViewModel),
            typeof(CheckBoxEditorView),
            new PropertyMetadata());

        public CheckBoxEditorViewModel ViewModel
        {
            get => (CheckBoxEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A null value passes through; a view model of any other type makes the cast throw
            // InvalidCastException.
            set => ViewModel = (CheckBoxEditorViewModel)value;
        }
        #endregion

        public CheckBoxEditorView()
        {
            InitializeComponent();

            // The binding is created on activation and disposed through d on deactivation, so a
            // view that leaves the visual tree stops updating and stops being updated.
            this.WhenActivated(d =>
            {
                // Updates the view based on the input and vice versa.
                this.Bind(this.ViewModel, vm => vm.Value, v => v.CheckBox.IsChecked)
                    .DisposeWith(d);
            });
        }
    }
}
