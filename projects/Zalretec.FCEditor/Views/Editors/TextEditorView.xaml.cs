/*
 * WPF control that edits a text value. Its view model lives in a dependency property, and the
 * untyped IViewFor.ViewModel casts to that type. While the control is active, the view model's
 * Value and the TextBox text are bound both ways. The binding is released when the control
 * deactivates.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Interaction logic for TextEditorView.xaml
    /// </summary>
    public partial class TextEditorView : UserControl, IViewFor<TextEditorViewModel>
    {
        #region ViewModel member

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(TextEditorViewModel),
            typeof(TextEditorView),
            new PropertyMetadata());

        public TextEditorViewModel ViewModel
        {
            get => (TextEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A direct cast, so a view model of another type throws.
            set => ViewModel = (TextEditorViewModel)value;
        }
        #endregion

        public TextEditorView()
        {
            InitializeComponent();
            
            this.WhenActivated(d => 
            {
                // The disposable handed to d ends the binding on deactivation.
                d(this.Bind(this.ViewModel, vm => vm.Value, v => v.TextBox.Text));
            });
        }
    }
}
