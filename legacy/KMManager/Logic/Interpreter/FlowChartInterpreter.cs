/*
 * Compiles a flow chart sequence, given as a three-element string array of newline-separated
 * instruction lines, into instruction lists that SequenceAssembler turns into a SequenceInC.
 * Interpret stores the target system and queues the non-empty lines of each block.
 * ParseInstructionsRecursive then takes lines off the queue, trying each TryParse method in a
 * fixed order and recursing into the then and else branches of conditions. Values are checked
 * against the system's motor and driver data while parsing; bad values throw ArgumentException and
 * bad structure throws FormatException. Features found necessary are gathered in an instance field
 * during one Interpret call, then copied to the caller's set and cleared.
 */
using System;
using System.Collections.Generic;
using Zalretec.KMManager.Data.ADO;
using Zalretec.KMManager.Logging;
using Zalretec.KMManager.Model;
using System.Linq;
using System.Windows;
using Zalretec.KMManager.Logic.Instructions;

namespace Zalretec.KMManager.Logic.Interpreter {
  internal class FlowChartInterpreter : SequenceInterpreter {
    /// <summary>
    /// Filled by the parse methods during one Interpret call, copied into the caller's set at its
    /// end, then emptied so the next call starts fresh.
    /// </summary>
    private HashSet<UserFeature> _NeededFeatures = new HashSet<UserFeature>();
    /// <summary>
    /// Set at the start of Interpret and read by the speed and position checks; when null, both
    /// checks accept any value.
    /// </summary>
    private KMSystem _CurrentSystem;

    /// <summary>
    /// Validation of inputted speed with min/max speed of motor data.
    /// </summary>
    /// <param name="inputSpeed">speed of rotation-node</param>
    /// <returns>true if speed is between min and max value</returns>
    private bool SpeedIsValid(int inputSpeed) {
      // && binds tighter than ||, so this reads as: no system, or |speed| within [Speed_Min,
      // Speed_Max], or speed zero. Example with Min 10, Max 3000: -50 is valid, 5 is not, and 0 is
      // always valid.
      return this._CurrentSystem == null || ((Math.Abs(inputSpeed) <= this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Max.Value) 
        && (Math.Abs(inputSpeed) >= this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Min.Value)
        || (inputSpeed == 0));
    }

