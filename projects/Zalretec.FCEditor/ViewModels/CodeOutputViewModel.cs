/*
 * Compiles three statement trees, Sequence, Init and Error, into code text whenever each is
 * assigned, and gathers their compiler errors into one message. Each property feeds its own
 * reactive pipeline, which clears its own error slot and compiles with a fresh CompilerContext. It
 * then publishes the code through an ObservableAsPropertyHelper, or on a CompilerException stores
 * a message naming the open scopes and publishes an empty string. CompilerError is rebuilt from
 * all three slots, so one statement's failure stays visible while another recompiles.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using ReactiveUI;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;
using Zalretec.FCEditor.Models.Compiler.Error;

namespace Zalretec.FCEditor.ViewModels
{
    public class CodeOutputViewModel : ReactiveObject
    {
        private IStatement _Sequence;
        public IStatement Sequence
        {
            get => _Sequence;
            set => this.RaiseAndSetIfChanged(ref _Sequence, value);
        }

        private IStatement _Init;
        public IStatement Init
        {
            get => _Init;
            set => this.RaiseAndSetIfChanged(ref _Init, value);
        }

        private IStatement _Error;
        public IStatement Error
        {
            get => _Error;
            set => this.RaiseAndSetIfChanged(ref _Error, value);
        }

        /// <summary>
        /// One error slot per pipeline; an empty slot means that statement compiled, and
        /// UpdateCompilerError skips empty slots.
        /// </summary>
        private string _SequenceError = "";
        private string _InitError = "";
        private string _ErrorError = "";

        private string _CompilerError;
        public string CompilerError
        {
            get => _CompilerError;
            set => this.RaiseAndSetIfChanged(ref _CompilerError, value);
        }

        private readonly ObservableAsPropertyHelper<string> _SequenceCode;
        public string SequenceCode => _SequenceCode.Value;

        private readonly ObservableAsPropertyHelper<string> _InitCode;
        public string InitCode => _InitCode.Value;

        private readonly ObservableAsPropertyHelper<string> _ErrorCode;
        public string ErrorCode => _ErrorCode.Value;


        /// <summary>
        /// Stays 0.0.0 until a caller assigns a version.
        /// </summary>
        private Version _SequenceVersion = new Version(0, 0, 0);

        public Version SequenceVersion
        {
            get => _SequenceVersion;
            set => this.RaiseAndSetIfChanged(ref _SequenceVersion, value);
        }

        private string _SequenceDescription;

        public string SequenceDescription
        {
            get => _SequenceDescription;
            set => this.RaiseAndSetIfChanged(ref _SequenceDescription, value);
        }


        public CodeOutputViewModel()
        {
            // WhenAnyValue emits the current value when subscribed, and the initial null is
            // filtered out, so SequenceCode keeps its initial value until a statement is assigned.
            // Setting Sequence back to null leaves the last code and error in place. Assigning the
            // same instance again raises no change, so nothing recompiles.
            _SequenceCode = this.WhenAnyValue(vm => vm.Sequence)
                                  .Where(c => c != null)
                                  .Select(c =>
                                  {
                                      // Clears only this pipeline's slot before compiling, so a
                                      // message left by the previous statement disappears even
                                      // when the new one compiles.
                                      _SequenceError = "";
                                      UpdateCompilerError();
                                      // A fresh context for each compile keeps variable scopes
                                      // from an earlier run out of this one.
                                      CompilerContext context = new CompilerContext();
                                      try
                                      {
                                          return c.Compile(context);
                                      }
                                      catch (CompilerException ce)
                                      {
                                          // The scopes still on the context's stack when the
                                          // exception escaped show where compilation stopped.
                                          // Their identifiers are joined one per line, so scopes A
                                          // and B appear on two lines after "Problem is near:".
                                          string currentScope = string.Join("\n", context.VariablesScopesStack.Select(s => s.Identifier));
                                          _SequenceError = ce.Message + "\nProblem is near:\n" + currentScope;
                                          UpdateCompilerError();
                                          // Failed compilation publishes an empty string rather
                                          // than null, and the message is already in
                                          // CompilerError.
                                          return "";
                                      }
                                  })
                                  .ToProperty(this, vm => vm.SequenceCode);

            // Same pipeline as SequenceCode, writing to the Init slot and InitCode.
            _InitCode = this.WhenAnyValue(vm => vm.Init)
                                  .Where(c => c != null)
                                  .Select(c =>
                                  {
                                      _InitError = "";
                                      UpdateCompilerError();
                                      CompilerContext context = new CompilerContext();
                                      try
                                      {
                                          return c.Compile(context);
                                      }
                                      catch (CompilerException ce)
                                      {
                                          string currentScope = string.Join("\n", context.VariablesScopesStack.Select(s => s.Identifier));
                                          _InitError = ce.Message + "\nProblem is near:\n" + currentScope;
                                          UpdateCompilerError();
                                          return "";
                                      }
                                  })
                                  .ToProperty(this, vm => vm.InitCode);

            // Same pipeline again for Error, writing to the _ErrorError slot and ErrorCode.
            _ErrorCode = this.WhenAnyValue(vm => vm.Error)
                                  .Where(c => c != null)
                                  .Select(c =>
                                  {
                                      _ErrorError = "";
                                      UpdateCompilerError();
                                      CompilerContext context = new CompilerContext();
                                      try
                                      {
                                          return c.Compile(context);
                                      }
                                      catch (CompilerException ce)
                                      {
                                          string currentScope = string.Join("\n", context.VariablesScopesStack.Select(s => s.Identifier));
                                          _ErrorError = ce.Message + "\nProblem is near:\n" + currentScope;
                                          UpdateCompilerError();
                                          return "";
                                      }
                                  })
                                  .ToProperty(this, vm => vm.ErrorCode);
        }

        /// <summary>
        /// Joins the non-empty slots with newlines in Sequence, Init, Error order. If Sequence
        /// fails with "X", Init compiles and Error fails with "Y", the result is X and Y on two
        /// lines; with no failures it is the empty string.
        /// </summary>
        private void UpdateCompilerError()
        {
            CompilerError = string.Join("\n", new[] { _SequenceError, _InitError, _ErrorError }.Where(e => !string.IsNullOrEmpty(e)));
        }

    }
}
