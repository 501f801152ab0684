using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Functions
{
    /// <summary>
    /// Funktionsnode, welcher die Position auf Null setzt.
    /// </summary>
    public class SetPositionToZeroNodeViewModel : FCEditorNodeViewModel
    {
        // Bezeichner der Ports.
        private const string FLOW_IN_IDENTIFIER = "FlowIn";
        /// <summary>
        /// The names are inverted relative to NodeNetwork's direction. "In" is an output that
        /// passes this node's statement upstream. "Out" is an input receiving the following
        /// statements.
        /// </summary>
        private const string FLOW_OUT_IDENTIFIER = "FlowOut";

        /// <summary>
        /// Eingangsport des Ablaufs.
        /// </summary>
        public ValueNodeOutputViewModel<IStatement> FlowIn { get; }

        /// <summary>
        /// Ausgangsport des Ablaufs.
        /// </summary>
        public ValueListNodeInputViewModel<IStatement> FlowOut { get; }

        /// <summary>
        /// Statischer Konstruktor, welcher nur beim erzeugen des ersten Objekts dieser Klasse aufgerufen wird.
        /// </summary>
        static SetPositionToZeroNodeViewModel()
        {
            // für diesen Nodetyp wird ein NodeView registriert.
            Locator.CurrentMutable.Register(() => new NodeView
            {
                // die Farbe für Funktionsnodes aus den Einstellungen wird verwendet.
                Background = new SolidColorBrush(Zalretec.KMManager.UI.WPF.FCEditor.Properties.Settings.Default.FunctionNodeColor)
            }, typeof(IViewFor<SetPositionToZeroNodeViewModel>));
        }

        /// <summary>
        /// Konstruktor der SetPositionToZeroNodeViewModel-Klasse.
        /// </summary>
        public SetPositionToZeroNodeViewModel()
        {
            // der Nodename.
            Name = "Set Zero Position";
            // standardmässig eingeklappt.
            IsCollapsed = true;

            // Der Ausgang des Ablaufs wird als Listeneingabe mit höchstens einer Verbindung erzeugt.
            FlowOut = new FCEditorListInputViewModel<IStatement>(FLOW_OUT_IDENTIFIER, Model.PortType.Impulse) { Name = "Out", MaxConnections = 1 };

            // die Listeneingabe wird zur Node hinzugefügt.
            Inputs.Add(FlowOut);

            // Instruktion, die später zurückgegeben wird.
            // es wird die SetPositionToZeroStatement-Instruktion verwendet.
            var instruction = new SetPositionToZeroStatement();

            // Änderungen am Ausgang werden erfasst.
            var observable = FlowOut.Values.Connect().Select(_ => Unit.Default).StartWith(Unit.Default);

            // bei jeder Änderung wird die Instruktion mit dem nachfolgenden Ablauf aktualisiert.
            FlowIn = new FCEditorOutputViewModel<IStatement>(FLOW_IN_IDENTIFIER, Model.PortType.Impulse)
            {
                Name = "In",
                Value = observable.Select(v => {
                    // StartWith makes this run once before any connection exists, so FlowIn has a
                    // value with an empty sequence from the start. After that, every change to
                    // FlowOut rebuilds the sequence from its current items.
                    instruction.Flow = new SequenceStatement(FlowOut.Values.Items);
                    // The same SetPositionToZeroStatement instance is returned each time. Earlier
                    // receivers see the updated Flow.
                    return instruction;
                })
            };

            // der Eingang wird zur Node hinzugefügt.
            Outputs.Add(FlowIn);
        }
    }
}
