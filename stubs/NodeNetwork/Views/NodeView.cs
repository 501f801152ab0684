// Stand-in for NodeNetwork (not served): the plainest view of a node: a header (collapse, name, remove) that drags the node,
// then its endpoints; a collapsed node shows only its connected endpoints.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DynamicData;
using NodeNetwork.ViewModels;
using ReactiveUI;

namespace NodeNetwork.Views
{
    /// <summary>
    /// The view of a node; <see cref="Control.Background"/> and <see cref="Control.Foreground"/> colour it.
    /// </summary>
    public class NodeView : UserControl, IViewFor<NodeViewModel>
    {
        /// <summary>
        /// Shows a node as a bordered box whose header holds a collapse toggle, the name, and a
        /// remove button that is visible only while the node can be removed by the user, with one
        /// view per input and then one per output below it. Dragging the header sets the node's
        /// Position, with both coordinates kept at zero or above on the parent canvas. The endpoint
        /// views are rebuilt on every change to the inputs or outputs, and while the node is
        /// collapsed only endpoints that have connections stay visible.
        /// </summary>
        private readonly TextBlock _NameText = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(4, 2, 4, 2) };
        private readonly Button _CollapseButton = new Button { Width = 18, Margin = new Thickness(2) };
        private readonly Button _RemoveButton = new Button { Content = "x", Width = 18, Margin = new Thickness(2) };
        private readonly StackPanel _Endpoints = new StackPanel { Margin = new Thickness(0, 0, 0, 4) };
        private readonly List<(EndpointView View, Endpoint Endpoint)> _EndpointViews = new List<(EndpointView, Endpoint)>();
        private CompositeDisposable _Subscriptions = new CompositeDisposable();
        private CompositeDisposable _EndpointSubscriptions = new CompositeDisposable();
        private NodeViewModel _ViewModel;
        private Point? _DragOffset;

        public NodeViewModel ViewModel
        {
            get => _ViewModel;
            set
            {
                _Subscriptions.Dispose();
                _Subscriptions = new CompositeDisposable();
                _ViewModel = value;
                if (value == null)
                {
                    return;
                }
                value.WhenAnyValue(vm => vm.Name).Subscribe(name => _NameText.Text = name).DisposeWith(_Subscriptions);
                value.WhenAnyValue(vm => vm.CanBeRemovedByUser).Subscribe(removable => _RemoveButton.Visibility = removable ? Visibility.Visible : Visibility.Collapsed).DisposeWith(_Subscriptions);
                value.WhenAnyValue(vm => vm.IsCollapsed).Subscribe(collapsed =>
                {
                    _CollapseButton.Content = collapsed ? "+" : "-";
                    UpdateEndpointVisibility();
                }).DisposeWith(_Subscriptions);
                value.Inputs.Connect().Select(_ => Unit.Default).Merge(value.Outputs.Connect().Select(_ => Unit.Default)).StartWith(Unit.Default)
                    .Subscribe(_ => CreateEndpointViews()).DisposeWith(_Subscriptions);
            }
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NodeViewModel)value; }

        public NodeView()
        {
            Background = Brushes.LightGray;
            BorderBrush = Brushes.Black;
            BorderThickness = new Thickness(1);
            MinWidth = 120;

            DockPanel header = new DockPanel { Background = Brushes.Transparent, Cursor = Cursors.SizeAll };
            DockPanel.SetDock(_CollapseButton, Dock.Left);
            DockPanel.SetDock(_RemoveButton, Dock.Right);
            header.Children.Add(_CollapseButton);
            header.Children.Add(_RemoveButton);
            header.Children.Add(_NameText);
            Content = new StackPanel { Children = { header, _Endpoints } };

            _CollapseButton.Click += (s, e) => ViewModel.IsCollapsed = !ViewModel.IsCollapsed;
            _RemoveButton.Click += (s, e) => ViewModel.Parent?.Nodes.Remove(ViewModel);

            header.MouseLeftButtonDown += (s, e) =>
            {
                _DragOffset = e.GetPosition(this);
                header.CaptureMouse();
                e.Handled = true;
            };
            header.MouseMove += (s, e) =>
            {
                if (_DragOffset is Point offset && Parent is Canvas canvas && ViewModel != null)
                {
                    Point mouse = e.GetPosition(canvas);
                    ViewModel.Position = new Point(Math.Max(0, mouse.X - offset.X), Math.Max(0, mouse.Y - offset.Y));
                }
            };
            header.MouseLeftButtonUp += (s, e) =>
            {
                _DragOffset = null;
                header.ReleaseMouseCapture();
            };
        }

        private void CreateEndpointViews()
        {
            _EndpointSubscriptions.Dispose();
            _EndpointSubscriptions = new CompositeDisposable();
            _Endpoints.Children.Clear();
            _EndpointViews.Clear();
            IEnumerable<Endpoint> endpoints = ViewModel.Inputs.Items.Cast<Endpoint>().Concat(ViewModel.Outputs.Items);
            foreach (Endpoint endpoint in endpoints)
            {
                EndpointView view = ViewLocator.Current.ResolveView(endpoint) as EndpointView
                    ?? (endpoint is NodeInputViewModel ? new NodeInputView() : (EndpointView)new NodeOutputView());
                ((IViewFor)view).ViewModel = endpoint;
                _Endpoints.Children.Add(view);
                _EndpointViews.Add((view, endpoint));
                endpoint.Connections.CountChanged.Subscribe(_ => UpdateEndpointVisibility()).DisposeWith(_EndpointSubscriptions);
            }
            UpdateEndpointVisibility();
        }

        private void UpdateEndpointVisibility()
        {
            foreach ((EndpointView view, Endpoint endpoint) in _EndpointViews)
            {
                view.Visibility = ViewModel.IsCollapsed && endpoint.Connections.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
