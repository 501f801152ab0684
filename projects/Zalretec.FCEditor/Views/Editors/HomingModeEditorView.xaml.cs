/*
 * WPF control that edits a homing-mode value held by its view model. The view model lives in a
 * dependency property, and the untyped IViewFor.ViewModel casts to and from it. While the control
 * is active, a ReactiveUI binding keeps Value equal to the selected index of HomingModeComboBox in
 * both directions.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Interaction logic for HomingModeEditorView.xaml
    /// </summary>
    public partial class HomingModeEditorView : UserControl, IViewFor<HomingModeEditorViewModel>
    {
        #region ViewModel member

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(HomingModeEditorViewModel),
            typeof(HomingModeEditorView),
            new PropertyMetadata());

        public HomingModeEditorViewModel ViewModel
        {
            get => (HomingModeEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A direct cast, so a view model of the wrong type throws InvalidCastException.
            set => ViewModel = (HomingModeEditorViewModel)value;
        }
        #endregion

        public HomingModeEditorView()
        {
            InitializeComponent();

            // Disposing through d ends the binding when the control deactivates.
            this.WhenActivated(d =>
            {
                // Updates the view based on the input and vice versa.
                this.Bind(this.ViewModel, vm => vm.Value, v => v.HomingModeComboBox.SelectedIndex)
                    .DisposeWith(d);
            });
        }
    }
}
