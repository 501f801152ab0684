/*
 * Builds a collapsed node that gathers five integer values, each from its own editor behind a
 * hidden output, and combines them into one string literal on a visible output. Each editor's
 * ValueChanged feeds its hidden output, and the five hidden outputs' Value streams are joined with
 * CombineLatest, so the string follows whichever editor changed last. The hidden outputs must be
 * built before Output, since Output's stream reads their Value properties.
 */
using Zalretec.KMManager.Model;
using Zalretec.KMManager.UI.WPF.FCEditor.Models;
using Zalretec.KMManager.UI.WPF.FCEditor.Models.Compiler;
using Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Editors;
using DynamicData;
using DynamicData.Binding;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zalretec.KMManager.UI.WPF.FCEditor.ViewModels.Nodes.Inputs
{
    public class DigitalInputsNodeViewModel : FCEditorNodeViewModel
    {
        private const string OUTPUT_IDENTIFIER = "Output";

        /// <summary>
        /// Each editor is paired with the DigNode below it; the editor supplies the value and the
        /// node exposes it as an observable int.
        /// </summary>
        public DigitalInputValueEditorViewModel ZeroEditor { get; } = new DigitalInputValueEditorViewModel();
        public ValueNodeOutputViewModel<int> ZeroDigNode { get; }

        public DigitalInputValueEditorViewModel FirstEditor { get; } = new DigitalInputValueEditorViewModel();
        public ValueNodeOutputViewModel<int> FirstDigNode { get; }

        public DigitalInputValueEditorViewModel SecondEditor { get; } = new DigitalInputValueEditorViewModel();
        public ValueNodeOutputViewModel<int> SecondDigNode { get; }

        public DigitalInputValueEditorViewModel ThirdEditor { get; } = new DigitalInputValueEditorViewModel();
        public ValueNodeOutputViewModel<int> ThirdDigNode { get; }

        public DigitalInputValueEditorViewModel FourthEditor { get; } = new DigitalInputValueEditorViewModel();
        public ValueNodeOutputViewModel<int> FourthDigNode { get; }


        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }
        static DigitalInputsNodeViewModel()
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            {
                Background = new SolidColorBrush(Zalretec.KMManager.UI.WPF.FCEditor.Properties.Settings.Default.InputNodeColor)
            }, typeof(IViewFor<DigitalInputsNodeViewModel>));
        }

        public DigitalInputsNodeViewModel()
        {
            Name = "Digital Inputs";

            IsCollapsed = true;

            // A null editor value is reported as 0, so each hidden output emits a plain int.
            ZeroDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.AutoInt)
            {
                Name = "DI 0",
                Editor = ZeroEditor,
                Value = ZeroEditor.ValueChanged.Select(v => v ?? 0)
            };

            Outputs.Add(ZeroDigNode);

            FirstDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.AutoInt)
            {
                Name = "DI 1",
                Editor = FirstEditor,
                Value = FirstEditor.ValueChanged.Select(v => v ?? 0)
            };

            Outputs.Add(FirstDigNode);

            SecondDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.AutoInt)
            {
                Name = "DI 2",
                Editor = SecondEditor,
                Value = SecondEditor.ValueChanged.Select(v => v ?? 0)
            };

            Outputs.Add(SecondDigNode);

            ThirdDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.AutoInt)
            {
                Name = "DI 3",
                Editor = ThirdEditor,
                Value = ThirdEditor.ValueChanged.Select(v => v ?? 0)
            };

            Outputs.Add(ThirdDigNode);

            FourthDigNode = new FCEditorInvisibleOutputViewModel<int>(PortType.AutoInt)
            {
                Name = "DI 4",
                Editor = FourthEditor,
                Value = FourthEditor.ValueChanged.Select(v => v ?? 0)
            };

            Outputs.Add(FourthDigNode);

            // Must stay after the five hidden outputs are assigned; reading ZeroDigNode.Value any
            // earlier would dereference a null property.
            Output = new FCEditorOutputViewModel<ITypedExpression<string>>(OUTPUT_IDENTIFIER, PortType.FC)
            {
                Name = "Out",
                Value = ZeroDigNode.Value.CombineLatest(FirstDigNode.Value, SecondDigNode.Value, ThirdDigNode.Value, FourthDigNode.Value,
                (zero, first, second, third, fourth) => (zero, first, second, third, fourth))
                .Select(v => new StringLiteral() { Value = "DI(" + v.zero + "," + v.first + "," + v.second + "," + v.third + "," + v.fourth + ")" })
            };

            // Added last, after the five hidden outputs, so it comes after them in Outputs.
            Outputs.Add(Output);

        }

    }
}
