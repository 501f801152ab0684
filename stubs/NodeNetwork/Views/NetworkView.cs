// Stand-in for NodeNetwork (not served): the plainest view of a network: nodes on a canvas, connections as curves
// (right-click removes one), and a drag from a port to another port to connect an output to an input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DynamicData;
using NodeNetwork.ViewModels;
using ReactiveUI;

namespace NodeNetwork.Views
{
    /// <summary>
    /// The view of a network.
    /// </summary>
    public class NetworkView : UserControl, IViewFor<NetworkViewModel>
    {
        /// <summary>
        /// Shows a network's nodes on a canvas and draws each connection whose two ports are
        /// visible as a Bezier curve on a layer beneath them. Node views follow the view model's
        /// node list, and changes to nodes, positions, sizes or connections only schedule a single
        /// redraw at Loaded priority, which rebuilds every curve from the ports found in the visual
        /// tree. A left-button drag from one port to another asks the network to connect whichever
        /// of the two is the input to whichever is the output.
        /// </summary>
        private readonly Canvas _ConnectionLayer = new Canvas();
        private readonly Canvas _NodeLayer = new Canvas();
        private readonly Path _DragLine = new Path { Stroke = Brushes.Gray, StrokeThickness = 2, IsHitTestVisible = false };
        private readonly Dictionary<NodeViewModel, (FrameworkElement View, IDisposable Subscription)> _NodeViews = new Dictionary<NodeViewModel, (FrameworkElement, IDisposable)>();
        private CompositeDisposable _Subscriptions = new CompositeDisposable();
        private NetworkViewModel _ViewModel;
        private PortHost _DragSource;
        private bool _RedrawScheduled;

        public NetworkViewModel ViewModel
        {
            get => _ViewModel;
            set
            {
                _Subscriptions.Dispose();
                _Subscriptions = new CompositeDisposable();
                foreach (NodeViewModel node in _NodeViews.Keys.ToList())
                {
                    RemoveNodeView(node);
                }
                _ViewModel = value;
                if (value == null)
                {
                    return;
                }
                value.Nodes.Connect().OnItemAdded(AddNodeView).OnItemRemoved(RemoveNodeView).Subscribe().DisposeWith(_Subscriptions);
                value.Connections.Connect().Subscribe(_ => ScheduleRedraw()).DisposeWith(_Subscriptions);
            }
        }

        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NetworkViewModel)value; }

        public NetworkView()
        {
            Canvas overlay = new Canvas { IsHitTestVisible = false, Children = { _DragLine } };
            // The drawing area has a fixed size of 3000 by 2000 and can only be scrolled, whereas
            // the library's network view pans and zooms its canvas.
            Grid area = new Grid { Width = 3000, Height = 2000, Background = Brushes.White, Children = { _ConnectionLayer, _NodeLayer, overlay } };
            Content = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = area };

            _NodeLayer.PreviewMouseLeftButtonDown += (s, e) =>
            {
                PortHost port = ViewModelHost.FindAncestor<PortHost>(e.OriginalSource as DependencyObject);
                if (port?.Endpoint != null)
                {
                    _DragSource = port;
                    _NodeLayer.CaptureMouse();
                    e.Handled = true;
                }
            };
            _NodeLayer.MouseMove += (s, e) =>
            {
                if (_DragSource != null)
                {
                    _DragLine.Data = Curve(PortCentre(_DragSource), _DragSource.Endpoint.PortPosition, e.GetPosition(_NodeLayer), null);
                }
            };
            _NodeLayer.MouseLeftButtonUp += (s, e) =>
            {
                if (_DragSource == null)
                {
                    return;
                }
                PortHost target = ViewModelHost.FindAncestor<PortHost>(_NodeLayer.InputHitTest(e.GetPosition(_NodeLayer)) as DependencyObject);
                Endpoint source = _DragSource.Endpoint;
                _NodeLayer.ReleaseMouseCapture();
                if (target?.Endpoint != null)
                {
                    ViewModel?.TryConnect(source as NodeInputViewModel ?? target.Endpoint as NodeInputViewModel, source as NodeOutputViewModel ?? target.Endpoint as NodeOutputViewModel);
                }
            };
            _NodeLayer.LostMouseCapture += (s, e) =>
            {
                _DragSource = null;
                _DragLine.Data = null;
            };
            Loaded += (s, e) => ScheduleRedraw();
        }

        private void AddNodeView(NodeViewModel node)
        {
            FrameworkElement view = ViewLocator.Current.ResolveView(node) as FrameworkElement ?? new NodeView();
            ((IViewFor)view).ViewModel = node;
            IDisposable subscription = node.WhenAnyValue(vm => vm.Position).Subscribe(position =>
            {
                Canvas.SetLeft(view, position.X);
                Canvas.SetTop(view, position.Y);
                ScheduleRedraw();
            });
            view.SizeChanged += (s, e) => ScheduleRedraw();
            _NodeLayer.Children.Add(view);
            _NodeViews[node] = (view, subscription);
        }

        private void RemoveNodeView(NodeViewModel node)
        {
            if (_NodeViews.TryGetValue(node, out var entry))
            {
                entry.Subscription.Dispose();
                _NodeLayer.Children.Remove(entry.View);
                _NodeViews.Remove(node);
                ScheduleRedraw();
            }
        }

        private void ScheduleRedraw()
        {
            if (!_RedrawScheduled)
            {
                _RedrawScheduled = true;
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(Redraw));
            }
        }

        private void Redraw()
        {
            _RedrawScheduled = false;
            _ConnectionLayer.Children.Clear();
            if (ViewModel == null)
            {
                return;
            }
            Dictionary<Endpoint, PortHost> ports = new Dictionary<Endpoint, PortHost>();
            FindPorts(_NodeLayer, ports);
            foreach (ConnectionViewModel connection in ViewModel.Connections.Items)
            {
                if (ports.TryGetValue(connection.Output, out PortHost output) && ports.TryGetValue(connection.Input, out PortHost input))
                {
                    Path path = new Path
                    {
                        Stroke = Brushes.Black,
                        StrokeThickness = 2,
                        Data = Curve(PortCentre(output), connection.Output.PortPosition, PortCentre(input), connection.Input.PortPosition),
                        ToolTip = "Right-click removes the connection",
                    };
                    path.MouseRightButtonDown += (s, e) => ViewModel.Connections.Remove(connection);
                    _ConnectionLayer.Children.Add(path);
                }
            }
        }

        private static void FindPorts(DependencyObject parent, Dictionary<Endpoint, PortHost> ports)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is PortHost port && port.Endpoint != null && port.IsVisible)
                {
                    ports[port.Endpoint] = port;
                }
                FindPorts(child, ports);
            }
        }

        private Point PortCentre(PortHost port) => port.TranslatePoint(new Point(port.ActualWidth / 2, port.ActualHeight / 2), _NodeLayer);

        private static Geometry Curve(Point from, PortPosition fromSide, Point to, PortPosition? toSide)
        {
            double bend = Math.Max(40, Math.Abs(to.X - from.X) / 2);
            Point control1 = new Point(from.X + (fromSide == PortPosition.Right ? bend : -bend), from.Y);
            Point control2 = toSide == null ? to : new Point(to.X + (toSide == PortPosition.Right ? bend : -bend), to.Y);
            PathFigure figure = new PathFigure { StartPoint = from, Segments = { new BezierSegment(control1, control2, to, true) } };
            return new PathGeometry { Figures = { figure } };
        }
    }
}
