/*
 * Evaluates arithmetic formulas over doubles with +, -, *, /, unary signs, parentheses, variables
 * and constants. parse turns the text into a list of boxed doubles, strings and parenthesis
 * markers, then checks that the brackets balance. calculateDbl rewrites that list in place,
 * collapsing each group into its value until one double remains. Because evaluation consumes the
 * list, parse must run again before the same instance evaluates with other variable values.
 * Variables found in earlier formulas stay registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DravoTia.calculator
{
    public class Calculator
    {
        private Dictionary<string, Operation> operations = new Dictionary<string, Operation>();
        private Dictionary<string, Function> functions = new Dictionary<string, Function>();
        private Dictionary<string, double> constants = new Dictionary<string, double>();
        /// <summary>
        /// Variable values are substituted only during evaluation, so they can be set after parse
        /// and before calculateDbl.
        /// </summary>
        private Dictionary<string, double> variables = new Dictionary<string, double>();

        /// <summary>
        /// The working token list; parse sets it, and evaluation shrinks it in place until it holds
        /// a single double.
        /// </summary>
        private List<object> tokens;

        /// <summary>
        /// The markers are boxed shorts, so Equals never confuses them with number tokens, which
        /// are boxed doubles, or with strings.
        /// </summary>
        private static object OPEN = (short)'(';
        private static object CLOSE = (short)')';
        private static object SEPARATOR = (short)',';

        /// <summary>
        /// Returns the live dictionary rather than a copy, so a value assigned to a found name here
        /// is used by the next evaluation.
        /// </summary>
        public Dictionary<string, double> getFoundVariables()
        {
            return variables;
        }

        /// <summary>
        /// Must follow parse, because it rewrites the token list. The new name starts at 0, and
        /// Dictionary.Add throws if that name is already registered.
        /// </summary>
        public void replaceVar(string oldVar, string newVar)
        {
            if (variables.ContainsKey(oldVar))
            {
                variables.Remove(oldVar);
            }
            variables.Add(
                newVar,
                0
            );
            int index = tokens.IndexOf(oldVar);
            while (index >= 0)
            {
                tokens.RemoveAt(index);
                tokens.Insert(index, newVar);
                index = tokens.IndexOf(oldVar, index + 1);
            }
        }

        /// <summary>
        /// "+" and "-" are registered both as binary operations and as unary functions, and a
        /// token's position decides which one applies.
        /// </summary>
        public Calculator()
        {
            addOperation("+", new AddOperation());
            addFunction("+", new AddFunction());
            addOperation("-", new SubOperation());
            addFunction("-", new SubFunction());
            addOperation("*", new MulOperation());
            addOperation("/", new DivOperation());
        }

        public void addOperation(string name, Operation operation)
        {
            operations.Add(name, operation);
        }

        public void addFunction(string name, Function function)
        {
            functions.Add(name, function);
        }

        /// <summary>
        /// Add throws on a duplicate name, including a name already registered with 0 while parsing
        /// with extractVars; set such values through getFoundVariables instead.
        /// </summary>
        public void addVariable(String name, double value)
        {
            variables.Add(name, value);
        }

        public void parse(string formula, bool extractVars)
        {
            tokens = tokenize(formula, extractVars);

            // Check whether all parentheses are correct
            int bracketCount = 0;
            foreach (object token in tokens)
            {
                if (OPEN.Equals(token))
                {
                    bracketCount++;
                }
                if (CLOSE.Equals(token))
                {
                    bracketCount--;
                }
                // A closing parenthesis is rejected as soon as it outnumbers the opening ones so
                // far, so ")(" fails at its first token even though the totals match.
                if (bracketCount < 0)
                {
                    throw new ArgumentException("Schliessende Klammer mit fehlender öffnender Klammer");
                }
                if (SEPARATOR.Equals(token) && bracketCount == 0)
                {
                    throw new ArgumentException("Komma ausserhalb Klammern");
                }
            }
            if (bracketCount > 0)
            {
                throw new ArgumentException("Schliessende Klammer fehlt");
            }
            if (bracketCount < 0)
            {
                throw new ArgumentException("Schliessende Klammer zuviel");
            }

            // replace constants
            for (int i = 0, n = tokens.Count; i < n; i++)
            {
                object newValue = null;
                if (constants.ContainsKey(tokens[i].ToString()))
                {
                    newValue = constants[tokens[i].ToString()];
                }
                if (newValue != null)
                {
                    tokens[i] = newValue;
                }
            }
        }

        public void parse(string formula)
        {
            parse(formula, false);
        }

        /// <summary>
        /// Each pass of the private parse reduces from the start of the list, but a leading
        /// parenthesis makes the pass stop at its matching close. For example, (2)+(3) has 7
        /// tokens, becomes the five tokens 2 + ( 3 ) after the first pass, and becomes 5 after the
        /// second. A pass that does not shrink the list throws instead of looping forever.
        /// </summary>
        public double calculateDbl()
        {
            int tokenCount = tokens.Count;
            // An empty formula skips evaluation and ends in the error below, since no single
            // double remains.
            if (tokenCount > 0)
            {
                parse(tokens, 0);
                tokenCount = tokens.Count;
            }
            while (tokenCount > 1)
            {
                parse(tokens, 0);
                if (tokens.Count >= tokenCount)
                {
                    throw new ArgumentException("Die Formel wird nicht vollständig geparst, evtl. wurde eine Operation vergessen?");
                }
                tokenCount = tokens.Count;
            }
            if (tokenCount != 1 || !(tokens[0] is double))
            {
                throw new ArgumentException("Unbekannter Fehler in der Formel");
            }
            return (double)tokens[0];
        }

        /// <summary>
        /// The cast truncates toward zero, so 2.9 gives 2 and -2.7 gives -2.
        /// </summary>
        public int calculateInt()
        {
            return (int)calculateDbl();
        }

        public long calculateLong()
        {
            return (long)calculateDbl();
        }

        /// <summary>
        /// Reduces one group in place, starting at offset. Each segment ended by a close or a
        /// separator collapses to one value, max marks where the next segment begins, and elemCount
        /// counts the segment's tokens so far. A group left with several values is packed into a
        /// double[] at offset, which a preceding unary function can take as its arguments.
        /// </summary>
        private void parse(List<object> formula, int offset)
        {
            // The group's own opening marker is dropped, so the matching close ends this call
            // rather than an outer one.
            if (OPEN.Equals(formula[offset]))
            {
                formula.RemoveAt(offset);
            }
            int max = offset;
            int elemCount = 0;
            bool closedByParenthesis = false;
            while (max + elemCount < formula.Count)
            {
                object curVal = formula[max + elemCount];
                if (OPEN.Equals(curVal))
                {
                    // elemCount is not advanced, so the next iteration sees the nested group's
                    // result at the same position and counts it as one token.
                    parse(formula, max + elemCount);
                }
                else if (CLOSE.Equals(curVal) || SEPARATOR.Equals(curVal))
                {
                    if (elemCount == 0)
                    {
                        throw new ArgumentException("Fehlende Ausdrücke, z.B. leere Klammer");
                    }
                    parse(formula, max, elemCount);
                    formula.RemoveAt(max + 1);

                    max++;
                    elemCount = 0;
                    if (CLOSE.Equals(curVal))
                    {
                        closedByParenthesis = true;
                        break;
                    }
                }
                else
                {
                    elemCount++;
                }
            }
            // A segment that runs to the end of the list without a closing marker is reduced here,
            // as with the whole list 1 + 2 at top level.
            if (!closedByParenthesis && max + elemCount == formula.Count)
            {
                parse(formula, max, elemCount);
                max++;
                elemCount = 0;
            }
            // Close parenthesis when done
            if (offset + 1 != max)
            {
                // Values are copied from the end backwards, so each RemoveAt leaves the lower
                // indices unchanged.
                double[] nVal = new double[max - offset];
                for (int i = max - 1; i >= offset; i--)
                {
                    nVal[i - offset] = (double)formula[i];
                    formula.RemoveAt(i);
                    max--;
                }
                formula.Insert(offset, nVal);
            }
        }

        /// <summary>
        /// Evaluates a flat segment of length tokens in place, leaving one value at offset. It
        /// works in a fixed order: variables first, then unary functions, then binary operations by
        /// priority.
        /// </summary>
        private void parse(List<object> formula, int offset, int length)
        {
            // Look for variables
            for (int i = offset; i < offset + length; i++)
            {
                object curToken = formula[i];
                if (variables.ContainsKey(curToken.ToString()))
                {
                    formula[i] = variables[curToken.ToString()];
                }
            }
            // Look for functions
            for (int i = offset + length - 2; i >= offset; i--)
            {
                // The scan runs right to left, so stacked signs apply innermost first. In 2 - - 3,
                // the second minus follows an operator and negates 3, while the first follows 2
                // and stays binary, giving 5.
                Function function = null;
                if (functions.ContainsKey(formula[i].ToString()))
                {
                    function = functions[formula[i].ToString()];
                }
                if (function != null)
                {
                    // A sign counts as unary only at the start of the segment or after a token
                    // that is neither a number nor an argument array, as with the minus in 2 * -
                    // 3.
                    if (i == offset || !((formula[i - 1] is double) || (formula[i - 1] is double[])))
                    {
                        object arg = formula[i + 1];
                        double[] args = null;
                        if (arg is double)
                        {
                            args = new double[] { (double)arg };
                        }
                        else if (arg is double[])
                        {
                            args = (double[])arg;
                        }
                        else
                        {
                            throw new ArgumentException("Fehlende Argumente für " + function + ", gefunden: " + arg);
                        }
                        if (!function.validNrOfArguments(args.Length))
                        {
                            throw new ArgumentException("Falsche Anzahl Argumente für " + function + ", gefunden: " + args.Length);
                        }

                        formula.RemoveAt(i + 1);
                        formula[i] = function.calculate(args);
                        length--;
                    }
                }
            }
            // Convert operations
            for (int i = offset; i < offset + length; i++)
            {
                object curToken = formula[i];
                if (curToken is string)
                {
                    Operation operation = null;
                    operations.TryGetValue(curToken.ToString(), out operation);
                    // Any string left over, such as an unknown name parsed without extractVars, is
                    // reported as a missing operation.
                    if (operation == null)
                    {
                        throw new ArgumentException("Element " + curToken + " wird wie Operation benutzt, aber eine Operation mit dem Namen gibt es nicht.");
                    }
                    formula[i] = operation;
                }
            }

            // Each round applies every operation of the current top priority, left to right. So 1
            // + 2 * 3 - 4 becomes 1 + 6 - 4, then 7 - 4, then 3.
            while (length > 1)
            {
                int oldLength = length;
                // Look for operation with highest priority
                int maxPriority = int.MinValue;
                for (int i = offset; i < offset + length; i++)
                {
                    object curToken = formula[i];
                    if (curToken is Operation)
                    {
                        maxPriority = Math.Max(maxPriority, ((Operation)curToken).getPriority());
                    }
                }
                // Calculate for operations
                for (int i = offset + 1; i < offset + length - 1; i++)
                {
                    object curToken = formula[i];
                    if (curToken is Operation)
                    {
                        Operation curOperation = (Operation)curToken;
                        if (curOperation.getPriority() == maxPriority)
                        {
                            object left = formula[i - 1];
                            object right = formula[i + 1];
                            if (!(left is double))
                            {
                                throw new ArgumentException("Operation nicht von Zahlen umgeben");
                            }
                            if (!(right is double))
                            {
                                throw new ArgumentException("Operation nicht von Zahlen umgeben");
                            }
                            formula[i] = curOperation.calculate((double)left, (double)right);
                            formula.RemoveAt(i + 1);
                            formula.RemoveAt(i - 1);
                            // After the removals, the result sits at i - 1 and the next operator
                            // at i; the decrement offsets the loop increment so that operator is
                            // checked next.
                            i--;
                            length -= 2;
                        }
                    }
                }
                // No reduction means operands and operators do not alternate, as in 3 + or 2 3,
                // and the round would otherwise repeat forever.
                if (length == oldLength)
                {
                    throw new ArgumentException("Formel kann nicht aufgelöst werden");
                }
            }
        }

        /// <summary>
        /// Splits on whitespace, parentheses, commas and one-character operation names; every other
        /// character accumulates into a block that addBlock turns into a number or a name.
        /// </summary>
        public List<object> tokenize(string formula, bool extractVars)
        {
            List<object> parts = new List<object>();
            int index = 0;
            int fLength = formula.Length;
            string block = "";
            while (index < fLength)
            {
                char c = formula[index];
                if (char.IsWhiteSpace(c))
                {
                    block = addBlock(block, parts, extractVars);
                    index++;
                    continue;
                }
                if (c == '(')
                {
                    block = addBlock(block, parts, extractVars);
                    parts.Add(OPEN);
                    index++;
                    continue;
                }
                if (c == ')')
                {
                    block = addBlock(block, parts, extractVars);
                    parts.Add(CLOSE);
                    index++;
                    continue;
                }
                if (c == ',')
                {
                    block = addBlock(block, parts, extractVars);
                    parts.Add(SEPARATOR);
                    index++;
                    continue;
                }
                if (operations.ContainsKey(c.ToString()))
                {
                    block = addBlock(block, parts, extractVars);
                    parts.Add(c.ToString());
                    index++;
                    continue;
                }
                block += c.ToString();
                index++;
            }
            block = addBlock(block, parts, extractVars);
            return parts;
        }

        private string addBlock(string block, List<object> parts, bool extractVars)
        {
            if (block != "")
            {
                try
                {
                    // double.Parse uses the current culture, so the accepted decimal separator
                    // depends on the machine's settings.
                    double val = double.Parse(block);
                    parts.Add(val);
                }
                catch (Exception e)
                {
                    parts.Add(block);
                    // With extractVars, each new name is registered with value 0 so it can be set
                    // before evaluation; names already known as constants, functions or variables
                    // are not added again.
                    if (!constants.ContainsKey(block) && !functions.ContainsKey(block) && !variables.ContainsKey(block) && extractVars)
                    {
                        variables.Add(block, 0);
                    }
                }
            }
            return "";
        }
    }
}
