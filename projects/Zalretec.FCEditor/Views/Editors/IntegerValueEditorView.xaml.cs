/*
 * WPF control for an integer value. Its TextBox text is two-way bound to the view model's Value
 * while active. A preview-input handler checks each keystroke against the text it would produce
 * and rejects input that is not a valid Int32, except a lone minus sign. An out-of-range number is
 * clamped to the Int32 limit instead.
 */
using Zalretec.FCEditor.ViewModels.Editors;
using ReactiveUI;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zalretec.FCEditor.Views.Editors
{
    /// <summary>
    /// Interaction logic for IntegerValueEditorView.xaml
    /// </summary>
    public partial class IntegerValueEditorView : UserControl, IViewFor<IntegerValueEditorViewModel>
    {
        #region ViewModel member

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            "ViewModel",
            typeof(IntegerValueEditorViewModel),
            typeof(IntegerValueEditorView),
            new PropertyMetadata());

        public IntegerValueEditorViewModel ViewModel
        {
            get => (IntegerValueEditorViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (IntegerValueEditorViewModel)value;
        }
        #endregion

        public IntegerValueEditorView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Passing the binding to d disposes it on deactivation, the same as DisposeWith.
                d(this.Bind(this.ViewModel, vm => vm.Value, v => v.TextBox.Text));
            });
        }

        private void IntegerValue_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string pattern = @"^(\(?\+?[0 - 9] *\)?)?[0-9_\- \(\)]*$";
            TextBox textBox = sender as TextBox;
            // Builds the text as it would read once the typed characters are inserted at the
            // caret, so the checks see the result rather than the keystroke.
            string textInput = textBox.Text.Insert(textBox.CaretIndex, e.Text);
            var match = System.Text.RegularExpressions.Regex.Match(textInput, pattern);

            if (match.Success)
            {
                // True when there is no leading minus, which picks the overflow limit:
                // "99999999999" clamps to 2147483647.
                var sign = !textInput.StartsWith("-");

                try
                {
                    Convert.ToInt32(textInput);
                }
                catch (FormatException) 
                {
                    // A lone "-" passes so a negative number can be started; other unparsable text
                    // such as "12-" is blocked.
                    e.Handled = textInput != "-";
                }
                catch(OverflowException)
                {
                    // Replaces the text with the limit and swallows the keystroke, so typing "1"
                    // after "2147483647" leaves "2147483647".
                    textBox.Text = sign ? Int32.MaxValue.ToString() : Int32.MinValue.ToString();
                    e.Handled = true;
                }
            }
            else
            {
                e.Handled = true;
            }
        }
    }
}
