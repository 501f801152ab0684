// Stand-in for NodeNetwork (not served): endpoints that carry values, written from the flow-chart editor's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using NodeNetwork.ViewModels;
using ReactiveUI;

namespace NodeNetwork.Toolkit.ValueNode
{
    /// <summary>
    /// How a value input treats invalid values (accepted, not acted on: the stand-in propagates every value).
    /// </summary>
    public enum ValidationAction
    {
        WaitForValid,
        DontPropagate
    }

    /// <summary>
    /// An editor of a value shown in an endpoint.
    /// </summary>
    public class ValueEditorViewModel<T> : NodeEndpointEditorViewModel
    {
        private T _Value;

        public T Value { get => _Value; set => this.RaiseAndSetIfChanged(ref _Value, value); }

        /// <summary>
        /// The current value, then every change.
        /// </summary>
        public IObservable<T> ValueChanged { get; }

        public ValueEditorViewModel()
        {
            ValueChanged = this.WhenAnyValue(vm => vm.Value);
        }
    }

    /// <summary>
    /// An output whose <see cref="Value"/> stream the connected inputs follow.
    /// </summary>
    public class ValueNodeOutputViewModel<T> : NodeOutputViewModel
    {
        private IObservable<T> _Value;
        private T _CurrentValue;

        public IObservable<T> Value { get => _Value; set => this.RaiseAndSetIfChanged(ref _Value, value); }

        /// <summary>
        /// The latest value of <see cref="Value"/>.
        /// </summary>
        public T CurrentValue { get => _CurrentValue; private set => this.RaiseAndSetIfChanged(ref _CurrentValue, value); }

        internal override Type ValueType => typeof(T);

        /// <summary>
        /// The values of the current <see cref="Value"/> stream.
        /// </summary>
        internal IObservable<T> Values => this.WhenAnyValue(vm => vm.Value).Where(v => v != null).Switch();

        public ValueNodeOutputViewModel()
        {
            Values.Subscribe(v => CurrentValue = v);
        }
    }

    /// <summary>
    /// An input that follows the value of its connected output, or of its editor when not connected.
    /// </summary>
    public class ValueNodeInputViewModel<T> : NodeInputViewModel
    {
        /// <summary>
        /// The input's value, then every change (default when neither connected nor edited).
        /// </summary>
        public IObservable<T> ValueChanged { get; }

        internal override Type ValueType => typeof(T);

        public ValueNodeInputViewModel(ValidationAction connectionChangedValidationAction, ValidationAction connectedValueChangedValidationAction)
        {
            ValueChanged = Connections.Connect().Select(_ => Unit.Default).StartWith(Unit.Default)
                .CombineLatest(this.WhenAnyValue(vm => vm.Editor), (_, editor) => editor)
                .Select(editor => Connections.Items.Select(c => c.Output).OfType<ValueNodeOutputViewModel<T>>().FirstOrDefault()?.Values
                    ?? (editor as ValueEditorViewModel<T>)?.ValueChanged
                    ?? Observable.Return(default(T)))
                .Switch();
        }
    }

    /// <summary>
    /// An input that collects the values of all its connected outputs.
    /// </summary>
    public class ValueListNodeInputViewModel<T> : NodeInputViewModel
    {
        private readonly SourceList<T> _Values = new SourceList<T>();

        /// <summary>
        /// The current values of the connected outputs; changes whenever a connection or one of those values changes.
        /// </summary>
        public IObservableList<T> Values { get; }

        internal override Type ValueType => typeof(T);

        public ValueListNodeInputViewModel()
        {
            MaxConnections = int.MaxValue;
            Values = _Values.AsObservableList();
            Connections.Connect().Select(_ => Unit.Default).StartWith(Unit.Default)
                .Select(_ => Connections.Items.Select(c => c.Output).OfType<ValueNodeOutputViewModel<T>>().Select(output => output.Values).ToList())
                .Select(streams => streams.Count == 0 ? Observable.Return<IList<T>>(new T[0]) : streams.CombineLatest())
                .Switch()
                .Subscribe(values => _Values.Edit(list =>
                {
                    list.Clear();
                    list.AddRange(values);
                }));
        }
    }
}
