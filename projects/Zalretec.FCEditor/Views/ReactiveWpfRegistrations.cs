// Stand-in for ReactiveUI.WPF (not served): the registrations that package makes and that the editor's views need on WPF:
// activation of FrameworkElements (WhenActivated), change notification of dependency properties (Bind to TextBox.Text,
// ComboBox.SelectedIndex, IViewFor.ViewModel) and the dispatcher as main thread scheduler.
using System;
using System.ComponentModel;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using ReactiveUI;
using Splat;

namespace Zalretec.FCEditor.Views
{
    /// <summary>
    /// Registers with ReactiveUI what its WPF package would; called by <see cref="EditorControl"/> before its first view.
    /// </summary>
    public static class ReactiveWpfRegistrations
    {
        private static bool _IsRegistered;

        /// <summary>
        /// Registers once; call on the UI thread.
        /// </summary>
        public static void Register()
        {
            // Repeated calls return here, so each registration is added only once per process.
            if (_IsRegistered)
            {
                return;
            }
            _IsRegistered = true;
            // DispatcherScheduler.Current takes the dispatcher of the calling thread, which is why
            // this must run on the UI thread.
            RxApp.MainThreadScheduler = DispatcherScheduler.Current;
            Locator.CurrentMutable.Register(() => new FrameworkElementActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            Locator.CurrentMutable.Register(() => new DependencyObjectObservableForProperty(), typeof(ICreatesObservableForProperty));
        }

        /// <summary>
        /// A FrameworkElement is active while it is loaded.
        /// </summary>
        private class FrameworkElementActivationForViewFetcher : IActivationForViewFetcher
        {
            /// <summary>
            /// Affinity 10 for any FrameworkElement; 0 leaves other views to other fetchers.
            /// </summary>
            public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

            public IObservable<bool> GetActivationForView(IActivatableView view)
            {
                FrameworkElement element = (FrameworkElement)view;
                IObservable<bool> loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
                IObservable<bool> unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
                // StartWith makes an already loaded element count as active at once;
                // DistinctUntilChanged drops repeated Loaded or Unloaded events that report the
                // same state.
                return loaded.Merge(unloaded).StartWith(element.IsLoaded).DistinctUntilChanged();
            }
        }

        /// <summary>
        /// Notifies the changes of a dependency property (found as the static field <c>NameProperty</c>).
        /// </summary>
        private class DependencyObjectObservableForProperty : ICreatesObservableForProperty
        {
            /// <summary>
            /// Affinity 4 only when the type exposes a matching DependencyProperty field; otherwise
            /// other property observers take over.
            /// </summary>
            public int GetAffinityForObject(Type type, string propertyName, bool beforeChanged = false)
                => typeof(DependencyObject).IsAssignableFrom(type) && FindProperty(type, propertyName) != null ? 4 : 0;

            /// <summary>
            /// beforeChanged is ignored: notices only come after the change, and each carries the
            /// default value rather than the new one.
            /// </summary>
            public IObservable<IObservedChange<object, object>> GetNotificationForProperty(object sender, System.Linq.Expressions.Expression expression, string propertyName, bool beforeChanged = false, bool suppressWarnings = false)
            {
                DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(FindProperty(sender.GetType(), propertyName), sender.GetType());
                return Observable.Create<IObservedChange<object, object>>(observer =>
                {
                    EventHandler handler = (s, e) => observer.OnNext(new ObservedChange<object, object>(sender, expression, default));
                    descriptor.AddValueChanged(sender, handler);
                    // The descriptor keeps the handler until it is removed, so disposing the
                    // subscription must remove it.
                    return () => descriptor.RemoveValueChanged(sender, handler);
                });
            }

            /// <summary>
            /// FlattenHierarchy also finds fields on a base class, e.g. SelectedIndexProperty on
            /// Selector for ComboBox.SelectedIndex.
            /// </summary>
            private static DependencyProperty FindProperty(Type type, string propertyName)
                => type.GetField(propertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as DependencyProperty;
        }
    }
}
