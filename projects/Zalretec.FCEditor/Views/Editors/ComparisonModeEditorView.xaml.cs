/*
 * Shows a ComparisonModeEditorViewModel as a combo box whose selected index is the chosen
 * comparison. ReactiveUI assigns the model through the untyped IViewFor.ViewModel, which casts it
 * into the typed dependency property.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Chooses the comparison (the index is the CompareMode value).
    /// </summary>
    public partial class ComparisonModeEditorView : UserControl, IViewFor<ComparisonModeEditorViewModel>
    {
        #region ViewModel member

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(ComparisonModeEditorViewModel),
            typeof(ComparisonModeEditorView),
            new PropertyMetadata());

        public ComparisonModeEditorViewModel ViewModel
        {
            get => (ComparisonModeEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ComparisonModeEditorViewModel)value;
        }
        #endregion

        public ComparisonModeEditorView()
        {
            InitializeComponent();

            // While the view is active, Value and SelectedIndex follow each other both ways. The
            // items in the combo box must therefore stay in the same order as the CompareMode
            // values, or the wrong comparison is stored. The subscription ends through d on
            // deactivation.
            this.WhenActivated(d =>
            {
                // Updates the view based on the input and vice versa.
                this.Bind(this.ViewModel, vm => vm.Value, v => v.ModeComboBox.SelectedIndex)
                    .DisposeWith(d);
            });
        }
    }
}
