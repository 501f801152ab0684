/*
 * Evaluates a text formula for a given input number, which the formula refers to as x.
 * ApplyFormula runs a fixed pipeline: operator symbols are padded with spaces, parentheses are
 * unfolded into a list of flat sub-expressions where each group is replaced by a "<n>" reference
 * to its index, each sub-expression is split into operand strings and Operation values, and the
 * sub-expressions are evaluated in list order. Inner groups always get lower indices than the
 * expressions containing them, so each reference is computed before its parent needs it. The last
 * result is the value of the whole formula, and failures surface as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.Formulator.Logic
{
    public static class Formulator
    {
        /// <summary>
        /// Potenzial is the "^" power operator; And and Or are bitwise operators written as the
        /// words AND and OR.
        /// </summary>
        private enum Operation { Addition, Subtraction, Multiplication, Division, And, Or, Potenzial }

        /// <summary>
        /// Surrounds every +, -, *, / and ^ with spaces so the later split on spaces yields them as
        /// separate tokens, e.g. "2*x+1" becomes "2 * x + 1". Parentheses are left as they are.
        /// </summary>
        private static string FirstNormalization(string toNormalize)
        {
            string normalized = string.Empty;

            for (int index = 0; index < toNormalize.Length; index++)
            {
                if (toNormalize[index] == '+' || toNormalize[index] == '-' || toNormalize[index] == '*' || toNormalize[index] == '/' || toNormalize[index] == '^')
                    normalized += $" {toNormalize[index]} ";

                else
                    normalized += toNormalize[index];
            }

            // Padding next to existing spaces produces runs of two or more, so replacement repeats
            // until only single spaces remain.
            while (normalized.Contains("  "))
                normalized = normalized.Replace("  ", " ");

            return normalized;
        }

        /// <summary>
        /// Consumes formula from the front, collecting characters into the current part; the ref
        /// parameter lets nested calls advance the same shared string. On "(" it recurses and
        /// appends "&lt;n&gt;" with the index the inner group received in parts; on ")" or at end
        /// of input it stores the part and returns its index. For "2 * (x + 1)" parts becomes ["x +
        /// 1", "2 * &lt;0&gt;"] and 1 is returned.
        /// </summary>
        private static int ParseFormulaRecursive(ref string formula, IList<string> parts)
        {
            string part = string.Empty;
            while (formula != string.Empty)
            {
                if (formula[0] == '(')
                {
                    formula = formula.Substring(1);
                    part += $"<{ParseFormulaRecursive(ref formula, parts)}>";
                    continue;
                }
                if (formula[0] == ')')
                {
                    formula = formula.Substring(1);
                    parts.Add(part);
                    return parts.Count - 1;
                }
                part += formula[0];
                formula = formula.Substring(1);
            }
            // Reached for the outermost expression, and also when a "(" has no matching ")", in
            // which case the open group simply ends at end of input.
            parts.Add(part);
            return parts.Count - 1;
        }

        /// <summary>
        /// Builds one token list per part, in the same order, so part indices still match the
        /// "&lt;n&gt;" references.
        /// </summary>
        private static List<List<object>> PrepareParts(List<string> partsList)
        {
            List<List<object>> superList = new List<List<object>>();
            foreach (string rawPart in partsList)
            {
                List<object> list = new List<object>();
                // Blank tokens from leading, trailing or repeated spaces are dropped.
                foreach (string str in rawPart.Split(' ').Where(str => !string.IsNullOrEmpty(str) && !string.IsNullOrWhiteSpace(str)))
                {
                    // Upper-casing lets "and", "Or" and "x" match in any case; anything that is
                    // not an operator, including numbers, x and "<n>" references, stays a string
                    // for later resolution.
                    switch (str.ToUpper())
                    {
                        case "+":
                            list.Add(Operation.Addition);
                            break;
                        case "-":
                            list.Add(Operation.Subtraction);
                            break;
                        case "*":
                            list.Add(Operation.Multiplication);
                            break;
                        case "/":
                            list.Add(Operation.Division);
                            break;
                        case "AND":
                            list.Add(Operation.And);
                            break;
                        case "OR":
                            list.Add(Operation.Or);
                            break;

                        case "X":
                            list.Add(str);
                            break;

                        case "^":
                            list.Add(Operation.Potenzial);
                            break;

                        default:
                            list.Add(str);
                            break;
                    }
                }
                superList.Add(list);
            }
            return superList;
        }

        /// <summary>
        /// Replaces string tokens in place with doubles. x in any case becomes value. Decimal text
        /// is parsed with the invariant culture, so "." is the decimal point and "," a thousands
        /// separator. Text containing "0x" is read as hexadecimal from after its last "x", e.g.
        /// "0xFF" gives 255. Tokens matching none of these stay strings.
        /// </summary>
        private static void InterpretNumbers(List<object> list, double value)
        {
            for (int index = 0; index < list.Count; index++)
            {
                if (list[index] is string item)
                {
                    if (item.ToUpper() == "X")
                    {
                        list[index] = value;
                        continue;
                    }
                    if (double.TryParse(item, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out double d))
                    {
                        list[index] = d;
                        continue;
                    }
                    if (item.Contains("0x") && Int64.TryParse(item.Split('x').Last(), System.Globalization.NumberStyles.HexNumber, null, out Int64 parsed))
                    {
                        list[index] = (double)parsed;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Swaps each "&lt;n&gt;" token for results[n], the already computed value of group n.
        /// </summary>
        private static void FillInPlaceholderValues(List<object> list, List<double> results)
        {
            for (int index = 0; index < list.Count; index++)
            {
                if (list[index] is string st && st.Contains("<") && st.Contains(">"))
                    list[index] = results[int.Parse(st.Replace("<", "").Replace(">", ""))];
            }
        }

        /// <summary>
        /// Reduces the token list in place to one double, with one pass per precedence level in
        /// this order: ^, then AND/OR, then * and /, then + and -, each left to right. For [2, +,
        /// 3, *, 4] the multiplication pass gives [2, +, 12] and the addition pass [14].
        /// </summary>
        private static double CalculateValue(List<object> list)
        {
            // A two-token list is only accepted as a negated number, e.g. [-, 5] becomes [-5].
            if (list.Count == 2)
            {
                if (list[0] is Operation op && op == Operation.Subtraction && list[1] is double d)
                {
                    list.RemoveAt(1);
                    list[0] = d * -1;
                }
                else
                    throw new Exception();
            }

            while (list.Count > 1)
            {
                int countBefore = list.Count;
                for (int index = 0; index < list.Count; index++)
                {
                    if (list[index] is Operation op && op == Operation.Potenzial)
                    {
                        list[index - 1] = Math.Pow(Convert.ToDouble(list[index - 1]), Convert.ToDouble(list[index + 1]));
                        list.RemoveAt(index);
                        list.RemoveAt(index);
                        // Stepping back keeps the scan on the merged value, so chains fold left to
                        // right: 2 ^ 3 ^ 2 is (2^3)^2 = 64.
                        index--;
                    }
                }
                for (int index = 0; index < list.Count; index++)
                {
                    if (list[index] is Operation op && (op == Operation.And || op == Operation.Or))
                    {
                        // Convert.ToUInt32 rounds fractional operands and throws for values
                        // outside the unsigned 32-bit range; the bitwise result is stored back as
                        // a double.
                        list[index - 1] = Convert.ToDouble(op == Operation.And ? Convert.ToUInt32(list[index - 1]) & Convert.ToUInt32(list[index + 1]) : Convert.ToUInt32(list[index - 1]) | Convert.ToUInt32(list[index + 1]));
                        list.RemoveAt(index);
                        list.RemoveAt(index);
                        index--;
                    }
                }
                for (int index = 0; index < list.Count; index++)
                {
                    if (list[index] is Operation op && (op == Operation.Multiplication || op == Operation.Division))
                    {
                        list[index - 1] = op == Operation.Multiplication ? Convert.ToDouble(list[index - 1]) * Convert.ToDouble(list[index + 1]) : Convert.ToDouble(list[index - 1]) / Convert.ToDouble(list[index + 1]);
                        list.RemoveAt(index);
                        list.RemoveAt(index);
                        index--;
                    }
                }
                for (int index = 0; index < list.Count; index++)
                {
                    if (list[index] is Operation op && (op == Operation.Addition || op == Operation.Subtraction))
                    {
                        // A leading + or - has no left operand and is applied to the number after
                        // it, e.g. [-, 10] becomes [-10].
                        if (index == 0)
                        {
                            list[0] = op == Operation.Addition ? Convert.ToDouble(list[1]) : Convert.ToDouble(list[1]) * -1;
                            list.RemoveAt(1);
                            continue;
                        }
                        list[index - 1] = op == Operation.Addition ? Convert.ToDouble(list[index - 1]) + Convert.ToDouble(list[index + 1]) : Convert.ToDouble(list[index - 1]) - Convert.ToDouble(list[index + 1]);
                        list.RemoveAt(index);
                        list.RemoveAt(index);
                        index--;
                    }
                }
                // If a full round removed nothing, as with [1, 2, 3], the tokens cannot be
                // combined, and throwing stops an endless loop.
                if (list.Count == countBefore)
                    throw new Exception();
            }

            // An unresolved token such as an unknown word throws here; an empty list makes First
            // throw.
            if (list.First().GetType() != typeof(Double))
                throw new Exception();

            return (double)list.First();
        }

        /// <summary>
        /// Evaluates parts in list order and appends each result, so later parts can read earlier
        /// ones through "&lt;n&gt;"; the last result belongs to the top-level expression.
        /// </summary>
        private static double CalcualteValues(double value, List<List<object>> superList)
        {
            List<double> results = new List<double>();

            foreach (List<object> list in superList)
            {
                InterpretNumbers(list, value);
                FillInPlaceholderValues(list, results);
                results.Add(CalculateValue(list));
            }

            return results.LastOrDefault();
        }

        /// <summary>
        /// Writes each token list on its own indented line with every token in brackets.
        /// </summary>
        private static void Print(List<List<object>> superList)
        {
            foreach (List<object> list in superList)
            {
                Console.Write("\t\t>");
                foreach (object obj in list)
                    Console.Write($" [{obj.ToString()}]");
                Console.WriteLine();
            }
        }

        public static double ApplyFormula(double value, string formula)
        {
            // A null, empty or whitespace-only formula returns value unchanged.
            if (string.IsNullOrEmpty(formula) || string.IsNullOrWhiteSpace(formula))
                return value;

            formula = FirstNormalization(formula);

            List<string> list = new List<string>();
            // The returned index is not needed, because the top-level part is always added last.
            ParseFormulaRecursive(ref formula, list);

            List<List<object>> superList = PrepareParts(list);

            return CalcualteValues(value, superList);
        }
    }
}
