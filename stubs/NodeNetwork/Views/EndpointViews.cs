// Stand-in for NodeNetwork (not served): the plainest views of a node's inputs and outputs (port, name, editor).
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DynamicData;
using NodeNetwork.ViewModels;
using ReactiveUI;

namespace NodeNetwork.Views
{
    /// <summary>
    /// One row of a node: the port on the endpoint's side, its name and its editor (an input's editor only while it is not connected).
    /// </summary>
    public abstract class EndpointView : UserControl
    {
        private readonly TextBlock _NameText = new TextBlock { Margin = new Thickness(4, 0, 4, 0) };
        private readonly ViewModelHost _EditorHost = new ViewModelHost { Margin = new Thickness(4, 0, 4, 0) };
        private readonly DockPanel _Row = new DockPanel { Margin = new Thickness(0, 2, 0, 2) };
        private CompositeDisposable _Subscriptions = new CompositeDisposable();

        internal PortHost PortHost { get; } = new PortHost { VerticalAlignment = VerticalAlignment.Center };

        protected EndpointView()
        {
            _Row.Children.Add(PortHost);
            _Row.Children.Add(new StackPanel { Children = { _NameText, _EditorHost } });
            Content = _Row;
        }

        protected void SetEndpoint(Endpoint endpoint)
        {
            _Subscriptions.Dispose();
            _Subscriptions = new CompositeDisposable();
            PortHost.Endpoint = endpoint;
            if (endpoint == null)
            {
                return;
            }
            endpoint.WhenAnyValue(e => e.Name).Subscribe(name => _NameText.Text = name).DisposeWith(_Subscriptions);
            endpoint.WhenAnyValue(e => e.Port).Subscribe(port => PortHost.ViewModel = port).DisposeWith(_Subscriptions);
            endpoint.WhenAnyValue(e => e.Editor).Subscribe(editor => _EditorHost.ViewModel = editor).DisposeWith(_Subscriptions);
            endpoint.WhenAnyValue(e => e.PortPosition).Subscribe(position =>
            {
                DockPanel.SetDock(PortHost, position == PortPosition.Left ? Dock.Left : Dock.Right);
                _NameText.TextAlignment = position == PortPosition.Left ? TextAlignment.Left : TextAlignment.Right;
            }).DisposeWith(_Subscriptions);
            if (endpoint is NodeInputViewModel)
            {
                // The editor is hidden whenever the input has a connection, unlike NodeNetwork,
                // where this follows the input's HideEditorIfConnected setting.
                endpoint.Connections.CountChanged.StartWith(endpoint.Connections.Count)
                    .Subscribe(count => _EditorHost.Visibility = count > 0 ? Visibility.Collapsed : Visibility.Visible)
                    .DisposeWith(_Subscriptions);
            }
        }
    }

    /// <summary>
    /// The view of a node input.
    /// </summary>
    public class NodeInputView : EndpointView, IViewFor<NodeInputViewModel>
    {
        private NodeInputViewModel _ViewModel;

        /// <summary>
        /// Here ViewModel is a plain property, unlike NodeNetwork's endpoint views, where it is a
        /// dependency property that bindings and styles can also set.
        /// </summary>
        public NodeInputViewModel ViewModel
        {
            get => _ViewModel;
            set
            {
                _ViewModel = value;
                SetEndpoint(value);
            }
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NodeInputViewModel)value; }
    }

    /// <summary>
    /// The view of a node output.
    /// </summary>
    public class NodeOutputView : EndpointView, IViewFor<NodeOutputViewModel>
    {
        private NodeOutputViewModel _ViewModel;

        public NodeOutputViewModel ViewModel
        {
            get => _ViewModel;
            set
            {
                _ViewModel = value;
                SetEndpoint(value);
            }
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NodeOutputViewModel)value; }
    }
}
