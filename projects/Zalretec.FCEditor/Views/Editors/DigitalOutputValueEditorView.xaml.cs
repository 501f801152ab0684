/*
 * WPF control that edits a view model's Value with a combo box. The view model is stored in a
 * dependency property, and the untyped IViewFor.ViewModel casts to and from it. On activation,
 * ReactiveUI ties Value to the box's selected index in both directions, so the item's position in
 * the list is the stored value.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Interaction logic for DigitalOutputValueEditorView.xaml
    /// </summary>
    public partial class DigitalOutputValueEditorView : UserControl, IViewFor<DigitalOutputValueEditorViewModel>
    {
        #region ViewModel member

        /// <summary>
        /// Registered with empty metadata, so it defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(DigitalOutputValueEditorViewModel),
            typeof(DigitalOutputValueEditorView),
            new PropertyMetadata());

        public DigitalOutputValueEditorViewModel ViewModel
        {
            get => (DigitalOutputValueEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A direct cast, so assigning an object of another type throws instead of storing
            // null.
            set => ViewModel = (DigitalOutputValueEditorViewModel)value;
        }
        #endregion

        public DigitalOutputValueEditorView()
        {
            InitializeComponent();


            // The binding is made on each activation and disposed through d on deactivation, so it
            // never outlives the visible control.
            this.WhenActivated(d =>
            {
                // Updates the view based on the input and vice versa.
                this.Bind(this.ViewModel, vm => vm.Value, v => v.outputComboBox.SelectedIndex)
                    .DisposeWith(d);
            });
        }
    }
}
