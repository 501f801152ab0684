/*
 * Builds flow charts from statement objects, compiles them to FreeControl text with
 * IStatement.Compile, then to C with Sequencer.CompileSequence, and checks the text, the C step
 * chain and the errors for wrong input. Each node's Flow holds the statement that follows, so a
 * chart is a nested chain that ends in ExitStatement or ReDoStatement. Compile gives each part its
 * own CompilerContext and passes initialization, sequence and null as the three parts. The last
 * test uses CodeOutputViewModel, whose sequence error must survive a later Init assignment.
 */
using System;
using Xunit;
using Zalretec.FCEditor.Interfaces;
using Zalretec.FCEditor.Models.Compiler;
using Zalretec.FCEditor.Models.Literals;
using Zalretec.FCEditor.Models.Sequencer;
using Zalretec.FCEditor.Models.Statements;
using Zalretec.FCEditor.ViewModels;

namespace Zalretec.KMM.Tests
{
    /// <summary>
    /// A flow chart as its nodes build it (statements of literals, each node's "Out" a sequence statement)
    /// → FreeControl text → Sequencer → C. The node view models need WPF brushes, which Mono lacks.
    /// </summary>
    public class FlowChartTests
    {
        private static SequenceStatement Flow(params IStatement[] statements) => new SequenceStatement(statements);

        private static IntLiteral Int(int value) => new IntLiteral { Value = value };

        /// <summary>
        /// Position is a StringLiteral and passes into the text as written; the other arguments are
        /// fixed, which gives goToPos(position,0,100,0,0).
        /// </summary>
        private static GoToPositionStatement GoTo(int position, IStatement next) => new GoToPositionStatement
        {
            Position = new StringLiteral { Value = position.ToString() }, Mode = Int(0), Speed = Int(100),
            PositionTolerance = Int(0), MaximumWaitTime = Int(0), Flow = Flow(next),
        };

        /// <summary>
        /// Version 1.2.0 and the name "test" are fixed, and the third entry is null. Init and
        /// sequence are compiled with separate fresh contexts, so no compiler state carries from
        /// one to the other.
        /// </summary>
        private static FCSequenceInC Compile(IStatement init, IStatement sequence) => new Sequencer().CompileSequence(
            new Version(1, 2, 0), "test", new[] { init.Compile(new CompilerContext()), sequence.Compile(new CompilerContext()), null });

