using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DynamicData;
using NodeNetwork.ViewModels;
using ReactiveUI;
using Zalretec.FCEditor.ViewModels;
using Zalretec.FCEditor.Views;

namespace Zalretec.FCEditor
{
    /// <summary>
    /// The flow-chart sequence editor: the network, the node palette, the code preview, the sequence version and
    /// description, and the New, Save, Save as, Load and Program buttons.
    /// </summary>
    public partial class EditorControl : UserControl
    {
        #region ProgramCommand member

        public static readonly DependencyProperty ProgramCommandProperty = DependencyProperty.Register(
            nameof(ProgramCommand),
            typeof(ICommand),
            typeof(EditorControl),
            new PropertyMetadata());

        /// <summary>
        /// Set by the host: run by the Program button with <see cref="MainViewModel.CurrentSequence"/> as parameter,
        /// while <see cref="MainViewModel.IsSequenceValid"/>.
        /// </summary>
        public ICommand ProgramCommand
        {
            get => (ICommand)GetValue(ProgramCommandProperty);
            set => SetValue(ProgramCommandProperty, value);
        }
        #endregion

        /// <summary>
        /// The editor's view model.
        /// </summary>
        public MainViewModel ViewModel { get; }

        static EditorControl()
        {
            // The static constructor makes this registration run once, before the first editor is
            // built.
            ReactiveWpfRegistrations.Register();
        }

        public EditorControl()
        {
            InitializeComponent();

            ViewModel = new MainViewModel();
            // The data context goes on the inner panel, not on this control, so bindings the host
            // sets on this control, such as ProgramCommand, still resolve against the host's
            // context.
            RootPanel.DataContext = ViewModel;
            Network.ViewModel = ViewModel.Network;
            NodesBox.ViewModel = ViewModel.NodeList;
            NodesBox.NodeChosen += (sender, paletteNode) =>
            {
                NodeViewModel node = ViewModel.NodeList.NodeFactories[paletteNode]();
                // New nodes stack at x 250 in steps of 40, wrapping every ten nodes; with 12 nodes
                // already present, y = 40 + 40 * 2 = 120.
                node.Position = new Point(250, 40 + 40 * (ViewModel.Network.Nodes.Count % 10));
                ViewModel.Network.Nodes.Add(node);
            };
        }

        /// <summary>
        /// Compiles the current chart again into a fresh <see cref="MainViewModel.CurrentSequence"/>; the host calls it
        /// when the selected device changes.
        /// </summary>
        public void Reload()
        {
            ViewModel.CodeOutput.RaisePropertyChanged(nameof(CodeOutputViewModel.SequenceCode));
        }
    }

    /// <summary>
    /// Shows a <see cref="Version"/> as text and reads it back.
    /// </summary>
    public class VersionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value?.ToString();

        /// <summary>
        /// Text that is null or not a valid version yields UnsetValue, so WPF leaves the bound
        /// version unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Version.TryParse(value as string, out Version version) ? version : DependencyProperty.UnsetValue;
    }
}