    /// <summary>
    /// Validation of inputted position with the maximum position of the driver data.
    /// </summary>
    /// <param name="inputSpeed"></param>
    /// <returns></returns>
    private bool PositionIsValid(int inputSpeed) {
      if (this._CurrentSystem != null) {
        try {
          // The maximum position is the first data point of the driver data whose command contains
          // the fixed key. A missing entry, an empty point list or a non-numeric value throws and
          // lands in the outer catch.
          DriverData maxPos = this._CurrentSystem.Driver.DataList.Find(data => data.Command.Contains("DC#0D#FE#CK"));
          int val = Convert.ToInt32(maxPos.DataPoints[0].Value);
          try {
            // Math.Abs(int.MinValue) throws OverflowException, so that one input is reported
            // invalid rather than accepted. Example: maximum 10000 and input -12000 gives false.
            return Math.Abs(inputSpeed) <= val;
          }
          catch (Exception) {
            return false;
          }
        }
        catch (Exception) {
          // The warning box blocks until dismissed and appears on every check that cannot find the
          // limit, after which the position is accepted unchecked.
          System.Windows.MessageBox.Show("Min/Max position could not be found so position input will not be checked.", "Input Warning: Min/Max position", MessageBoxButton.OK, MessageBoxImage.Warning,
            MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
          return true;
        }
      }
      else {
        return true;
      }
    }

    /// <summary>
    /// Splits the parameters of a instruction in parts.
    /// Parameters are seperated by commas "," but if a comma is enclosed in brackets,
    /// e.g. stuff inside a sub function, they will be ignored.
    /// </summary>
    /// <param name="instruction"></param>
    /// <returns></returns>
    /// <exception cref="FormatException"></exception>
    private List<string> SplitInstructionParametersInParts(string instruction) {
      // Takes the text between the first '(' and the last ')' and splits it at commas only at
      // nesting depth zero. Example: "set(2,50)" gives ["2","50"], and
      // "if(compare(AnalogInput,M,5))" gives the single part "compare(AnalogInput,M,5)". Empty
      // brackets give one empty part.
      var range = new Tuple<int, int>(instruction.IndexOf('(') + 1, instruction.LastIndexOf(')'));
      string inputParameters = instruction.Substring(range.Item1, range.Item2 - range.Item1);
      string input = string.Empty;
      List<string> paraParts = new List<string>();
      // Brackets themselves are kept in the part text, so nested expressions survive intact for
      // later parsing.
      int bracketCount = 0; // to jump all "," within brackets
      for (int i = 0; i < inputParameters.Length; i++) {
        if (inputParameters[i] == '(') {
          bracketCount++;
        }
        else if (inputParameters[i] == ')') {
          bracketCount--;
        }

        if (bracketCount == 0 && (inputParameters[i] == ',')) {
          paraParts.Add(input);
          input = string.Empty;
        }
        else {
          input += inputParameters[i]; // build parameter string
        }
      }
      paraParts.Add(input); // last parameter string

      // A nonzero count means unbalanced brackets inside the parameter text; for example, "a,(b"
      // ends with a count of 1.
      if (bracketCount != 0) {
        FormatException e = new FormatException("Error during instruction parsing (brackets mismatch).");
        Logger.Error(e.Message, e);
        throw e;
      }

      return paraParts;
    }

    /// <summary>
    /// Pattern Match: first integer - parameter number; second integer - parametrized constant;
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="paraInstr"></param>
    /// <returns></returns>
    private bool TryParseParametrizationInstruction(string instruction, out ParametrizationInstruction paraInstr) {
      paraInstr = null;
      // Expects the item number and a 0 to 100 value. A value outside that range throws instead of
      // returning false, so the line is not tried by later parsers.
      if (instruction.Contains("set(")) {
        List<string> paraParts = this.SplitInstructionParametersInParts(instruction);

        if (int.TryParse(paraParts[0], out int itemNumber)
          && int.TryParse(paraParts[1], out int newValue)) {
          if ((newValue < 0) || (100 < newValue)) {
            throw new ArgumentException("Constant for parametrization node is out of border.\n" 
              + $"Value is {newValue} and should be between 0 - 100%.");
          }
          paraInstr = new ParametrizationInstruction(itemNumber, newValue);
          return true;
        }
      }
      return false;
    }

    private bool TryParseTerminatorInstruction(string instruction, out Instruction terminationInstr) {
      terminationInstr = null;
      // Both are matched as substrings anywhere in the line, and redo wins when a line contains
      // both words.
      if (instruction.Contains("redo")) {
        terminationInstr = new RedoInstruction();
      }
      else if (instruction.Contains("exit")) {
        terminationInstr = new ExitInstruction();
      }

      return terminationInstr != null;
    }

    /// <summary>
    /// Pattern Match: integer - value that defines the new delay;
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="delayInstr"></param>
    /// <returns></returns>
    private bool TryParseDelayInstruction(string instruction, out DelayInstruction delayInstr) {
      delayInstr = null;
      if (instruction.Contains("delay(")) {
        List<string> paraParts = this.SplitInstructionParametersInParts(instruction);
        // Only the first part is read; "delay()" yields an empty part, fails TryParse and returns
        // false.
        if (int.TryParse(paraParts.First(), out int value)) {
          delayInstr = new DelayInstruction(value);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Converter: convert AnalogInput between LowerInputLimit and UpperInputLimit limit to a linear output
    /// between LowerOutputLimit and UpperOutputLimit
    /// </summary>
    /// <param name="expression"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    private bool TryParseConverterExpression(string expression, out ConverterBlock result) {
      result = null;
      // Expected form is convert(input, lowerIn, upperIn, lowerOut, upperOut). StartsWith means
      // the expression must begin with the keyword. Non-numeric limits make int.Parse throw
      // FormatException rather than return false.
      if (expression.StartsWith("convert(")) {
        result = new ConverterBlock();

        List<string> parameterParts = this.SplitInstructionParametersInParts(expression);

        string input = parameterParts[0];
        result.LowerInputLimit = int.Parse(parameterParts[1]);
        result.UpperInputLimit = int.Parse(parameterParts[2]);
        result.LowerOutputLimit = int.Parse(parameterParts[3]);
        result.UpperOutputLimit = int.Parse(parameterParts[4]);
        // Running the same parser on the input part detects a nested converter, which is rejected
        // outright.
        if (TryParseConverterExpression(input, out _)) {
          throw new FormatException("Can't parse multiple converter expressions!");
        }

        // AnalogInput is replaced by the C expression that reads the analog input. An integer
        // constant is kept as its text. Anything else returns false, though result stays assigned;
        // callers here ignore it in that case.
        if (input == "AnalogInput") {
          result.Input = "((stAppCSPS.SPSUserVar.KxxFlexUser.K17a.u16_Ain0to24_8d86mVpE * 2269) >> 8)";
        }
        else if (int.TryParse(input, out _)) {
          result.Input = input;
        }
        else {
          return false;
        }

        return true;
      }
      return false;
    }

    private bool TryParseComparatorExpression(string expression, out ComparatorBlock result) {
      result = null;
      // Expected form is compare(input, mode, value) with exactly three top-level parts, where the
      // mode must name a CompareMode member.
      if (expression.StartsWith("compare(")) {
        result = new ComparatorBlock();

        List<string> parameterParts = this.SplitInstructionParametersInParts(expression);
        if (parameterParts.Count != 3) {
          return false;
        }

        var splittedExpression = new Tuple<string, string, string>(parameterParts[0], parameterParts[1], parameterParts[2]);
        // input
        if (splittedExpression.Item1 == "AnalogInput") {
          result.Input = "((stAppCSPS.SPSUserVar.KxxFlexUser.K17a.u16_Ain0to24_8d86mVpE * 2269) >> 8)";
        }
        else if (splittedExpression.Item1 == "CurrentPosition") {
          result.Input = "stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg";
        }
        else if (TryParseConverterExpression(splittedExpression.Item1, out _)) {
          throw new FormatException("Take a converter as input for a comparator is not possible yet.");
        }
        else if (TryParseComparatorExpression(splittedExpression.Item1, out ComparatorBlock cmp)) {
          result.Input = cmp;
        }
        else if (int.TryParse(splittedExpression.Item1, out _)) {
          result.Input = splittedExpression.Item1;
        }
        else {
          return false;
        }

        // mode
        result.Mode = (CompareMode)Enum.Parse(typeof(CompareMode), splittedExpression.Item2);

        // compare value
        if (splittedExpression.Item3 == "AnalogInput") {
          result.CompareValue = "((stAppCSPS.SPSUserVar.KxxFlexUser.K17a.u16_Ain0to24_8d86mVpE * 2269) >> 8)";
        }
        else if (splittedExpression.Item3 == "CurrentPosition") {
          result.CompareValue = "stAppCSPS.SPSUserVar.i32_ActualPos_um_01deg";
        }
        else if (TryParseConverterExpression(splittedExpression.Item3, out _)) {
          throw new FormatException("Take a converter as compare value for a comparator is not possible yet.");
        }
        else if (int.TryParse(splittedExpression.Item3, out _)) {
          result.CompareValue = splittedExpression.Item3;
        }
        else {
          return false;
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// Pattern Match: (integer) - value that defines the new speed;
    ///                AnalogInput - analog input between 0 - 5V the speed is calculated from;
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="rotateInstr"></param>
    /// <returns></returns>
    private bool TryParseRotateInstruction(string instruction, out RotateInstruction rotateInstr) {
      rotateInstr = null;
      if (instruction.Contains("rotate(")) {
        // The inner text is taken whole, not split at commas, so a convert(...) expression with
        // its commas reaches TryParseConverterExpression intact.
        string para = instruction.Substring(instruction.IndexOf('(') + 1);
        para = para.Substring(0, para.LastIndexOf(')'));

        if (para == "AnalogInput") {
          rotateInstr = new RotateInstruction("((stAppCSPS.SPSUserVar.KxxFlexUser.K17a.u16_Ain0to24_8d86mVpE * 2269) >> 8)");
          return true;
        }
        else if (TryParseConverterExpression(para, out ConverterBlock converterBlock)) {
          // Both converter output limits must pass the speed check. With Min 10 and Max 3000,
          // outputs 0 and 2500 pass, while outputs 5 and 2500 throw on the lower limit.
          if (this.SpeedIsValid(converterBlock.LowerOutputLimit)) {
            if (this.SpeedIsValid(converterBlock.UpperOutputLimit)) {
              rotateInstr = new RotateInstruction(converterBlock);
              return true;
            }
            else {
              // These messages dereference _CurrentSystem, which is safe to reach only because
              // SpeedIsValid returns true whenever no system is set.
              throw new ArgumentException("Invalid input in converter block for rotation function.\n"
                + $"Value ({converterBlock.UpperOutputLimit}) is out of bounds.\n" +
                $"(Min: +/-{this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Min.Value}, " +
                $"Max: +/-{this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Max.Value})");
            }
          }
          else {
            throw new ArgumentException("Invalid input in converter block for rotation function.\n"
                + $"Value ({converterBlock.LowerOutputLimit}) is out of bounds.\n" +
                $"(Min: +/-{this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Min.Value}, " +
                $"Max: +/-{this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Max.Value})");
          }
        }
        else if (int.TryParse(para, out int value)) {
          if (this.SpeedIsValid(value)) {
            // The value is checked before scaling. Example: rotate(150) with Max 3000 passes the
            // check and stores 1500.
            value *= 10; // because of simulation
            rotateInstr = new RotateInstruction(value);
            return true;
          }
          else {
            throw new ArgumentException("Invalid input in constant block for rotation function.\n"
              + $"Value ({value}) is out of bounds.\n" +
                $"(Min: +/-{this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Min.Value}, " +
                $"Max: +/-{this._CurrentSystem.Driver.MotorConfigurationParameters.Speed_Max.Value})");
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Pattern Match: (integer) - value that defines the target position
    ///                AnalogInput - analog input between 0 - 5V the target position is calculated from
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="gotoposInst"></param>
    /// <returns></returns>
    private bool TryParseGoToPositionInstruction(string instruction, out GoToPosInstruction gotoposInst) {
      gotoposInst = null;
      // Expected form is goToPos(target, modeIndex, percent, limit, timeout) with exactly five
      // parts. The percent must fit a byte, and limit and timeout must be unsigned.
      if (instruction.Contains("goToPos(")) {
        List<string> paraParts = this.SplitInstructionParametersInParts(instruction);
        if (paraParts.Count == 5 && byte.TryParse(paraParts[2], out byte percent) && uint.TryParse(paraParts[3], out uint limit) && uint.TryParse(paraParts[4], out uint limitTimeOut)) {
          if (percent != 100) { // set to other percent of target speed needs Advanced Path Planning
            // The feature is recorded as soon as these checks pass, before the mode and target are
            // parsed or validated.
            this._NeededFeatures.Add(UserFeature.ADVANCED_PATH_PLANNING);
          }
          if (int.TryParse(paraParts[1], out int modeIndex)) {
            if (int.TryParse(paraParts[0], out int value)) {
              if (this.PositionIsValid(value)) {
                // The mode index is shifted by one before the cast, so index 0 becomes
                // (GoToPosMode)1.
                gotoposInst = new GoToPosInstruction(value, this._CurrentSystem, (GoToPosMode)(modeIndex + 1), percent, limit, limitTimeOut);
                return true;
              }
              else {
                // This branch runs only with a system set. The maximum is read again just for the
                // message, and any failure there shows "undefined".
                string maxPos = string.Empty;
                try {
                  DriverData maxPosData = this._CurrentSystem.Driver.DataList.Find(data => data.Command.Contains("DC#0D#FE#CK"));
                  maxPos = maxPosData.DataPoints[0].Value.ToString();
                }
                catch {
                  maxPos = "undefined";
                }
                throw new ArgumentException("Invalid input in constant block for goToPos function.\n"
                + $"Value ({value}) is out of bounds.\n" +
                $"(Maximum is +/-{maxPos})");
              }
            }
            else if (paraParts[0] == "AnalogInput") {
              gotoposInst = new GoToPosInstruction("((stAppCSPS.SPSUserVar.KxxFlexUser.K17a.u16_Ain0to24_8d86mVpE * 2269) >> 8)", 
                this._CurrentSystem, (GoToPosMode)(modeIndex + 1), percent, limit, limitTimeOut);
              return true;
            }
            else if (this.TryParseConverterExpression(paraParts[0], out ConverterBlock converterBlock)) {
              // Only the larger absolute output limit is checked. Example: outputs -500 and 2000
              // check 2000 against the maximum.
              int analogConvLimit = Math.Max(Math.Abs(converterBlock.UpperOutputLimit), Math.Abs(converterBlock.LowerOutputLimit));
              if (this.PositionIsValid(analogConvLimit)) {
                gotoposInst = new GoToPosInstruction(converterBlock, this._CurrentSystem, (GoToPosMode)(modeIndex + 1), percent, limit, limitTimeOut);
                return true;
              }
              else {
                string maxPos = string.Empty;
                try {
                  DriverData maxPosData = this._CurrentSystem.Driver.DataList.Find(data => data.Command.Contains("DC#0D#FE#CK"));
                  maxPos = maxPosData.DataPoints[0].Value.ToString();
                }
                catch {
                  maxPos = "undefined";
                }
                throw new ArgumentException("Invalid input in converter block for goToPos function.\n"
                  + $"Value ({analogConvLimit}) is out of bounds.\n" +
                  $"(Maximum is +/-{maxPos})");
              }
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Pattern Match: (HomingMode) - defines the mode of the homing node
    ///                (integer) - first parameter of homing node. Speed or sensor number.
    ///                (integer) - second parameter of homing node. Current stall limit or sensor mode.
    ///                (integer) - defines the time out after which the homing will be aborted;
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="homingInstr"></param>
    /// <returns></returns>
    private bool TryParseHomingInstruction(string instruction, out HomingInstruction homingInstr) {
      homingInstr = null;
      if (instruction.Contains("homing(")) {
        // Parameters are taken between the last '(' and the first ')' and split at every comma, so
        // nested brackets are not supported here. Enum.TryParse also accepts a numeric mode
        // string.
        string[] paraParts = instruction.Split('(').Last().Split(')').First().Split(',');
        if (paraParts.Length == 4
          && Enum.TryParse(paraParts[0], out HomingMode mode)
          && int.TryParse(paraParts[1], out int speed)
          && int.TryParse(paraParts[2], out int secondPara)
          && int.TryParse(paraParts[3], out int timeOut)) {
          // Speed must fit a signed byte range of -128 to 127.
          if ((speed < -128) || (127 < speed)) {
            throw new ArgumentException("Speed for Homing-Node is out of border.\n"
              + $"Value is {speed} and should be between -127 and 127 RPM.");
          }
          // The second parameter means different things by mode: ON_STALL takes a 0 to 100
          // percentage, and every other mode takes a sensor value from 0 to 4.
          if (mode == HomingMode.ON_STALL) {
            if ((secondPara < 0) || (100 < secondPara)) {
              throw new ArgumentException("Torque reduction in Homing-On-Stall-Node is out of border.\n"
                + $"Value is {secondPara} and should be between 0 - 100%.");
            }
          }
          if (mode != HomingMode.ON_STALL) {
            if ((secondPara < 0) || (4 < secondPara)) {
              throw new ArgumentException("Sensor input in Homing-On-Sensor-Node is out of border.\n"
                + $"Value is {secondPara} and should be between 0 - 4.");
            }
          }
          // The timeout must fit an unsigned 16-bit value, 0 to 65535.
          if ((timeOut < 0) || ((ushort.MaxValue) < timeOut)) {
            throw new ArgumentException("Timeout in Homing-Node is out of border.\n"
              + $"Value is {timeOut} and should be between 0 and {ushort.MaxValue}ms.");
          }
          if (mode == HomingMode.ON_STALL) { // convert percentage to stall current on SPS and send it to SPS
            // The percentage is scaled to 0 to 15 using Math.Round, which rounds halves to even.
            // For example, 30% gives 4.5, which rounds to 4, and 50% gives 7.5, which rounds to 8.
            secondPara = (int)Math.Round(((double)secondPara * 15) / 100);
          }
          homingInstr = new HomingInstruction(mode, speed, secondPara, timeOut);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Pattern Match: zeroPosition()
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="setPosToZeroInstr"></param>
    /// <returns></returns>
    private bool TryParseSetPositionZeroInstruction(string instruction, out SetPositionToZeroInstruction setPosToZeroInstr) {
      setPosToZeroInstr = null;
      // Any text inside the brackets is ignored.
      if (instruction.Contains("zeroPosition(")) {
        setPosToZeroInstr = new SetPositionToZeroInstruction();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Pattern Match: Sort of resulting states at digital output;
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="outInstr"></param>
    /// <returns></returns>
    private bool TryParseSetOutputInstruction(string instruction, out SetOutputInstruction outInstr) {
      outInstr = null;
      if (instruction.Contains("DO(")) {
        // Each comma-separated part must name a DigitalOutputState, and its position in the list
        // sets its place in the resulting array. One unknown part, including the empty part from
        // "DO()", returns false for the whole line.
        var paraParts = instruction.Split('(').Last().Split(')').First().Split(',');
        var outStates = new List<DigitalOutputState>();
        foreach (var para in paraParts) {
          if (Enum.TryParse(para, out DigitalOutputState state)) {
            outStates.Add(state);
          }
          else {
            return false;
          }
        }
        outInstr = new SetOutputInstruction(outStates.ToArray());
        return true;
      }
      return false;
    }

    /// <summary>
    /// Pattern Match: Setting of compare values;
    /// either a comparator expression or digital input states,
    /// of which at most one may be a flank (RISING or FALLING).
    /// </summary>
    /// <param name="instruction"></param>
    /// <param name="condInstr"></param>
    /// <returns></returns>
    private bool TryParseConditionInstruction(string instruction, out ConditionInstruction condInstr) {
      condInstr = null;
      if (instruction.Contains("if(")) {
        // For if(compare(...)) or if(DI(...)), the whole inner expression arrives as the first
        // part, because its commas sit inside brackets.
        var paraParts = this.SplitInstructionParametersInParts(instruction);
        if (this.TryParseComparatorExpression(paraParts.First(), out ComparatorBlock result)) {
          condInstr = new ConditionInstruction(result);
          return true;
        }
        else if (paraParts.First().StartsWith("DI(")) {
          int transitions = 0; // only one transition is allowed. (SPS programming issues)
          // Splitting again strips DI( ) and separates the individual input states.
          paraParts = this.SplitInstructionParametersInParts(paraParts.First());
          var diStates = new List<DigitalInputState>();
          foreach (var para in paraParts) {
            if (Enum.TryParse(para, out DigitalInputState state)) {
              if ((state == DigitalInputState.RISING) || (state == DigitalInputState.FALLING)) {
                transitions++;
              }

              // The check runs after each count, so DI(RISING,FALLING) throws on the second state.
              // An unknown state name also throws rather than returning false.
              if (transitions > 1) {
                FormatException e = new FormatException("More than one flank-state per digital inputs block is prohibited.");
                Logger.Error(e.Message, e);
                throw e;
              }

              diStates.Add(state);
            }
            else {
              FormatException e = new FormatException("Can't parse condition of condition block");
              Logger.Error(e.Message, e);
              throw e;
            }
          }
          condInstr = new ConditionInstruction(diStates);
          return true;
        }
      }
      return false;
    }

    private List<Instruction> ParseInstructionsRecursive(Queue<string> instructions) {
      var parsedInstr = new List<Instruction>();

      // The loop stops right after a terminator is added. Any following lines, such as the else
      // and endif of an enclosing condition, stay in the queue for the caller to consume.
      while (instructions.Count > 0 && !(parsedInstr.LastOrDefault() is ITerminatorInstruction)) {
        var currentStr = instructions.Dequeue();
        Instruction instr = null;
        // The first matching parser claims the line, and since most use Contains, the order of
        // this chain decides which keyword wins.
        if (this.TryParseDelayInstruction(currentStr, out DelayInstruction delayInstr)) {
          instr = delayInstr;
        }
        else if (this.TryParseRotateInstruction(currentStr, out RotateInstruction rotateInstr)) {
          instr = rotateInstr;
        }
        else if (this.TryParseGoToPositionInstruction(currentStr, out GoToPosInstruction goToPosInstr)) {
          instr = goToPosInstr;
        }
        else if (this.TryParseHomingInstruction(currentStr, out HomingInstruction homingInstr)) {
          instr = homingInstr;
        }
        else if (this.TryParseSetPositionZeroInstruction(currentStr, out SetPositionToZeroInstruction setPosToZeroInstr)){
          instr = setPosToZeroInstr;
        }
        else if (this.TryParseSetOutputInstruction(currentStr, out SetOutputInstruction outInstr)) {
          instr = outInstr;
        }
        else if (this.TryParseParametrizationInstruction(currentStr, out ParametrizationInstruction paraInstr)) {
          instr = paraInstr;
        }
        else if (this.TryParseTerminatorInstruction(currentStr, out Instruction terminationInstr)) {
          instr = terminationInstr;
        }

        // For a condition, the then branch and the else branch are each parsed recursively and
        // must end in a terminator, with else and endif lines expected in between. If the queue
        // runs out first, Dequeue throws InvalidOperationException.
        if (this.TryParseConditionInstruction(currentStr, out ConditionInstruction condInstr)) {
          List<Instruction> condParsed = this.ParseInstructionsRecursive(instructions);
          if (!(condParsed.Last() is ITerminatorInstruction)) {
            throw new FormatException("Terminator error (ITerminatorInstruction)");
          }
          if (!instructions.Dequeue().Contains("else")) {
            throw new FormatException("\"Else\" mismatch!");
          }
          List<Instruction> elseParsed = this.ParseInstructionsRecursive(instructions);
          if (!(elseParsed.Last() is ITerminatorInstruction)) {
            throw new FormatException("Terminator error (ITerminatorInstruction)");
          }
          if (!instructions.Dequeue().Contains("endif")) {
            throw new FormatException("\"Endif\" mismatch!");
          }
          // The resulting layout is condition, then-branch including its terminator, else-branch
          // without its terminator, and finally that terminator added below as instr. Because the
          // list now ends with a terminator, the current level always ends after an endif.
          condInstr.CalculateCounters(condParsed);
          parsedInstr.Add(condInstr);
          parsedInstr.AddRange(condParsed);
          instr = elseParsed.Last();
          elseParsed.RemoveAt(elseParsed.Count - 1);
          parsedInstr.AddRange(elseParsed);
        }

        if (instr != null) {
          parsedInstr.Add(instr);
        }
        else {
          // A line that no parser matched and that is not a condition stops compilation.
          throw new FormatException("Parsing error during compilation!");
        }
      }

      // Every level, including an empty one, must end in a terminator.
      if (parsedInstr.Count == 0 || !(parsedInstr.Last() is ITerminatorInstruction)) {
        throw new FormatException("Terminator error (ITerminatorInstruction)");
      }

      return parsedInstr;
    }

    public override SequenceInC Interpret(Version sequenceVersion,
                                          string sequenceDescription,
                                          object sequence,
                                          KMSystem system,
                                          ref HashSet<UserFeature> neededFeatures) {
      this._CurrentSystem = system;
      // Version and Description are set first, so input that is not a three-element string array
      // returns a sequence with only these filled.
      SequenceInC resultSeq = new SequenceInC() { Version = sequenceVersion, Description = sequenceDescription };
      var flowChartSequences = (sequence as string[]);

      if (flowChartSequences != null && flowChartSequences.Length == 3) {
        var instructionLists = new List<Instruction>[flowChartSequences.Length];
        for (int seqNumber = 0; seqNumber < flowChartSequences.Length; seqNumber++) {
          // A null or empty block gives an empty instruction list, which is still passed on to the
          // termination check.
          if (string.IsNullOrEmpty(flowChartSequences[seqNumber])) {
            instructionLists[seqNumber] = new List<Instruction>();
          }
          else {
            Queue<string> lst = new Queue<string>();
            // CRLF is normalised before splitting. Only truly empty lines are dropped, so a line
            // of spaces reaches the parser.
            string[] subInstructions = flowChartSequences[seqNumber].Replace("\r\n", "\n").Split('\n');
            foreach (var instr in subInstructions) { // filter empty instructions
              if (!string.IsNullOrEmpty(instr)) {
                lst.Enqueue(instr);
              }
            }
            // Parsing stops at the first top-level terminator, and lines still queued after it are
            // not read.
            instructionLists[seqNumber] = this.ParseInstructionsRecursive(lst);
          }
        }

        // The termination check covers all three lists before any assembly. The first two lists
        // are assembled into the sequence and the third into the error function, all writing into
        // the same resultSeq by ref.
        SequenceAssembler.CheckTermination(instructionLists);
        SequenceAssembler.AssembleSequence(instructionLists[0], instructionLists[1], ref resultSeq);
        SequenceAssembler.AssembleErrorFunction(instructionLists[2], ref resultSeq);
      }

      // Merges into the caller's set, so duplicates collapse and features already present are
      // kept.
      foreach (var feature in this._NeededFeatures) {
        neededFeatures.Add(feature);
      }
      this._NeededFeatures.Clear();
      return resultSeq;
    }
  }
}
