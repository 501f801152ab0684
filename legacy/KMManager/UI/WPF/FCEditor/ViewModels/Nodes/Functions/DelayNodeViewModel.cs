using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Functions
{
    /// <summary>
    /// Funktionsnode, welcher eine Verzögerung in ms ausführt.
    /// </summary>
    public class DelayNodeViewModel : FCEditorNodeViewModel
    {
        // Bezeichner der Ports.
        private const string _FLOW_IN_IDENTIFIER = "FlowIn";
        /// <summary>
        /// The names are inverted relative to NodeNetwork's direction. The "In" port is an output
        /// that hands this node's statement to the preceding node. The "Out" port is an input that
        /// collects the statements that follow.
        /// </summary>
        private const string _FLOW_OUT_IDENTIFIER = "FlowOut";

        /// <summary>
        /// Value-Editor
        /// </summary>
        public IntegerValueEditorViewModel ValueEditor { get; }

        /// <summary>
        /// Eingangsport des Ablaufs.
        /// </summary>
        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        /// <summary>
        /// Ausgangsport des Ablaufs.
        /// </summary>
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        /// <summary>
        /// Intervall der Verzögerung in ms.
        /// </summary>
        public ValueNodeOutputViewModel<ITypedExpression<int>> IntervalMs { get; }

        /// <summary>
        /// Statischer Konstruktor, welcher nur beim erzeugen des ersten Objekts dieser Klasse aufgerufen wird.
        /// </summary>
        static DelayNodeViewModel()
        {
            // für diesen Nodetyp wird ein NodeView registriert.
            Locator.CurrentMutable.Register(() => new NodeView
            {
                // die Farbe für Funktionsnodes aus den Einstellungen wird verwendet.
                Background = new SolidColorBrush(Zalretec.KMManager.UI.WPF.FCEditor.Properties.Settings.Default.FunctionNodeColor)
            }, typeof(IViewFor<DelayNodeViewModel>));
        }

        /// <summary>
        /// Konstruktor der DelayNodeViewModel-Klasse.
        /// </summary>
        public DelayNodeViewModel()
        {
            // The editor must exist before IntervalMs is built, because that port's Editor and
            // Value both reference it. FlowIn in turn combines IntervalMs.Value, so this order
            // must stay.
            ValueEditor = new IntegerValueEditorViewModel();

            // der Nodename.
            Name = "Delay";
            // standardmässig eingeklappt.
            IsCollapsed = true;

            // Der Ausgang des Ablaufs wird als Listeneingabe mit höchstens einer Verbindung erzeugt.
            FlowOut = new FCEditorListInputViewModel<IStatement>(_FLOW_OUT_IDENTIFIER, Model.PortType.Impulse) { Name = "Out", MaxConnections = 1 };

            // die Listeneingabe wird zur Node hinzugefügt.
            Inputs.Add(FlowOut);

            // Das Intervallfeld wird mit dem Value-Editor erzeugt.
            IntervalMs = new FCEditorInvisibleOutputViewModel<ITypedExpression<int>>(
                Model.PortType.Value
            )
            {
                Name = "Interval [ms]",

                // der Value-Editor wird mitgegeben.
                Editor = ValueEditor,

                // der Wert des Editors wird als Integerliteral weitergegeben.
                Value = ValueEditor.ValueChanged.Select(v => new IntLiteral { Value = v ?? 0 })
            };

            // das Intervallfeld wird zur Node hinzugefügt.
            Outputs.Add(IntervalMs);

            // Instruktion, die später zurückgegeben wird.
            // es wird die DelayStatement-Instruktion verwendet
            var instruction = new DelayStatement();

            // Änderungen am Ausgang werden erfasst.
            var observable = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);

            // Zusammenführung des "IObservable<Unit>" zusammen mit CombineLatest.
            FlowIn = new FCEditorOutputViewModel<IStatement>(
                _FLOW_IN_IDENTIFIER,
                Model.PortType.Impulse
            )
            {
                Name = "In",
                Value = observable.CombineLatest(IntervalMs.Value, (flowChange, intervalMs) => (flowChange, intervalMs))
                    .Select(v =>
                    {
                        // CombineLatest emits only after IntervalMs.Value has produced a value.
                        // Each emission builds a new SequenceStatement from the current items, so
                        // it holds at most one statement, or none while nothing is connected.
                        instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
                        // An empty editor value is already turned into 0 above. This fallback
                        // covers a null expression too, so the interval is never null and defaults
                        // to zero.
                        instruction.Interval = v.intervalMs ?? new IntLiteral { Value = 0 };
                        // The same DelayStatement instance is returned on every change. Holders of
                        // an earlier emission therefore see the updated Flow and Interval.
                        return instruction;
                    })
            };

            // der Eingang wird zur Node hinzugefügt.
            Outputs.Add(FlowIn);
        }
    }
}
