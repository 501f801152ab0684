/*
 * Builds a node whose single output turns the integer typed into its editor into a string literal
 * and re-emits whenever the editor value changes. The same editor is attached to the port for
 * display and serves as the value source. The static constructor registers the input-colored
 * NodeView with Splat.
 */
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Extensions;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Properties;
using Zalretec.FCEditor.ViewModels.Editors;
using Zalretec.FCEditor.ViewModels.Outputs;
using DynamicData;
using NodeNetwork.Toolkit.ValueNode;
using NodeNetwork.ViewModels;
using NodeNetwork.Views;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Linq;
using System.Windows.Media;

namespace Zalretec.FCEditor.ViewModels.Nodes.Inputs
{
    public class ConstantInputNodeViewModel : FCEditorNodeViewModel
    {
        private const string OUTPUT_IDENTIFIER = "Output";

        static ConstantInputNodeViewModel ( )
        {
            Locator.CurrentMutable.Register(() => new NodeView()
            { Background = new SolidColorBrush(Settings.Default.InputNodeColor) }, typeof(IViewFor<ConstantInputNodeViewModel>));
        }

        public ConstantInputNodeViewModel ( )
        {
            this.Name = "Constant";
            IsCollapsed = true;

            // OutputEditor is created by its property initializer, which runs before this
            // constructor body, so it is non-null here. The port is declared as a string port
            // though the editor holds an integer: an empty editor yields "0" through
            // GetValueOrDefault, and 42 yields "42".
            this.Output = new FCEditorOutputViewModel<ITypedExpression<string>>(OUTPUT_IDENTIFIER, PortType.String)
            {
                Name = "Out",
                Editor = this.OutputEditor,
                Value = this.OutputEditor.ValueChanged
                    .Select(v => new StringLiteral() { Value = v.GetValueOrDefault().ToString() })
            };
            Outputs.Add(Output);
        }

        public ValueNodeOutputViewModel<ITypedExpression<string>> Output { get; }

        public IntegerValueEditorViewModel OutputEditor { get; } = new IntegerValueEditorViewModel();
    }
}