        [Fact]
        public void Chart_CompilesToTheStepChainSwitch()
        {
            // Initialization: set run torque 50 %, exit.
            IStatement init = Flow(new ParametrizationStatement { ParamID = Int(16), Value = Int(50), Flow = Flow(new ExitStatement()) });
            // Sequence: delay 500 ms, rotate 100 RPM, if DI 0 is high go to 1000 else go to 0, redo.
            IStatement sequence = Flow(new DelayStatement
            {
                Interval = Int(500),
                Flow = Flow(new RotateStatement
                {
                    Velocity = new StringLiteral { Value = "100" },
                    Flow = Flow(new ConditionStatement
                    {
                        Condition = new StringLiteral { Value = "DI(2,0,0,0,0)" },
                        TrueFlow = Flow(GoTo(1000, new ReDoStatement())),
                        FalseFlow = Flow(GoTo(0, new ReDoStatement())),
                    }),
                }),
            });

            // One statement per line: the condition, then its true flow, else, its false flow, and
            // endif to close it.
            Assert.Equal("delay(500)\nrotate(100)\nif(DI(2,0,0,0,0))\ngoToPos(1000,0,100,0,0)\nredo\nelse\ngoToPos(0,0,100,0,0)\nredo\nendif\n",
                sequence.Compile(new CompilerContext()));

            // UserFunctionOne holds the C switch of the step chain. Values are scaled on the way:
            // 50 for parameter 16 appears as 100, 500 ms as a timer load of 100, and rotate 100 as
            // RotateFuncP(1000).
            string c = Compile(init, sequence).UserFunctionOne;

            // Case 2 is the delay's wait (default block); the condition jumps to case 8 when false; redo jumps to case 1.
            string[] expected =
            {
                "switch (stAppCSPS.SPSUserVar.u8_StepChain[0])",
                "case 0:", "stAppCSPS.SPSCallFunctions.DrvChgSetting(16, 100);",
                "case 1:", "stAppCSPS.SPSUserVar.u16_Timer5ms[0] = 100;",
                "case 3:", "if (stAppCSPS.SPSCallFunctions.RotateFuncP(1000) == eMS_OK)",
                "case 4:", "if ((stAppCSPS.SPSUserVar.u8_Din.ucAllBits & 0x01) == 0x01)", "stAppCSPS.SPSUserVar.u8_StepChain[0] = 8;",
                "case 5:", "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] = 1000;", "stAppCSPS.SPSCallFunctions.GotoFuncP(stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0], eGOTO_um_01deg) == eMS_OK",
                "case 6:", "else if (((stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg",
                "case 7:", "stAppCSPS.SPSUserVar.u8_StepChain[0] = 1;",
                "case 8:", "stAppCSPS.SPSUserVar.i32_PosVAR_um_01deg[0] = 0;",
                "case 9:",
                "case 10:", "stAppCSPS.SPSUserVar.u8_StepChain[0] = 1;",
                "default:",
            };
            // Each expected line must appear after the end of the previous match, so the check
            // fixes their order but allows any lines in between.
            int at = 0;
            foreach (string line in expected)
            {
                // The search is ordinal, so the current culture cannot change how lines match.
                int found = c.IndexOf(line, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{line}' not found after position {at} in:\n{c}");
                at = found + line.Length;
            }
            // Case 2 has no label of its own, and there is no case 11, so the chain ends at case
            // 10.
            Assert.DoesNotContain("case 2:", c);
            Assert.DoesNotContain("case 11:", c);
        }

        /// <summary>
        /// Redo in both parts makes only the initialization wrong, and exit in both makes only the
        /// sequence wrong, so each case gives exactly one message.
        /// </summary>
        [Theory]
        [InlineData(false, "Sequence not correct terminated!")]
        [InlineData(true, "Init function not correct terminated!")]
        public void WrongTerminator_IsRefused(bool inInit, string message)
        {
            // Both parts end in redo (wrong for the initialization) or both in exit (wrong for the sequence).
            IStatement Part() => Flow(new DelayStatement { Interval = Int(10), Flow = Flow(inInit ? new ReDoStatement() : new ExitStatement()) });

            FormatException error = Assert.Throws<FormatException>(() => Compile(Part(), Part()));

            Assert.Equal(message, error.Message);
        }

        [Fact]
        public void HomingSpeedOutsideASignedByte_IsRefused()
        {
            // Speed 128 is one above 127, the largest signed byte, so compiling must fail.
            IStatement homing = Flow(new HomingStatement { Mode = Int(0), Speed = Int(128), DigInputOrTorque = Int(1), TimeoutMs = Int(1000), Flow = Flow(new ReDoStatement()) });

            // The initialization is an empty flow; the error must come from the homing node of the
            // sequence.
            ArgumentException error = Assert.Throws<ArgumentException>(() => Compile(Flow(), homing));

            Assert.StartsWith("Speed for Homing-Node is out of border.", error.Message);
        }

        [Fact]
        public void CompilerError_OfTheSequence_StaysWhileTheInitializationCompiles()
        {
            // A condition with no input makes the sequence fail to compile.
            var output = new CodeOutputViewModel { Sequence = Flow(new ConditionStatement()) };

            // A valid Init assigned afterwards must not clear the sequence's error.
            output.Init = Flow(new ExitStatement());

            Assert.Equal("", output.SequenceCode);
            Assert.StartsWith("The condition has no input.", output.CompilerError);
        }
    }
}
