/*
 * Turns expression text into a tree of MultiValueExpression nodes by recursive descent, and
 * reports malformed input as an ExpressionParseException holding the zero-based offset of the
 * problem. Parse creates a fresh Parser for each call. Its only state is the text and a cursor
 * that every parsing method moves forward. The methods call one another from weakest to strongest
 * binding (ParseSum, ParseProduct, ParseUnary, ParsePower, ParsePrimary), and parentheses and
 * function arguments loop back into ParseSum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ParameterStructure.Calculations
{
    /// <summary>
    /// Raised when an expression cannot be parsed
    /// </summary>
    public class ExpressionParseException : Exception
    {
        /// <summary>
        /// The (zero-based) position in the expression where the problem was found
        /// </summary>
        public int Position { get; }

        /// <summary>
        /// The parser passes its zero-based cursor here, while its messages quote the same place
        /// counted from one.
        /// </summary>
        public ExpressionParseException(string message, int position) : base(message)
        {
            this.Position = position;
        }
    }

    /// <summary>
    /// Parses calculation expressions into <see cref="MultiValueExpression"/> trees.
    /// Grammar: numbers (invariant culture, e.g. 1.5e3), variables (letters, digits, '_' and '.', starting with a letter or
    /// '_'), the constant pi, parentheses, unary + and -, binary + - * / and ^ (right associative, binds stronger than
    /// unary minus), and functions: the unary operations (sqrt, abs, exp, log/ln, log10, sin, cos, tan, asin, acos, atan,
    /// floor, ceiling, round, transpose, not) and the binary ones (min, max, pow) as well as every operation by its name
    /// (e.g. MatrixMultiply(a, b)).
    /// </summary>
    public static class ExpressionParser
    {
        /// <summary>
        /// Names match in any case, and "log" and "ln" give the same operation; a name missing here
        /// can still be written as the exact enum member name, which ParseFunction tries second.
        /// </summary>
        private static readonly Dictionary<string, MultiValueCalculationUnaryOperation> unaryFunctions =
            new Dictionary<string, MultiValueCalculationUnaryOperation>(StringComparer.OrdinalIgnoreCase)
            {
                { "sqrt", MultiValueCalculationUnaryOperation.Sqrt },
                { "abs", MultiValueCalculationUnaryOperation.Abs },
                { "exp", MultiValueCalculationUnaryOperation.Exp },
                { "log", MultiValueCalculationUnaryOperation.Log },
                { "ln", MultiValueCalculationUnaryOperation.Log },
                { "log10", MultiValueCalculationUnaryOperation.Log10 },
                { "sin", MultiValueCalculationUnaryOperation.Sin },
                { "cos", MultiValueCalculationUnaryOperation.Cos },
                { "tan", MultiValueCalculationUnaryOperation.Tan },
                { "asin", MultiValueCalculationUnaryOperation.Asin },
                { "acos", MultiValueCalculationUnaryOperation.Acos },
                { "atan", MultiValueCalculationUnaryOperation.Atan },
                { "floor", MultiValueCalculationUnaryOperation.Floor },
                { "ceiling", MultiValueCalculationUnaryOperation.Ceiling },
                { "round", MultiValueCalculationUnaryOperation.Round },
                { "transpose", MultiValueCalculationUnaryOperation.MatrixTranspose },
                { "not", MultiValueCalculationUnaryOperation.NegateValues },
            };

        /// <summary>
        /// Used only for calls with exactly two arguments; min and max map to component-wise
        /// operations.
        /// </summary>
        private static readonly Dictionary<string, MultiValueCalculationBinaryOperation> binaryFunctions =
            new Dictionary<string, MultiValueCalculationBinaryOperation>(StringComparer.OrdinalIgnoreCase)
            {
                { "min", MultiValueCalculationBinaryOperation.MatrixComponentMin },
                { "max", MultiValueCalculationBinaryOperation.MatrixComponentMax },
                { "pow", MultiValueCalculationBinaryOperation.Pow },
            };

        /// <summary>
        /// Parses an expression
        /// </summary>
        /// <returns>The root of the expression tree</returns>
        /// <exception cref="ExpressionParseException">The expression is empty or not well formed</exception>
        public static MultiValueExpression Parse(string expression)
        {
            // Null, empty and whitespace-only text all fail here at position 0, before a parser
            // exists.
            if (string.IsNullOrWhiteSpace(expression))
                throw new ExpressionParseException("The expression is empty", 0);

            var parser = new Parser(expression);
            // ParseSum consumes the longest well-formed prefix and stops without error at a
            // character it cannot use, such as the ')' in "a)".
            var result = parser.ParseSum();
            parser.SkipWhitespace();
            // This check catches such leftovers: for "a b" the cursor stays at 2, so the message
            // names 'b' at position 3.
            if (!parser.AtEnd)
                throw new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "Unexpected '{0}' at position {1}",
                    parser.Current, parser.Position + 1), parser.Position);
            return result;
        }

        private class Parser
        {
            private readonly string text;
            public int Position { get; private set; }

            public Parser(string text)
            {
                this.text = text;
            }

            public bool AtEnd => this.Position >= this.text.Length;
            /// <summary>
            /// Reading at the end throws, so every caller tests AtEnd first.
            /// </summary>
            public char Current => this.text[this.Position];

            public void SkipWhitespace()
            {
                while (!AtEnd && char.IsWhiteSpace(Current))
                    Position++;
            }

            /// <summary>
            /// Whitespace is skipped first, so operators may have spaces around them; on a mismatch
            /// the cursor stays past that whitespace.
            /// </summary>
            private bool Accept(char c)
            {
                SkipWhitespace();
                if (!AtEnd && Current == c)
                {
                    Position++;
                    return true;
                }
                return false;
            }

            private void Expect(char c)
            {
                if (!Accept(c))
                {
                    // At the end there is no character to quote, so the message says so instead.
                    if (AtEnd)
                        throw new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "'{0}' expected at the end", c), Position);
                    throw new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "'{0}' expected at position {1}", c, Position + 1), Position);
                }
            }

            /// <summary>
            /// A loop instead of right recursion makes equal operators group from the left: "a-b-c"
            /// becomes Subtract(Subtract(a, b), c).
            /// </summary>
            public MultiValueExpression ParseSum()
            {
                var left = ParseProduct();
                while (true)
                {
                    if (Accept('+'))
                        left = new MultiValueExpressionBinary(MultiValueCalculationBinaryOperation.Add, left, ParseProduct());
                    else if (Accept('-'))
                        left = new MultiValueExpressionBinary(MultiValueCalculationBinaryOperation.Subtract, left, ParseProduct());
                    else
                        return left;
                }
            }

            /// <summary>
            /// Same left grouping one level tighter, with each operand going through ParseUnary, so
            /// "2*-3" is accepted.
            /// </summary>
            private MultiValueExpression ParseProduct()
            {
                var left = ParseUnary();
                while (true)
                {
                    if (Accept('*'))
                        left = new MultiValueExpressionBinary(MultiValueCalculationBinaryOperation.Multiply, left, ParseUnary());
                    else if (Accept('/'))
                        left = new MultiValueExpressionBinary(MultiValueCalculationBinaryOperation.Divide, left, ParseUnary());
                    else
                        return left;
                }
            }

            private MultiValueExpression ParseUnary()
            {
                // The operand comes from ParseUnary, which reaches ParsePower, so "-2^2" becomes
                // Negative(Pow(2, 2)) and evaluates to -4.
                if (Accept('-'))
                {
                    var operand = ParseUnary();
                    // Constants are folded instead of wrapped: "-3" yields the constant -3, "--3"
                    // yields 3, and "-(4)" yields -4 because parentheses return their inner node.
                    if (operand is MultiValueExpressionDoubleConstant constant)
                        return new MultiValueExpressionDoubleConstant(-constant.Value);
                    return new MultiValueExpressionUnary(MultiValueCalculationUnaryOperation.Negative, operand);
                }
                if (Accept('+'))
                    return ParseUnary();
                return ParsePower();
            }

            private MultiValueExpression ParsePower()
            {
                var basis = ParsePrimary();
                // The exponent goes through ParseUnary, which calls back into ParsePower, so
                // "2^3^2" becomes Pow(2, Pow(3, 2)) and "2^-1" is allowed.
                if (Accept('^'))
                    return new MultiValueExpressionBinary(MultiValueCalculationBinaryOperation.Pow, basis, ParseUnary());
                return basis;
            }

            private MultiValueExpression ParsePrimary()
            {
                SkipWhitespace();
                // Reached for input such as "a+" or "(", where an operand is missing.
                if (AtEnd)
                    throw new ExpressionParseException("The expression ends too early", Position);

                if (Accept('('))
                {
                    // Parentheses restart at the lowest precedence and add no node of their own.
                    var inner = ParseSum();
                    Expect(')');
                    return inner;
                }

                char c = Current;
                // A leading dot starts a number, so ".5" reads as 0.5.
                if (char.IsDigit(c) || c == '.')
                    return ParseNumber();
                if (char.IsLetter(c) || c == '_')
                {
                    int start = Position;
                    var name = ParseIdentifier();
                    // Accept skips whitespace, so "sin (x)" is a call too; start keeps the name's
                    // offset for errors.
                    if (Accept('('))
                        return ParseFunction(name, start);
                    // The call check comes first, so "pi(x)" is tried as a function; any other
                    // bare name, including one with dots, becomes a parameter.
                    if (string.Equals(name, "pi", StringComparison.OrdinalIgnoreCase))
                        return new MultiValueExpressionDoubleConstant(Math.PI);
                    return new MultiValueExpressionParameter(name);
                }

                throw new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "Unexpected '{0}' at position {1}", c, Position + 1), Position);
            }

            private string ParseIdentifier()
            {
                int start = Position;
                // Dots belong to identifiers, so "room.area" is one parameter name.
                while (!AtEnd && (char.IsLetterOrDigit(Current) || Current == '_' || Current == '.'))
                    Position++;
                return this.text.Substring(start, Position - start);
            }

            private MultiValueExpression ParseNumber()
            {
                int start = Position;
                // Digits and dots are taken in any order, so "1.2.3" or a lone "." becomes one
                // token that TryParse rejects below.
                while (!AtEnd && (char.IsDigit(Current) || Current == '.'))
                    Position++;
                // An exponent needs at least one digit after the 'e' and optional sign; otherwise
                // the cursor returns to the 'e', so for "2e" Parse reports 'e' as unexpected.
                if (!AtEnd && (Current == 'e' || Current == 'E'))
                {
                    int save = Position;
                    Position++;
                    if (!AtEnd && (Current == '+' || Current == '-'))
                        Position++;
                    if (!AtEnd && char.IsDigit(Current))
                    {
                        while (!AtEnd && char.IsDigit(Current))
                            Position++;
                    }
                    else
                        Position = save;
                }
                var token = this.text.Substring(start, Position - start);
                // The invariant culture makes '.' the decimal separator whatever the machine
                // settings.
                if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    throw new ExpressionParseException(string.Format(CultureInfo.InvariantCulture, "'{0}' at position {1} is no number", token, start + 1), start);
                return new MultiValueExpressionDoubleConstant(value);
            }

            private MultiValueExpression ParseFunction(string name, int start)
            {
                var arguments = new List<MultiValueExpression>();
                // An immediate ')' gives zero arguments, which no function below accepts, so "f()"
                // always fails.
                if (!Accept(')'))
                {
                    do
                    {
                        // Each argument is a full expression; a trailing comma as in "max(a,)"
                        // makes ParsePrimary fail on the ')'.
                        arguments.Add(ParseSum());
                    } while (Accept(','));
                    Expect(')');
                }

                // The dictionary lookup ignores case; only on a miss is the name tried as an enum
                // member name, with case kept. If the argument count does not match, the name is
                // still tried as a binary function before the error.
                if ((unaryFunctions.TryGetValue(name, out var unary) || Enum.TryParse(name, false, out unary)) && arguments.Count == 1)
                    return new MultiValueExpressionUnary(unary, arguments[0]);
                if ((binaryFunctions.TryGetValue(name, out var binary) || Enum.TryParse(name, false, out binary)) && arguments.Count == 2)
                    return new MultiValueExpressionBinary(binary, arguments[0], arguments[1]);

                throw new ExpressionParseException(string.Format(CultureInfo.InvariantCulture,
                    "Unknown function {0} with {1} argument(s) at position {2}", name, arguments.Count, start + 1), start);
            }
        }
    }
}
