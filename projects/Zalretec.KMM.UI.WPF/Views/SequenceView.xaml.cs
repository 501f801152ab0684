using System;
using System.Windows;
using System.Windows.Controls;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.UI.WPF.Models;
using Zalretec.KMM.UI.WPF.Models.Enumerations;
using Zalretec.KMM.UI.WPF.Properties;
using Zalretec.KMM.UI.WPF.ViewModels.PageViewModels;

namespace Zalretec.KMM.UI.WPF.Views
{
    /// <summary>
    /// Sequence page: C editor and flow-chart editor.
    /// </summary>
    public partial class SequenceView : UserControl
    {
        #region Fields

        private SequenceViewModel _ViewModel;

        #endregion Fields

        #region Constructors

        public SequenceView()
        {
            InitializeComponent();
            // The view model arrives through DataContext after construction, so the reload event
            // is rehooked whenever the DataContext changes.
            DataContextChanged += SequenceView_DataContextChanged;
        }

        #endregion Constructors

        #region Event handlers

        /// <summary>
        /// The flow-chart editor reloads its sequence when the view model asks for it (selected device changed).
        /// </summary>
        private void SequenceView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_ViewModel != null)
            {
                // Unhooking the old view model stops it from calling into this view, and from
                // holding a reference to it, once the DataContext moves on.
                _ViewModel.ReloadCurrentSequence_EventHandler -= ViewModel_ReloadCurrentSequence;
            }

            _ViewModel = e.NewValue as SequenceViewModel;

            if (_ViewModel != null)
            {
                _ViewModel.ReloadCurrentSequence_EventHandler += ViewModel_ReloadCurrentSequence;
            }
        }

        private void ViewModel_ReloadCurrentSequence(object sender, EventArgs e)
        {
            // Runs the reload on the view's dispatcher, whichever thread raised the event. Invoke
            // blocks that thread until the reload is done.
            Dispatcher.Invoke(() => FlowChartEditor.Reload());
        }

        /// <summary>
        /// Switches to the C editor, as the settings page does.
        /// </summary>
        private void SwitchToCEditor_Click(object sender, RoutedEventArgs e)
        {
            // Same two steps as ChangeSequenceEditorCommand: store the setting first, then notify
            // with the editor.
            Settings.Default.SelectedSequenceEditor = SequenceEditor.CEditor;
            Mediator.Notify(MediatorToken.SequenceEditorChanged, SequenceEditor.CEditor);
        }

        #endregion Event handlers
    }
}
