/*
 * Compiles the text of a motion sequence into C source for a step-chain controller and returns it
 * in an FCSequenceInC. CompileSequence splits each of the three texts (init, sequence and error,
 * indexed by SequenceFunction) into non-empty lines. ParseInstructionsRecursive turns those lines
 * into Instruction objects by trying each TryParse method in turn, recursing into if/else/endif
 * blocks. CheckTermination then enforces which terminator ends each part. AssembleSequence numbers
 * the init and sequence instructions as consecutive case labels of one C switch on
 * stAppCSPS.SPSUserVar.u8_StepChain[0], followed by a default block. The numbering lives in
 * _CurrentInstruction, which is passed by reference to each instruction's PrintInC, and the first
 * sequence case number is stored in a static field on RedoInstruction before the sequence part is
 * printed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalretec.FCEditor.Enumerations;
using Zalretec.FCEditor.Models.Sequencer.Instructions;


namespace Zalretec.FCEditor.Models.Sequencer
{
    /// <summary>
    /// Keeps the per-compile state (case numbering and pre-switch lines) in instance fields that
    /// AssembleSequence resets, so these fields only hold meaningful values while one
    /// CompileSequence call runs.
    /// </summary>
    public class Sequencer
    {
        /// <summary>
        /// Next case number to emit; it starts at 0 in AssembleSequence and is advanced both here
        /// and by each instruction's PrintInC through ref.
        /// </summary>
        private int _CurrentInstruction;
        /// <summary>
        /// Flank-check lines from condition instructions, placed above the switch; AssembleSequence
        /// must create this list before InstructionsToString runs.
        /// </summary>
        private List<string> _InstructionsBeforeSwitch;

        /// <summary>
        /// Builds a new list on each call. The default case catches any step value that has no case
        /// label: once u16_Timer5ms[0] reaches 0 it advances the step chain by one.
        /// </summary>
        private static List<string> DefaultBlock() => new List<string>()
        {
            //Always in default block of the sequence: switch (stAppCSPS.SPSUserVar.u8_StepChain[0])
            "\t\tdefault:",
            "\t\t{",
            "\t\t\tif (stAppCSPS.SPSUserVar.u16_Timer5ms[0] == 0)",
            "\t\t\t{",
            "\t\t\t\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;",
            "\t\t\t}",
            "\t\t}",
        };

        /// <summary>
        /// Turns a parsed instruction list into C case blocks, numbering them from
        /// _CurrentInstruction and leaving the counter at the next free number for the following
        /// call. As a side effect, condition instructions add their flank-check lines to
        /// _InstructionsBeforeSwitch.
        /// </summary>
        private List<string> InstructionsToString(List<Instruction> instructions, bool isInitInstruction = false)
        {
            List<string> instrView = new List<string>();

            if (instructions.Count == 0) //just in case switch/case statement results in empty case/default
            {
                // An empty init part still needs a case that moves the step chain on, so execution
                // reaches the first sequence case; with no init steps this emits case 0, which
                // sets u8_StepChain[0] to 1, the first sequence case.
                if (isInitInstruction)
                {
                    instrView.Add($"\t\tcase {_CurrentInstruction}:");
                    instrView.Add("\t\t{");
                    instrView.Add("\t\t\tstAppCSPS.SPSUserVar.u8_StepChain[0]++;");
                    instrView.Add("\t\t\tbreak;");
                    instrView.Add("\t\t}");
                }
                else
                {
                    // An empty sequence part gets a case that only breaks, so the step chain stays
                    // on it.
                    instrView.Add($"\t\tcase {_CurrentInstruction}:");
                    instrView.Add("\t\t{");
                    instrView.Add("\t\t\tbreak;");
                    instrView.Add("\t\t}");
                }
                // Each empty part still uses up one case number.
                _CurrentInstruction++;
            }
            else
            {
                foreach (Instruction instruction in instructions)
                {
                    // PrintInC returns one or more blocks of C lines and may itself move the
                    // counter through ref; each block becomes its own case.
                    List<List<string>> cCodeLines = instruction.PrintInC(ref _CurrentInstruction);
                    for (int i = 0; i < cCodeLines.Count; i++)
                    {
                        // The first block uses the current number and every further block takes
                        // the next one, so an instruction with two blocks occupies two consecutive
                        // cases.
                        if (i > 0) //PWM generates two waits, but only one nr.
                        {
                            _CurrentInstruction++;
                        }
                        instrView.Add($"\t\tcase {_CurrentInstruction}:");
                        instrView.Add("\t\t{");
                        for (int j = 0; j < cCodeLines[i].Count; j++)
                        {
                            // Indents the instruction's lines to sit inside the case braces; this
                            // changes the returned lists in place.
                            cCodeLines[i][j] = "\t\t\t" + cCodeLines[i][j];
                        }
                        instrView.AddRange(cCodeLines[i]);
                        instrView.Add("\t\t\tbreak;");
                        instrView.Add("\t\t}");
                    }
                    // Exact type match, so only ConditionInstruction itself, not a derived type,
                    // emits a flank block; the block is printed after its cases, with the counter
                    // as they left it.
                    if (instruction.GetType() == typeof(ConditionInstruction))
                    {
                        List<string> flankConditionBlock = ((ConditionInstruction) instruction).PrintInCFlankCondition(ref _CurrentInstruction);
                        for (int i = 0; i < flankConditionBlock.Count; i++)
                        {
                            // Two tabs here, inside the tab-indented if wrapper that
                            // AssembleSequence adds around these lines.
                            flankConditionBlock[i] = "\t\t" + flankConditionBlock[i];
                        }
                        _InstructionsBeforeSwitch.AddRange(flankConditionBlock);
                    }
                    // A delay takes one extra case number. Trace, when PrintInC leaves the counter
                    // alone and returns one block: a delay at counter 4 prints case 4, and the
                    // next instruction starts at case 6.
                    if (instruction is DelayInstruction)
                    {
                        _CurrentInstruction++;
                    }
                    // Every instruction moves on to the next free number after its own cases.
                    _CurrentInstruction++;
                }
            }

            return instrView;
        }

        /// <summary>
        /// Checks which terminator ends each non-empty part and throws FormatException on the wrong
        /// kind. ParseInstructionsRecursive already guarantees that each non-empty part ends in
        /// some terminator.
        /// </summary>
        private void CheckTermination(List<Instruction>[] functions)
        {
            //check termination of init function (must be terminated with exit in order to remove it and then be case 1)
            if (functions[(int)SequenceFunction.Init].Count > 0)
            {
                if (functions[(int)SequenceFunction.Init].Last() is ExitInstruction)
                {
                    // The init exit is removed so it prints no case; the first sequence case then
                    // follows straight after the last init case.
                    functions[(int)SequenceFunction.Init].Remove(functions[(int)SequenceFunction.Init].Last());
                }
                else
                {
                    throw new FormatException("Init function not correct terminated!");
                }
            }

            //check termination of sequence function (must be terminated with redo)
            if (functions[(int)SequenceFunction.Sequence].Count > 0)
            {
                if (!(functions[(int)SequenceFunction.Sequence].Last() is RedoInstruction))
                {
                    throw new FormatException("Sequence not correct terminated!");
                }
            }

            //check termination of error function (must be terminated with exit)
            if (functions[(int)SequenceFunction.Error].Count > 0)
            {
                if (!(functions[(int)SequenceFunction.Error].Last() is ExitInstruction))
                {
                    throw new FormatException("Error function not correct terminated!");
                }
            }
        }

        /// <summary>
        /// Builds the step-chain switch into UserFunctionOne and sets UserFunctionTwo to a no-op.
        /// It must run after CheckTermination, which drops the init exit.
        /// </summary>
        private void AssembleSequence(List<Instruction> init, List<Instruction> sequence, ref FCSequenceInC seqObject)
        {
            // When both parts are empty no switch is generated at all, and both functions get a
            // tab-indented mNOP() call.
            if ((init.Count == 0) && (sequence.Count == 0))
            {
                seqObject.UserFunctionOne = @"	mNOP();";
                seqObject.UserFunctionTwo = "	mNOP();";
                return;
            }

            seqObject.UserFunctionTwo = "	mNOP();";
            // Resetting both fields here makes case numbering start at 0 on every compile and
            // drops flank lines left from an earlier compile.
            _CurrentInstruction = 0;
            _InstructionsBeforeSwitch = new List<string>();

            //begin switch block and list line in function block
            List<string> sequenceLines = new List<string>()
            {
                "\tswitch (stAppCSPS.SPSUserVar.u8_StepChain[0])",
                "\t{"
            };

            //add init function to sequence
            sequenceLines.AddRange(InstructionsToString(init, true));

            // Set between printing init and printing the sequence, so it holds the first sequence
            // case number. For example, two init instructions that are not delays, each with one
            // block and a counter untouched by PrintInC, give 2. The same value gates the flank
            // block below.
            RedoInstruction.WhileLoopStepCounter = _CurrentInstruction; //redo in the run() needs to know, where to jump. Saving the counter in a save way.

            //add sequence function to sequence
            sequenceLines.AddRange(InstructionsToString(sequence));

            //add default block
            sequenceLines.AddRange(DefaultBlock());

            //end switch block
            sequenceLines.Add("	}");

            // Flank lines are wrapped in an if on the step chain, so they run only once the chain
            // has reached the sequence part and not during init; they go ahead of the switch.
            if (_InstructionsBeforeSwitch.Count > 0)
            {
                _InstructionsBeforeSwitch.Insert(0, $"	if(stAppCSPS.SPSUserVar.u8_StepChain[0] >= {RedoInstruction.WhileLoopStepCounter.ToString()})");
                _InstructionsBeforeSwitch.Insert(1, "	{");
                // The trailing CRLF leaves a blank line between the flank block and the switch
                // once the lines are joined.
                _InstructionsBeforeSwitch.Add("	}\r\n");
                sequenceLines.InsertRange(0, _InstructionsBeforeSwitch);
            }

            // Lines are joined with CRLF, and the result has no trailing newline.
            seqObject.UserFunctionOne = String.Join("\r\n", sequenceLines.ToArray());
        }

        /// <summary>
        /// An empty error part becomes a single mNOP() call, without the leading tab the user
        /// functions get.
        /// </summary>
        private void AssembleErrorFunction(List<Instruction> error, ref FCSequenceInC seqObject)
        {
            if (error.Count == 0)
            {
                seqObject.ErrorFunction = "mNOP();";
                return;
            }
        }

        /// <summary>
        /// Returns true for any input, so speed never limits which rotate forms are accepted.
        /// </summary>
        private Boolean SpeedIsValid(int inputSpeed)
        {
            return true;
        }

        /// <summary>
        /// Returns true for any input, so goToPos targets are never rejected by position.
        /// </summary>
        private Boolean PositionIsValid(int inputPosition)
        {
            return true;
        }

        /// <summary>
        /// Returns the comma-separated arguments between the first '(' and the last ')', splitting
        /// only on commas outside nested brackets and leaving each argument untrimmed. Example:
        /// "goToPos(convert(AnalogInput,0,100,0,360),0,1,2,3)" yields
        /// "convert(AnalogInput,0,100,0,360)", "0", "1", "2" and "3". Empty brackets give one empty
        /// string.
        /// </summary>
        private List<string> SplitInstructionParametersInParts(string instruction)
        {
            //get start/end index of instruction pattern between first "(" and last ")"
            Couple<int, int> instructionPatternCoordinates = new Couple<int, int>(instruction.IndexOf('(') + 1, instruction.LastIndexOf(')'));
            //get parameters block
            string instructionWithoutFunctionName = instruction.Substring(instructionPatternCoordinates.First, instructionPatternCoordinates.Last - instructionPatternCoordinates.First);

            string parameter = String.Empty;
            List<string> parameterList = new List<string>();
            // Nesting depth inside the argument block; commas split only at depth 0.
            int bracketCounter = 0;
            for (int i = 0; i < instructionWithoutFunctionName.Length; i++)
            {
                if (instructionWithoutFunctionName[i] == '(')
                {
                    bracketCounter++;
                }
                else if (instructionWithoutFunctionName[i] == ')')
                {
                    bracketCounter--;
                }
                if (bracketCounter == 0 && instructionWithoutFunctionName[i] == ',')
                {
                    parameterList.Add(parameter);
                    parameter = String.Empty;
                }
                else
                {
                    parameter += instructionWithoutFunctionName[i];
                }
            }
            // The text after the last top-level comma is the final argument, so n top-level commas
            // always give n+1 entries.
            parameterList.Add(parameter);

            // Unbalanced brackets inside the block, such as "if(DI(High,Low)", leave a depth of 1
            // and are rejected only after the whole text is scanned.
            if (bracketCounter != 0)
            {
                throw new FormatException("Error during instruction parsing (brackets mismatch).");
            }

            return parameterList;
        }

        #region TryParse-Methods

        /// <summary>
        /// Matches any line containing "set(" and needs two integer arguments: an index and a value
        /// in 0..100, as in "set(3,50)". Non-integer arguments give false, and an out-of-range
        /// value throws.
        /// </summary>
        private Boolean TryParseParametrizationInstruction(string instruction, out ParametrizationInstruction paraInstr)
        {
            paraInstr = null;
            if (instruction.Contains("set("))
            {
                List<string> parameterList = SplitInstructionParametersInParts(instruction);

                if (Int32.TryParse(parameterList[0], out int parameterIndex) && Int32.TryParse(parameterList[1], out int parameterValue))
                {
                    if (parameterValue < 0 || parameterValue > 100)
                    {
                        throw new ArgumentException("Constant for parametrization node is out of border.\n" +
                                                           $"Value is {parameterValue} and should be between 0 - 100%.");
                    }

                    paraInstr = new ParametrizationInstruction(parameterIndex, parameterValue);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Any line containing "redo" yields RedoInstruction, which is checked before "exit", so a
        /// line with both words counts as redo. It is the last parser in the chain, so lines
        /// matched earlier never reach it.
        /// </summary>
        private Boolean TryParseTerminatorInstruction(string instruction, out Instruction terminationInstr)
        {
            terminationInstr = null;
            if (instruction.Contains("redo"))
            {
                terminationInstr = new RedoInstruction();
            }
            else if (instruction.Contains("exit"))
            {
                terminationInstr = new ExitInstruction();
            }
            return terminationInstr != null;
        }

        /// <summary>
        /// Only the first argument is read and it must be an integer; for example, "delay(500)"
        /// gives DelayInstruction(500).
        /// </summary>
        private Boolean TryParseDelayInstruction(string instruction, out DelayInstruction delayInstr)
        {
            delayInstr = null;
            if (instruction.Contains("delay("))
            {
                var parameterList = SplitInstructionParametersInParts(instruction);

                if (Int32.TryParse(parameterList.First(), out int time))
                {
                    delayInstr = new DelayInstruction(time);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the other parsers, this one requires the text to start with "convert(". Limits 1
        /// to 4 use int.Parse, so a non-integer limit throws FormatException instead of returning
        /// false. When it returns false after the prefix matched, result is already a partly filled
        /// block; callers only use it on true.
        /// </summary>
        private Boolean TryParseConverterExpression(string expression, out ConverterBlock result)
        {
            result = null;
            if (expression.StartsWith("convert("))
            {
                result = new ConverterBlock();

                List<string> instructionParameters = SplitInstructionParametersInParts(expression);
                string input = instructionParameters[0];
                result.LowerInputLimit = int.Parse(instructionParameters[1]);
                result.UpperInputLimit = int.Parse(instructionParameters[2]);
                result.LowerOutputLimit = int.Parse(instructionParameters[3]);
                result.UpperOutputLimit = int.Parse(instructionParameters[4]);

                //recursive input
                if (TryParseConverterExpression(input, out ConverterBlock _))
                {
                    throw new FormatException("Can't parse multiple converter expressions!");
                }

                //parse input
                if (input == "AnalogInput")
                {
                    // AnalogInput becomes a $-placeholder string, while integers stay as their
                    // literal text.
                    result.Input = "$SNIPPET_ANALOGINPUTVALUE";
                }
                else if (int.TryParse(input, out int _))
                {
                    result.Input = input;
                }
                else
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs exactly three arguments: input, a CompareMode name and a compare value; Enum.Parse
        /// throws ArgumentException for an unknown mode name. The input may be AnalogInput,
        /// CurrentPosition, an integer or another compare(...) parsed recursively, so comparators
        /// nest through their input, but the compare value may not nest.
        /// </summary>
        private Boolean TryParseComparatorExpression(string expression, out ComparatorBlock result)
        {
            result = null;
            if (expression.StartsWith("compare("))
            {
                result = new ComparatorBlock();

                List<string> instructionParameters = SplitInstructionParametersInParts(expression);
                if (instructionParameters.Count != 3)
                {
                    return false;
                }

                //split string by string by ","
                Triple<string, string, string> instructionElements = new Triple<string, string, string>(instructionParameters[0], instructionParameters[1], instructionParameters[2]);

                //parse input
                if (instructionElements.Input == "AnalogInput")
                {
                    result.Input = "$SNIPPET_ANALOGINPUTVALUE";
                }
                else if (instructionElements.Input == "CurrentPosition")
                {
                    // CurrentPosition maps to the controller's actual-position variable name,
                    // which is written into the C code as it stands.
                    result.Input = "stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg";
                }
                else
                {
                    if (TryParseConverterExpression(instructionElements.Input, out ConverterBlock _)) //comparator doesn't implemented to take a converter as input
                    {
                        throw new FormatException("Take a converter as input for a comparator is not possible yet.");
                    }

                    if (TryParseComparatorExpression(instructionElements.Input, out ComparatorBlock comp))
                    {
                        result.Input = comp;
                    }
                    else if (Int32.TryParse(instructionElements.Input, out int _))
                    {
                        result.Input = instructionElements.Input;
                    }
                    else
                    {
                        return false;
                    }
                }

                //parse mode
                result.Mode = (CompareMode) Enum.Parse(typeof(CompareMode), instructionElements.Mode);

                //parse compareValue
                if (instructionElements.CompareValue == "AnalogInput")
                {
                    result.CompareValue = "$SNIPPET_ANALOGINPUTVALUE";
                }
                else if (instructionElements.CompareValue == "CurrentPosition")
                {
                    result.CompareValue = "stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg";
                }
                else
                {
                    if (TryParseConverterExpression(instructionElements.CompareValue, out ConverterBlock _)) //comparator doesn't implemented to take a converter as input
                    {
                        throw new FormatException("Take a converter as compare value for a comparator is not possible yet.");
                    }

                    if (Int32.TryParse(instructionElements.CompareValue, out int _))
                    {
                        result.CompareValue = instructionElements.CompareValue;
                    }
                    else
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Takes the text after the first '(' up to the last ')' as one argument, without splitting
        /// on commas, and accepts AnalogInput, a converter or an integer speed.
        /// </summary>
        private Boolean TryParseRotateInstruction(string instruction, out RotateInstruction rotateInstr)
        {
            rotateInstr = null;
            if (instruction.Contains("rotate("))
            {
                string parameter = instruction.Substring(instruction.IndexOf('(') + 1);
                parameter = parameter.Substring(0, parameter.LastIndexOf(')'));

                //try parse converter function
                if (parameter == "AnalogInput")
                {
                    rotateInstr = new RotateInstruction("$SNIPPET_ANALOGINPUTVALUE");
                    return true;
                }

                // A converter argument that parses but fails the speed check ends in false; the
                // integer branch is not tried for it.
                if (TryParseConverterExpression(parameter, out ConverterBlock converter))
                {
                    if (SpeedIsValid(converter.LowerOutputLimit) && SpeedIsValid(converter.UpperOutputLimit))
                    {
                        rotateInstr = new RotateInstruction(converter);
                        return true;
                    }
                }
                //try parse regular value
                else if (Int32.TryParse(parameter, out int speed) && SpeedIsValid(speed))
                {
                    // Integer speeds are scaled by 10 before they are stored, so rotate(25) stores
                    // 250; converter and AnalogInput speeds are not scaled.
                    speed *= 10; //workaround from 11.04.2016 to avoid bigger change in fc-software
                    rotateInstr = new RotateInstruction(speed);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Needs five arguments: target, mode, then a byte and two unsigned values, as in
        /// goToPos(1000,0,5,200,300). Arguments 2 to 4 and the mode are checked before use, so the
        /// later Parse calls on them cannot fail.
        /// </summary>
        private Boolean TryParseGoToPositionInstruction(string instruction, out GoToPosInstruction gotoposInst)
        {
            gotoposInst = null;
            if (instruction.Contains("goToPos("))
            {
                //get gotopos parameters
                List<string> list = SplitInstructionParametersInParts(instruction);

                //could be removed for performance improvements
                if (list.Count != 5 || !Byte.TryParse(list[2], out byte _) || !uint.TryParse(list[3], out uint _) || !uint.TryParse(list[4], out uint _))
                {
                    return false;
                }

                //first parameter can contain regular goto position instruction parameters or converter function
                //search for a converter function first
                if (!Int32.TryParse(list[1], out int mode))
                {
                    return false;
                }

                if (Int32.TryParse(list[0], out int position))
                {
                    if (PositionIsValid(position))
                    {
                        // The mode is shifted by one when cast, so a written 0 becomes GoToPosMode
                        // value 1.
                        gotoposInst = new GoToPosInstruction(position, (GoToPosMode)(mode + 1), Byte.Parse(list[2]), uint.Parse(list[3]), uint.Parse(list[4]));
                        return true;
                    }
                }
                else
                {
                    //check parameter for analog input instruction
                    if (list[0] == "AnalogInput")
                    {
                        gotoposInst = new GoToPosInstruction("$SNIPPET_ANALOGINPUTVALUE", (GoToPosMode)(mode + 1), Byte.Parse(list[2]), uint.Parse(list[3]), uint.Parse(list[4]));
                        return true;
                    }

                    //check parameter element for converter instruction
                    if (TryParseConverterExpression(list[0], out ConverterBlock converter) && PositionIsValid(Math.Max(Math.Abs(converter.UpperOutputLimit), Math.Abs(converter.LowerOutputLimit))))
                    {
                        // For a converter target, the larger absolute output limit is the one
                        // validated; limits of -500 and 300 check 500.
                        gotoposInst = new GoToPosInstruction(converter, (GoToPosMode)(mode + 1), Byte.Parse(list[2]), uint.Parse(list[3]), uint.Parse(list[4]));
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the text between the last '(' and the next ')', split on commas, so its arguments
        /// cannot contain brackets. Four arguments are required: a HomingMode name, speed, input
        /// and timeout. Unparsable arguments give false, while out-of-range values throw
        /// ArgumentException.
        /// </summary>
        private Boolean TryParseHomingInstruction(string instruction, out HomingInstruction homingInstr)
        {
            homingInstr = null;
            if (instruction.Contains("homing("))
            {
                string[] arguments = instruction.Split('(').Last().Split(')').First().Split(',');
                if (arguments.Length == 4)
                {
                    if (Enum.TryParse(arguments[0], out HomingMode mode) && Int32.TryParse(arguments[1], out int speed) && Int32.TryParse(arguments[2], out int input) && Int32.TryParse(arguments[3], out int timeout))
                    {
                        if (speed < -128 || speed > 127)
                        {
                            throw new ArgumentException("Speed for Homing-Node is out of border.\n" +
                                                               $"Value is {speed} and should be between -127 and 127 RPM.");
                        }
                        // The meaning of input depends on the mode: a torque-reduction percent for
                        // Homing_tilSTALL, and a sensor input number 0..4 for every other mode.
                        if (mode == HomingMode.Homing_tilSTALL && (input < 0 || input > 100))
                        {
                            throw new ArgumentException("Torque reduction in Homing-On-Stall-Node is out of border.\n" +
                                                               $"Value is {input} and should be between 0 - 100%.");
                        }
                        if (mode != HomingMode.Homing_tilSTALL && (input < 0 || input > 4))
                        {
                            throw new ArgumentException("Sensor input in Homing-On-Sensor-Node is out of border.\n" +
                                                               $"Value is {input} and should be between 0 - 4.");
                        }
                        if (timeout < 0 || timeout > UInt16.MaxValue)
                        {
                            throw new ArgumentException("Timeout in Homing-Node is out of border.\n" +
                                                               $"Value is {timeout} and should be between 0 and {UInt16.MaxValue}ms.");
                        }
                        if (mode == HomingMode.Homing_tilSTALL)
                        {
                            // Rescales the percent to 0..15. Math.Round rounds halves to even, so
                            // 50 gives 7.5, which becomes 8, and 30 gives 4.5, which becomes 4.
                            input = (int)Math.Round(input * 15d / 100d);
                        }
                        homingInstr = new HomingInstruction(mode, speed, input, timeout);
                        return true;
                    }
                }
            }
            return false;
        }

        private Boolean TryParseSetPositionZeroInstruction(string instruction, out SetPositionToZeroInstruction setPosToZeroInstr)
        {
            setPosToZeroInstr = null;
            // Matches on the name alone; anything inside the brackets is ignored.
            if (instruction.Contains("zeroPosition("))
            {
                setPosToZeroInstr = new SetPositionToZeroInstruction();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every comma argument must name a DigitalOutputState, kept in the written order. One
        /// unknown name gives false rather than an exception, and the caller then tries its
        /// remaining parsers on the line.
        /// </summary>
        private Boolean TryParseSetOutputInstruction(string instruction, out SetOutputInstruction outInstr)
        {
            outInstr = null;
            if (instruction.Contains("DO("))
            {
                List<DigitalOutputState> doStates = new List<DigitalOutputState>();
                string[] arguments = instruction.Split('(').Last().Split(')').First().Split(',');
                foreach (string state in arguments)
                {
                    if (Enum.TryParse(state, out DigitalOutputState outputState))
                    {
                        doStates.Add(outputState);
                    }
                    else
                    {
                        return false;
                    }
                }
                outInstr = new SetOutputInstruction(doStates.ToArray());
                return true;
            }
            return false;
        }

        /// <summary>
        /// The first argument is either a compare(...) expression or a DI(...) block of
        /// DigitalInputState names; any further arguments of the if are ignored. Returns false when
        /// the first argument is neither.
        /// </summary>
        private Boolean TryParseConditionInstruction(string instruction, out ConditionInstruction condInstr)
        {
            condInstr = null;
            if (instruction.Contains("if("))
            {
                List<string> parameterList = SplitInstructionParametersInParts(instruction);

                //first parameter can contain a compare instruction or a digital input block -> try to parse first parameter for compare instruction
                if (TryParseComparatorExpression(parameterList.First(), out ComparatorBlock compare))
                {
                    condInstr = new ConditionInstruction(compare);
                    return true;
                }

                //try to parse digitial input parameter
                if (parameterList.First().StartsWith("DI("))
                {
                    // Counts Rising and Falling entries; a second one throws, so a DI block waits
                    // for at most one edge.
                    int flanks = 0;
                    parameterList = SplitInstructionParametersInParts(parameterList.First());

                    List<DigitalInputState> input = new List<DigitalInputState>();
                    foreach (string state in parameterList)
                    {
                        if (Enum.TryParse(state, out DigitalInputState inputState))
                        {
                            if (inputState == DigitalInputState.Rising || inputState == DigitalInputState.Falling)
                            {
                                flanks += 1;
                            }

                            if (flanks > 1)
                            {
                                throw new FormatException("More than one flank-state per digital inputs block is prohibited.");
                            }

                            input.Add(inputState);
                        }
                        else
                        {
                            // Unlike DO(...), an unknown state name here throws instead of
                            // returning false.
                            throw new FormatException("Can't parse condition of condition block");
                        }
                    }
                    condInstr = new ConditionInstruction(input);
                    return true;
                }
            }
            return false;
        }
        #endregion TryParse-Methods

        /// <summary>
        /// Parses the given instructions and returns a list of parsed instructions
        /// </summary>
        /// <param name="instructions"></param>
        /// <returns></returns>
        private List<Instruction> ParseInstructionsRecursive(Queue<string> instructions)
        {
            // Dequeues lines until one parses to a terminator and returns the instructions up to
            // and including it; lines still in the queue belong to the caller. Throws
            // FormatException if the queue runs out first or if a line matches no parser.
            List<Instruction> childInstrucions = new List<Instruction>();
            while (instructions.Count > 0)
            {
                //last instruction parsed is a terminator -> go up in recursive call
                if (childInstrucions.LastOrDefault() is ITerminatorInstruction)
                {
                    break;
                }

                //next instruction to parse
                string instruction = instructions.Dequeue();
                // The ?? chain stops at the first parser that succeeds, so the order decides lines
                // that contain several keywords; a line with both a valid "delay(" and "exit"
                // becomes a delay.
                Instruction tmpInstr = TryParseDelayInstruction(instruction, out DelayInstruction delayInstr) ? delayInstr : null;
                tmpInstr = tmpInstr ?? (TryParseRotateInstruction(instruction, out RotateInstruction rotateInstr) ? rotateInstr : null);
                tmpInstr = tmpInstr ?? (TryParseGoToPositionInstruction(instruction, out GoToPosInstruction gotoInstruction) ? gotoInstruction : null);
                tmpInstr = tmpInstr ?? (TryParseHomingInstruction(instruction, out HomingInstruction homingInstruction) ? homingInstruction : null);
                tmpInstr = tmpInstr ?? (TryParseSetPositionZeroInstruction(instruction, out SetPositionToZeroInstruction setPositionZeroInstruction) ? setPositionZeroInstruction : null);
                tmpInstr = tmpInstr ?? (TryParseSetOutputInstruction(instruction, out SetOutputInstruction setOutputInstruction) ? setOutputInstruction : null);
                tmpInstr = tmpInstr ?? (TryParseParametrizationInstruction(instruction, out ParametrizationInstruction paramInstr) ? paramInstr : null);
                tmpInstr = tmpInstr ?? (TryParseTerminatorInstruction(instruction, out Instruction terminationInstruction) ? terminationInstruction : null);
                // This runs even when an earlier parser already matched, and its nested parsing
                // then replaces tmpInstr.
                if (TryParseConditionInstruction(instruction, out ConditionInstruction conditionInstr))
                {
                    // The if-branch is parsed from the same queue and stops at its own terminator,
                    // so each branch must end with redo or exit before the else line.
                    List<Instruction> ifInstructions = ParseInstructionsRecursive(instructions);

                    //if-block terminator
                    if (!(ifInstructions.Last() is ITerminatorInstruction))
                    {
                        throw new FormatException("Terminator error (ITerminatorInstruction)");
                    }

                    //else condition
                    if (!instructions.Dequeue().Contains("else"))
                    {
                        // The line right after the if-branch terminator must contain "else";
                        // Queue.Dequeue throws InvalidOperationException if no line is left.
                        throw new FormatException("\"Else\" mismatch!");
                    }

                    List<Instruction> elseInstructions = ParseInstructionsRecursive(instructions);

                    //else-block terminator
                    if (!(elseInstructions.Last() is ITerminatorInstruction))
                    {
                        throw new FormatException("Terminator error (ITerminatorInstruction)");
                    }

                    //endif instruction
                    if (!instructions.Dequeue().Contains("endif"))
                    {
                        throw new FormatException("\"Endif\" mismatch!");
                    }

                    // Counters are computed from the if-branch only, and the else branch is
                    // appended after it.
                    conditionInstr.CalculateCounters(ifInstructions);
                    childInstrucions.Add(conditionInstr); //condition instruction

                    childInstrucions.AddRange(ifInstructions); //if-block instructions


                    // The else terminator is taken off the branch and appended last through
                    // tmpInstr below, so this level's list ends with it and the loop stops; any
                    // line after endif is left for the caller. Example: "if(...)", "delay(10)",
                    // "redo", "else", "exit", "endif" gives condition, delay, redo, exit.
                    tmpInstr = elseInstructions.Last(); //remove terminator, because terminator is already in ifInstructions.
                    elseInstructions.RemoveAt(elseInstructions.Count - 1);
                    childInstrucions.AddRange(elseInstructions);
                    //else-block instructions and terminator
                }

                if (tmpInstr != null)
                {
                    childInstrucions.Add(tmpInstr);
                }
                else
                {
                    // A line that no parser accepts stops the whole compile.
                    throw new FormatException("Parsing error during compilation!");
                }
            }

            //check if last instruction is termination
            if (childInstrucions.Count == 0 || !(childInstrucions.Last() is ITerminatorInstruction))
            {
                // An empty result, such as a part whose text held only empty lines, is rejected
                // the same way as a missing terminator.
                throw new FormatException("Terminator error (ITerminatorInstruction)");
            }

            return childInstrucions;
        }

        /// <summary>
        /// Expects one text per SequenceFunction index (init, sequence, error), where a null or
        /// empty entry becomes an empty part. A null version becomes 0.0.0.
        /// </summary>
        public FCSequenceInC CompileSequence(Version version, string description, string[] codes)
        {
            FCSequenceInC seqObject = new FCSequenceInC { Version = (version ?? new Version(0, 0, 0)), Description = description };
            List<Instruction>[] functions = new List<Instruction>[3];

            for (int i = 0; i < codes.Length; i++)
            {
                if (String.IsNullOrEmpty(codes[i]))
                {
                    functions[i] = new List<Instruction>();
                    continue;
                }

                //split code per line and enques to parse first instruction
                var instructions = new Queue<string>();
                // CRLF is turned into LF before splitting, so either line ending works. Empty
                // lines are dropped, but lines of only spaces are kept and must still parse.
                foreach (string instruction in codes[i].Replace("\r\n", "\n").Split('\n'))
                {
                    if (!string.IsNullOrEmpty(instruction))
                    {
                        instructions.Enqueue(instruction);
                    }
                }

                functions[i] = ParseInstructionsRecursive(instructions);
            }

            //check if last instruction is redo, exit or exit
            this.CheckTermination(functions);

            //assemble the init function
            this.AssembleSequence(functions[(int)SequenceFunction.Init], functions[(int)SequenceFunction.Sequence], ref seqObject);

            //assemble the error function
            this.AssembleErrorFunction(functions[(int)SequenceFunction.Error], ref seqObject);

            return seqObject;
        }
    }
}
