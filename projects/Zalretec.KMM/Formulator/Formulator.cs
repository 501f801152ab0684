/*
 * Evaluates an arithmetic formula string against an input value, which takes the place of X.
 * ApplyFormula first spaces out the operator symbols. ParseFormulaRecursive then stores each
 * parenthesized group as its own string, inner groups first, and writes an index token like "<0>"
 * in the enclosing text. PrepareParts turns each group into a token list of operators and raw
 * strings. CalcualteValues evaluates the groups in list order, turning numbers and X into doubles
 * and index tokens into earlier results, so the last result is the value of the whole formula.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.Formulator
{
    public static class Formulator
    {
        /// <summary>
        /// Puts single spaces around each of + - * / ^ and then collapses runs of spaces, so "2*x"
        /// becomes "2 * x"; word operators like AND must already be separated by spaces.
        /// </summary>
        private static string FirstNormalization(string toNormalize)
        {
            var endresult = string.Empty;

            for(int i = 0; i < toNormalize.Length; i++)
            {
                if (toNormalize[i] == '+' || toNormalize[i] == '-' || toNormalize[i] == '*' || toNormalize[i] == '/' || toNormalize[i] == '^')
                {
                    endresult += string.Concat(" ", toNormalize[i].ToString(), " ");
                }
                else
                {
                    endresult += toNormalize[i].ToString();
                }
            }

            // A single Replace pass can still leave doubled spaces, for example four spaces become
            // two, so it repeats until none remain.
            while (endresult.Contains("  "))
            {
                endresult = endresult.Replace("  ", " ");
            }

            return endresult;
        }

        /// <summary>
        /// Consumes the formula from the front through ref, so when a nested call returns, the
        /// caller carries on after the matching ")". A group is added to parts when its ")" or the
        /// end of the text is reached, so inner groups get lower indexes than their parents.
        /// Example: "2 * (x + 1)" stores "x + 1" at 0 and then "2 * &lt;0&gt;" at 1.
        /// </summary>
        private static int ParseFormulaRecursive(ref string formula, IList<string> parts)
        {
            var tempPart = string.Empty;

            while(formula != string.Empty)
            {
                if(formula[0] == '(')
                {
                    formula = formula.Substring(1);

                    tempPart += "<" + ParseFormulaRecursive(ref formula, parts).ToString() + ">";
                }
                else if(formula[0] == ')')
                {
                    formula = formula.Substring(1);

                    parts.Add(tempPart);
                    return parts.Count - 1;
                }
                else
                {
                    tempPart += formula[0].ToString();
                    formula = formula.Substring(1);
                }
            }

            // Reached at the end of the text, which makes the top-level group the last entry in
            // parts.
            parts.Add(tempPart);
            return parts.Count - 1;
        }

        /// <summary>
        /// Splits each group on spaces, drops blank pieces, and maps the operator symbols and the
        /// words AND/OR in any case to Operation values. Everything else, including X, numbers and
        /// "&lt;n&gt;" tokens, stays as a string for the later passes, and the output keeps the
        /// order of partsList so the token indexes still match.
        /// </summary>
        private static List<List<object>> PrepareParts(List<string> partsList)
        {
            var superList = new List<List<object>>();

            foreach(var part in partsList)
            {
                var currentList = new List<object>();

                foreach(var element in part.Split(' ').Where(str => !string.IsNullOrEmpty(str) && !string.IsNullOrWhiteSpace(str)))
                {
                    switch(element.ToUpper())
                    {
                        case "+":
                            currentList.Add(Operation.Addition);
                            break;
                        case "-":
                            currentList.Add(Operation.Subtraction);
                            break;
                        case "*":
                            currentList.Add(Operation.Multiplication);
                            break;
                        case "/":
                            currentList.Add(Operation.Division);
                            break;
                        case "AND":
                            currentList.Add(Operation.And);
                            break;
                        case "OR":
                            currentList.Add(Operation.Or);
                            break;
                        case "^":
                            currentList.Add(Operation.Potenzial);
                            break;
                        case "X":
                            currentList.Add(element);
                            break;
                        default:
                            currentList.Add(element);
                            break;
                    }
                }

                superList.Add(currentList);
            }

            return superList;
        }

        /// <summary>
        /// Replaces X in any case with the input value, then invariant-culture decimals, then
        /// strings containing "0x", read as hex from the text after the last 'x', so "0x1F" gives
        /// 31. Strings that match none of these, such as "&lt;n&gt;" tokens, are left as strings.
        /// </summary>
        private static void InterpretNumbers(List<object> list, double value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is string s)
                {
                    if (s.ToUpper() == "X")
                    {
                        list[i] = value;
                    } else if (double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double thisResult))
                    {
                        list[i] = thisResult;
                    }
                    else if (s.Contains("0x") && long.TryParse(s.Split('x').Last(), System.Globalization.NumberStyles.HexNumber, null, out long ret))
                    {
                        list[i] = Convert.ToDouble(ret);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps each "&lt;n&gt;" token for results[n]. This works because groups are evaluated in
        /// parts order and a nested group always has a lower index than its parent, so its result
        /// already exists.
        /// </summary>
        private static void FillInPlaceholderValues(List<object> list, List<double> results)
        {
            for(int i = 0; i < list.Count; i++)
            {
                if(list[i] is string s)
                {
                    if(s.Contains("<") && s.Contains(">"))
                    {
                        list[i] = results[int.Parse(s.Replace("<", "").Replace(">", ""))];
                    }
                }
            }
        }

        /// <summary>
        /// Reduces the token list in place by precedence passes: power, then AND/OR, then
        /// multiply/divide, then add/subtract, each pass working left to right. Each fold stores "a
        /// op b" at position i-1 and removes the operator and b.
        /// </summary>
        private static double CalculateValue(List<object> list)
        {
            // A two-element list is only accepted as the negation of a number, so [-, 5] becomes
            // [-5]; anything else throws.
            if(list.Count == 2)
            {
                if(list[0] is Operation op && op == Operation.Subtraction && list[1] is double d)
                {
                    list.RemoveAt(1);
                    list[0] = d * -1;
                }
                else
                {
                    throw new Exception();
                }
            }

            
            while (list.Count > 1)
            {
                var countBefore = list.Count;

                #region Potenz

                for (int i = 0; i < list.Count; i++)
                {
                    if(list[i] is Operation op2 && op2 == Operation.Potenzial)
                    {
                        list[i - 1] = Math.Pow(Convert.ToDouble(list[i - 1]), Convert.ToDouble(list[i + 1]));

                        list.RemoveAt(i);
                        list.RemoveAt(i);

                        // Stepping back keeps the index on the folded value, so chains evaluate
                        // left to right: 2 ^ 3 ^ 2 gives (2^3)^2 = 64.
                        i--;
                    }
                }

                #endregion

                #region AND/OR

                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] is Operation op2 && (op2 == Operation.And || op2 == Operation.Or))
                    {
                        // Both operands are converted to 32-bit unsigned integers and the result
                        // is stored back as a double; 6 AND 3 gives 2 and 6 OR 3 gives 7.
                        list[i - 1] = Convert.ToDouble(op2 == Operation.And ? (Convert.ToUInt32(list[i - 1]) & Convert.ToUInt32(list[i + 1])) : (Convert.ToUInt32(list[i - 1]) | Convert.ToUInt32(list[i + 1])));

                        list.RemoveAt(i);
                        list.RemoveAt(i);

                        i--;
                    }
                }

                #endregion

                #region Multiply/Divide

                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] is Operation op2 && (op2 == Operation.Multiplication || op2 == Operation.Division))
                    {
                        list[i-1] = op2 == Operation.Multiplication ? Convert.ToDouble(list[i -1]) * Convert.ToDouble(list[i + 1]) : Convert.ToDouble(list[i - 1]) / Convert.ToDouble(list[i + 1]);

                        list.RemoveAt(i);
                        list.RemoveAt(i);

                        i--;
                    }
                }

                #endregion

                #region Add/Subtract

                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] is Operation op2 && (op2 == Operation.Addition || op2 == Operation.Subtraction))
                    {
                        // A leading minus negates the next operand, and continue then moves on to
                        // index 1. Example: [-, 2, +, 3] becomes [-2, +, 3] and then [1].
                        if (i == 0 && op2 == Operation.Subtraction)
                        {
                            list[0] = Convert.ToDouble(list[1]) * -1;
                            list.RemoveAt(1);
                            continue;
                        }

                        list[i -1] = (op2 == Operation.Addition ? Convert.ToDouble(list[i - 1]) + Convert.ToDouble(list[i + 1]) : Convert.ToDouble(list[i -1]) - Convert.ToDouble(list[i + 1]));

                        list.RemoveAt(i);
                        list.RemoveAt(i);

                        i--;
                    }
                }

                #endregion

                // When a full round folds nothing, the list cannot shrink any further, so it
                // throws instead of looping forever.
                if (list.Count == countBefore)
                {
                    throw new Exception();
                }
            }

            // The single element left must be a double; a leftover string or operation throws.
            var e = list.First(); 
            return list.First().GetType() == typeof(double) ? (double)e : throw new Exception();
        }

        /// <summary>
        /// Each group's result is appended so that later groups can refer to it. The method returns
        /// the last result, which belongs to the top-level group, or 0 when there are no groups.
        /// </summary>
        private static double CalcualteValues(double value, List<List<object>> superList)
        {
            var results = new List<double>();

            foreach(var current in superList)
            {
                InterpretNumbers(current, value);
                FillInPlaceholderValues(current, results);

                results.Add(CalculateValue(current));
            }

            return results.LastOrDefault();
        }

        /// <summary>
        /// Writes each group's tokens to the console, one group per line, with each token in
        /// brackets.
        /// </summary>
        private static void Print(List<List<object>> superList)
        {
            foreach(var current in superList)
            {
                Console.Write("\t\t>");

                foreach(var element in current)
                {
                    Console.Write(" [" + element.ToString() + "]");
                }

                Console.WriteLine();
            }
        }

        /// <summary>
        /// A null, empty or whitespace formula returns the value unchanged. Example:
        /// 3.0.ApplyFormula("2 * (x + 1)") gives 8.
        /// </summary>
        public static double ApplyFormula(this double value, string formula)
        {
            if(string.IsNullOrEmpty(formula) || string.IsNullOrWhiteSpace(formula))
            {
                return value;
            }

            formula = FirstNormalization(formula);
            var partsList = new List<string>();
            // The returned index is not needed here, since the top-level group always ends up last
            // in partsList.
            ParseFormulaRecursive(ref formula, partsList);
            var superList = PrepareParts(partsList);
            return CalcualteValues(value, superList);
        }
    }
}
