/*
 * Turns interpreted instruction lists into the C text of a step-chain switch on
 * stAppCSPS.SPSUserVar.u8_StepChain[0], with one case per step. AssembleSequence resets the shared
 * static counter and flank-code buffer, emits the init cases, records where the main sequence
 * begins, then emits its cases and a default block. Any flank-condition code collected on the way
 * is placed in front of the switch. InstructionsToString emits the cases and advances the counter,
 * which instructions also receive by ref, so case numbers stay consecutive across both lists.
 * CheckTermination validates how the three lists end and strips the trailing ExitInstruction from
 * the init and error lists.
 */
using Zalretec.KMManager.Logic.Instructions;
using Zalretec.KMManager.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMManager.Logic
{
    public static class SequenceAssembler
    {
        #region Properties
        /// <summary>
        /// Next case number to emit; it is shared across calls and reset to 0 only by
        /// AssembleSequence.
        /// </summary>
        private static int _CurrentInstruction = 0;
        /// <summary>
        /// Flank-condition lines collected while emitting. It is null until AssembleSequence
        /// creates it, so InstructionsToString must not run before that call.
        /// </summary>
        private static List<string> _InstructionsBeforeSwitch = null;
        #endregion Properties
        #region Methods
        #region Instructions to string methods

        /// <summary>
        /// isInitInstruction matters only for an empty list. The init placeholder case advances the
        /// step chain so execution moves on, while the other placeholder just breaks and the chain
        /// stays on that step.
        /// </summary>
        private static List<string> InstructionsToString(List<Instruction> instructions, bool isInitInstruction = false)
        {
            List<string> listOut = new List<string>();
            if (instructions.Count == 0)
            {
                if (isInitInstruction)
                {
                    listOut.Add("\t\tcase " + _CurrentInstruction + ":");
                    listOut.Add("\t\t{");
                    listOut.Add("\t\t\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;");
                    listOut.Add("\t\t\tbreak;");
                    listOut.Add("\t\t}");
                }
                else
                {
                    listOut.Add("\t\tcase " + _CurrentInstruction + ":");
                    listOut.Add("\t\t{");
                    listOut.Add("\t\t\tbreak;");
                    listOut.Add("\t\t}");
                }
                _CurrentInstruction++;
            }
            else
            {
                foreach (Instruction instruction in instructions)
                {
                    // PrintInC may return several case bodies and may itself advance the counter
                    // through ref. The first body takes the current number and each later body the
                    // next one; for example, counter 4 with three bodies gives cases 4, 5 and 6.
                    List<List<string>> sourceCode = instruction.PrintInC(ref _CurrentInstruction);

                    for (int i = 0; i < sourceCode.Count; i++)
                    {
                        if(i > 0)
                        {
                            _CurrentInstruction++;
                        }
                        listOut.Add("\t\tcase " + _CurrentInstruction + ":");
                        listOut.Add("\t\t{");
                        for (int j = 0; j < sourceCode[i].Count; j++)
                        {
                            sourceCode[i][j] = "\t\t\t" + sourceCode[i][j];
                        }
                        listOut.AddRange(sourceCode[i]);
                        listOut.Add("\t\t\tbreak;");
                        listOut.Add("\t\t}");
                    }

                    
                    // The exact type comparison means only ConditionInstruction itself, not a
                    // derived type, contributes flank code. That code goes to the pre-switch
                    // buffer rather than into a case.
                    if(instruction.GetType() == typeof(ConditionInstruction))
                    {
                        List<string> falgConditionSource = ((ConditionInstruction)instruction).PrintInCFlankCondition(ref _CurrentInstruction);

                        for (int i = 0; i < falgConditionSource.Count; i++)
                        {
                            falgConditionSource[i] = "\t\t"+falgConditionSource[i];
                        }

                        _InstructionsBeforeSwitch.AddRange(falgConditionSource);
                    }


                    // A DelayInstruction uses one extra number for which this method emits no
                    // case, and then every instruction moves past its last case. With counter 4
                    // and a one-body delay, case 4 is emitted and the next instruction starts at
                    // 6.
                    if (instruction is DelayInstruction)
                    { 
                        _CurrentInstruction++;
                    }
                    _CurrentInstruction++;
                }
            }
            return listOut;
        }

        /// <summary>
        /// Catch-all for any step value without its own case; it advances the step chain whenever
        /// u16_Timer5ms[0] reads 0.
        /// </summary>
        private static List<string> DefaultBlock()
        {
            return new List<string>{"\t\tdefault:",
                                    "\t\t{",
                                    "\t\t\tif (stAppCSPS.SPSUserVar.u16_Timer5ms[0] == 0)",
                                    "\t\t\t{",
                                    "\t\t\t\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
                                    "\t\t\t}",
                                    "\t\t}"};
        }


        #endregion Instructions to string methods

        /// <summary>
        /// Expects at least three lists, which the messages name init, sequence and error. Empty
        /// lists pass. A non-empty init or error list must end in ExitInstruction, which is removed
        /// in place; a non-empty sequence must end in RedoInstruction, which stays.
        /// </summary>
        public static void CheckTermination(List<Instruction>[] functions)
        {
            if (functions[0].Count > 0)
            {
                if (functions[0].Last() is ExitInstruction)
                {
                    functions[0].Remove(functions[0].Last());
                }
                else
                {
                    throw new System.FormatException("Init function not correct terminated!");
                }
            }

            if (functions[1].Count > 0 && !( functions[1].Last() is RedoInstruction ))
            {
                throw new System.FormatException("Sequence not correct terminated!");
            }
            
            if (functions[2].Count > 0)
            {
                if (functions[2].Last() is ExitInstruction)
                {
                    functions[2].Remove(functions[2].Last());
                }
                else
                {
                    throw new System.FormatException("Error function not correct terminated!");
                }
            }
        }

        /// <summary>
        /// Joins different parts of the code to one C string.
        /// </summary>
        /// 

        public static void AssembleSequence(List<Instruction> init, List<Instruction> sequence, ref SequenceInC seqObject)
        {
            // With nothing in init or sequence, both user functions become a single mNOP and the
            // shared static state is left untouched.
            if (init.Count == 0 && sequence.Count == 0)
            {
                seqObject.UserFunctionOne = "\tmNOP();";
                seqObject.UserFunctionTwo = "\tmNOP();";
                return;
            }
            
            // UserFunctionTwo is always mNOP, and every generated step goes into UserFunctionOne.
            seqObject.UserFunctionTwo = "\tmNOP();";
            _CurrentInstruction = 0;
            _InstructionsBeforeSwitch = new List<string>();
            List<string> sequenceOut = new List<string>
            {
                "\tswitch (stAppCSPS.SPSUserVar.u8_StepChain[0])",
                "\t{"
            };

            sequenceOut.AddRange(InstructionsToString(init, true));
            // The counter after the init cases is the first case number of the main sequence; for
            // example, an empty init emits case 0 alone, so the sequence starts at 1. The value is
            // stored in RedoInstruction.WhileLoopStepCounter and reused for the flank guard below.
            RedoInstruction.WhileLoopStepCounter = _CurrentInstruction;
            sequenceOut.AddRange(InstructionsToString(sequence));
            sequenceOut.AddRange(DefaultBlock());
            sequenceOut.Add("\t}");
            // Flank code runs before the switch, but only once the step chain has reached the main
            // sequence; for example, steps of 1 or more when init was empty.
            if (_InstructionsBeforeSwitch.Count > 0)
            {
                _InstructionsBeforeSwitch.Insert(0, "\tif(stAppCSPS.SPSUserVar.u8_StepChain[0] >= "+RedoInstruction.WhileLoopStepCounter+")");
                _InstructionsBeforeSwitch.Insert(1, "\t{");
                _InstructionsBeforeSwitch.Add("\t}\r\n");
                sequenceOut.InsertRange(0, _InstructionsBeforeSwitch);
            }
            // The lines are joined with CRLF into one string.
            seqObject.UserFunctionOne = string.Join("\r\n", sequenceOut.ToArray());
        }

        /// <summary>
        /// Assembles the error function.
        /// </summary>
        /// <param name="error">The content of the error function that needs to be assembled.</param>
        public static void AssembleErrorFunction(List<Instruction> error, ref SequenceInC seqObject)
        {
            // An empty error list yields a single mNOP as the error function.
            if (error.Count == 0)
            {
                seqObject.ErrorFunction = "mNOP();";
                return;
            }
        }
        #endregion Methods
    }
}
