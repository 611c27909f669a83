/*
 * Evaluates an infix expression string in a chosen input base and returns the result in another
 * base, optionally limited to 8, 16 or 32 bits. Reading Result runs three stages on the current
 * Expression. ParseExpression splits the text into lexems, GetRPNExpression reorders them into
 * reverse Polish form, and Calculate evaluates that queue on a stack of base-10 strings through
 * Operand arithmetic. ExpressionBase, ResultBase, Dimension and Expression must be set before
 * Result or RPNExpression is read, since every stage reads them. Errors are reported as
 * CalcException codes.
 */
using System;
using System.Collections.Generic;

// lexem - лексема - элементарная единица формирования выражения, символ, операнд, функция и т.д.

namespace Calculator
{
    public class Calculator
    {
        /// <summary>
        /// Kinds returned by GetLexemType. Error means the text matches no lexem yet, and Empty
        /// means the text is the empty string.
        /// </summary>
        public enum LexemType
        {
            Operator,
            Operand,
            Function,
            LeftBracket,
            RightBracket,
            Semi,
            Error,
            Empty
        }

        /// <summary>
        /// Index-aligned with FunctionCapacity: the name at position i takes FunctionCapacity[i]
        /// arguments. POW takes 2 and SQRT takes 1.
        /// </summary>
        private static string[] Functions = new string[] { "POW", "SQRT", "ROOT", "LOG", "LN", "LG", "ROUND", "FLOOR", "ABS", "SIN", "COS", "TAN", "ASIN", "ACOS", "ATAN", "ROL", "ROR", "LOW", "HI" };
        private static int[] FunctionCapacity = new int[] { 2, 1, 2, 2, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 2, 2, 1, 1 };
        /// <summary>
        /// Index-aligned with OperatorPriority and OperatorCapacity. "±" is the internal unary
        /// minus that GetRPNExpression produces from a leading "-", so it is never typed by the
        /// user.
        /// </summary>
        private static string[] Operators = new string[] { "+", "-", "*", "/", "%", "|", "~", "&", "^", "!", "±" };
        /// <summary>
        /// A higher number binds tighter. The order is unary ± (110), then ~ and ! (100), then * /
        /// % (90), then + - (80), then &amp; (70), then ^ (60), then | (50).
        /// </summary>
        private static int[] OperatorPriority = new int[] { 80, 80, 90, 90, 90, 50, 100, 70, 60, 100, 110 };
        private static int[] OperatorCapacity = new int[] { 2, 2, 2, 2, 2, 2, 1, 2, 2, 1, 1 };

        /// <summary>
        /// Default base 10 applies when the parameterless constructor is used and no base is set
        /// afterwards.
        /// </summary>
        private int _ExpressionBase = 10;
        private int _ResultBase = 10;
        private Operand.Dimension _Dimension = Operand.Dimension.none;
        private string _Expression = "";

        public Calculator()
        {
        }

        /// <summary>
        /// Only stores the settings. No parsing happens until Result or RPNExpression is read.
        /// </summary>
        public Calculator(string Expression, int ExpressionBase, int ResultBase, Operand.Dimension Dimension)
        {
            this.ExpressionBase = ExpressionBase;
            this.ResultBase = ResultBase;
            this.Dimension = Dimension;
            this.Expression = Expression;
        }

        public int ExpressionBase
        {
            get { return _ExpressionBase; }
            set { _ExpressionBase = value; }
        }

        public int ResultBase
        {
            get { return _ResultBase; }
            set { _ResultBase = value; }
        }

        public Operand.Dimension Dimension
        {
            get { return _Dimension; }
            set { _Dimension = value; }
        }

        public string Expression
        {
            get { return _Expression; }
            set { _Expression = value; }
        }

        /// <summary>
        /// Returns 0 for anything not in Operators, such as "(" or a function name. Because of
        /// this, operator popping in GetRPNExpression always stops at a bracket or function on the
        /// stack.
        /// </summary>
        private int GetOperatorPriority(string Operator)
        {
            for (int i = 0; i < Operators.Length; i++)
            {
                if (Operators[i] == Operator)
                    return OperatorPriority[i];
            }
            return 0;
        }

        /// <summary>
        /// Number of operands an operator or function takes. Operators are searched first, then
        /// functions, and 0 means neither.
        /// </summary>
        public static int GetOperationCapacity(string Operation)
        {
            for (int i = 0; i < Operators.Length; i++)
            {
                if (Operators[i] == Operation)
                    return OperatorCapacity[i];
            }
            for (int i = 0; i < Functions.Length; i++)
            {
                if (Functions[i] == Operation)
                    return FunctionCapacity[i];
            }
            return 0;
        }

        /// <summary>
        /// Classifies a single lexem. A number is recognised by removing the digit sets of each
        /// base in turn and checking whether anything remains.
        /// </summary>
        public static LexemType GetLexemType(string Lexem, int ExpressionBase)
        {
            Lexem = Lexem.ToUpper();

            if (Lexem == "") return LexemType.Empty;
            if (Lexem == ";") return LexemType.Semi;
            if (Lexem == "(") return LexemType.LeftBracket;
            if (Lexem == ")") return LexemType.RightBracket;
            // The constant names are checked before the digit test. Otherwise letters such as E
            // could be read as hex digits.
            if (Lexem == "PI") return LexemType.Operand;
            if (Lexem == "EX") return LexemType.Operand;
            if (Lexem == "GR") return LexemType.Operand;

            bool Found = false;
            foreach (string o in Operators)
            {
                if (Lexem == o) Found = true;
            }
            if (Found) return LexemType.Operator;

            Found = false;
            foreach (string f in Functions)
            {
                if (Lexem == f) Found = true;
            }
            if (Found) return LexemType.Function;

            // Dots and commas are removed along with 0 and 1, so any fractional form passes. For
            // "1A" in base 16, the 0/1 pass leaves "A", the 2–7 and 8–9 passes still leave "A",
            // and only the A–F pass empties it, giving Operand.
            Lexem = Lexem.Replace("0", "").Replace("1", "").Replace(".", "").Replace(",", "");
            if ((ExpressionBase == 2) && (Lexem.Length == 0)) return LexemType.Operand;

            Lexem = Lexem.Replace("2", "").Replace("3", "").Replace("4", "").Replace("5", "").Replace("6", "").Replace("7", "");
            if ((ExpressionBase == 8) && (Lexem.Length == 0)) return LexemType.Operand;

            Lexem = Lexem.Replace("8", "").Replace("9", "");
            if ((ExpressionBase == 10) && (Lexem.Length == 0)) return LexemType.Operand;

            Lexem = Lexem.Replace("A", "").Replace("B", "").Replace("C", "").Replace("D", "").Replace("E", "").Replace("F", "");
            if ((ExpressionBase == 16) && (Lexem.Length == 0)) return LexemType.Operand;

            // Reached for a base other than 2, 8, 10 or 16, or when characters outside that base's
            // digits remain.
            return LexemType.Error;
        }

        /// <summary>
        /// Splits the expression into lexems by growing a buffer one character at a time and
        /// classifying it after each step. Spaces are removed first and everything is upper-cased.
        /// </summary>
        private List<string> ParseExpression(string Expression)
        {
            Expression = Expression.Replace(" ", "").ToUpper();
            List<string> ret = new List<string>();
            string Lexem = "";
            LexemType TypeLexem = LexemType.Empty;
            
            while (Expression.Length != 0)
            {
                // The buffer is reclassified on every pass. A completed symbol or name is flushed
                // before another character is read.
                TypeLexem = GetLexemType(Lexem, _ExpressionBase);
                
                // Ищем хвостовые невалидные лексемы и вырезаем "завершенные"
                if ((TypeLexem == LexemType.Function)
                    || (TypeLexem == LexemType.Operator)
                    || (TypeLexem == LexemType.LeftBracket )
                    || (TypeLexem == LexemType.RightBracket)
                    || (TypeLexem == LexemType.Semi))
                {
                    // Operators, brackets and ";" are all one character, so they are flushed as
                    // soon as they appear. A function name is flushed once its last letter is
                    // added.
                    ret.Add(Lexem);
                    Lexem = "";
                    continue;
                }
                
                //Оператор обрабатывается в последнюю очередь, т.к. этим достигается "жадность", 
                //например если лексема гарантированно не является простой константой или функцией, 
                //то это оператор. Оператор - знак, который не входит в остальные типы наборов знаков.
                if ( ( TypeLexem == LexemType.Error ) || (TypeLexem == LexemType.Empty) )
                {
                    // An unrecognised buffer keeps taking characters. This is how names are built
                    // up: "S", then "SI", then "SIN", which becomes a Function. If nothing ever
                    // matches, the whole tail stays in the buffer until the end of input.
                    Lexem += Expression.Substring(0, 1);
                    Expression = Expression.Substring(1);
                    continue;
                }
                
                //если операнд
                if (TypeLexem == LexemType.Operand)
                {
                    // "жадно" добираем операнды; в 16-ричной системе операнд может оказаться началом имени функции (ABS, COS, FLOOR)
                    if ((GetLexemType(Lexem + Expression.Substring(0, 1), _ExpressionBase) == LexemType.Operand)
                        || (Array.Exists(Functions, f => (Lexem + Expression).StartsWith(f))))
                    {
                        // The buffer is extended when the next character still gives a number, or
                        // when the rest of the text starts with a function name. In base 16,
                        // "ABS(" builds "A", then "AB", then "ABS", because "ABS(" starts with
                        // "ABS".
                        Lexem += Expression.Substring(0, 1);
                        Expression = Expression.Substring(1);
                    }
                    else
                    {
                        // In "2+3" the buffer "2" is emitted here, because "2+" is not a number
                        // and no function name starts at "2+3".
                        ret.Add(Lexem);
                        Lexem = "";
                        continue;
                    }
                }
            }
            
            // The loop stops once the input is used up, so the last buffer is checked here. An
            // unfinished tail raises UnknownLexem with that tail as the detail.
            if ((GetLexemType(Lexem, _ExpressionBase) == LexemType.Error))
            {
                throw new CalcException(CalcException.Error.UnknownLexem,Lexem);
            }
            else if (GetLexemType(Lexem, _ExpressionBase) != LexemType.Empty)
            {
                ret.Add(Lexem);
            }

            // Each lexem that directly follows a function must be "(". Found records whether the
            // previous lexem was a function.
            bool Found = false;
            foreach (string l in ret)
            {
                if ((Found) && (GetLexemType(l, _ExpressionBase) != LexemType.LeftBracket))
                {
                    throw new CalcException(CalcException.Error.FunctionParamWOBracket);
                }
                    
                if (GetLexemType(l, _ExpressionBase) == LexemType.Function)
                {
                    Found = true;
                }
                else
                {
                    Found = false;
                }
            }
            
            return ret;
        }

        /// <summary>
        /// Builds the reverse Polish queue for the current Expression without evaluating it.
        /// </summary>
        public Queue<string> RPNExpression
        {
            get
            {
                return GetRPNExpression(ParseExpression(Expression));
            }
        }

        // Преобразование списка лексем в обратную польскую запись
        private Queue<string> GetRPNExpression(List<string> LexemList)
        {
            Stack<string> OpStack = new Stack<string>();
            Queue<string> Output = new Queue<string>();
            string PrevLexem = "";
            string Lexem = "";
            string Top;

            foreach (string l in LexemList)
            {
                Lexem = l.ToUpper();

                if (GetLexemType(Lexem, _ExpressionBase) == LexemType.Operand)
                {
                    Output.Enqueue(Lexem);
                }

                if (GetLexemType(Lexem, _ExpressionBase) == LexemType.Function)
                {
                    OpStack.Push(Lexem);
                }

                if (GetLexemType(Lexem, _ExpressionBase) == LexemType.LeftBracket)
                {
                    OpStack.Push(Lexem);
                }

                if (GetLexemType(Lexem, _ExpressionBase) == LexemType.RightBracket)
                {
                    Top = "";
                    // Pops operators until the matching "(" is found. The bracket itself is
                    // dropped. An empty stack before that means a ")" with no opening bracket.
                    while (GetLexemType(Top, _ExpressionBase) != LexemType.LeftBracket)
                    {
                        if (OpStack.Count == 0)
                            throw new CalcException(CalcException.Error.UncoordinatedBracket);

                        Top = OpStack.Pop();
                        if (GetLexemType(Top, _ExpressionBase) != LexemType.LeftBracket)
                            Output.Enqueue(Top);
                    }

                    // If a function sits under the bracket, it is emitted right after its argument
                    // list closes, so POW(2;3) becomes 2 3 POW.
                    if ((OpStack.Count != 0) && (GetLexemType(OpStack.Peek(), _ExpressionBase) == LexemType.Function))
                        Output.Enqueue(OpStack.Pop());
                }

                // разделитель аргументов функции: операторы первого аргумента - в выход, до левой скобки
                if (GetLexemType(Lexem, _ExpressionBase) == LexemType.Semi)
                {
                    // The ";" separator flushes the first argument's operators but leaves "(" on
                    // the stack for the closing bracket.
                    while ((OpStack.Count != 0) && (GetLexemType(OpStack.Peek(), _ExpressionBase) != LexemType.LeftBracket))
                    {
                        Output.Enqueue(OpStack.Pop());
                    }
                }

                if (GetLexemType(Lexem, _ExpressionBase) == LexemType.Operator)
                {
                    // унарный минус
                    if (((GetLexemType(PrevLexem, _ExpressionBase) == LexemType.Empty)
                        || (GetLexemType(PrevLexem, _ExpressionBase) == LexemType.LeftBracket)
                        || (GetLexemType(PrevLexem, _ExpressionBase) == LexemType.Semi)
                        || (GetLexemType(PrevLexem, _ExpressionBase) == LexemType.Operator))
                        && (Lexem == "-") && (PrevLexem != "!"))
                    {
                        // A "-" at the start, or after "(", ";" or another operator, has no left
                        // operand and becomes unary "±". After the postfix "!", as in "5!-2", it
                        // stays binary. PrevLexem stores the converted lexem, so the check sees
                        // "±" rather than "-".
                        Lexem = "±";
                    }

                    // Popping on equal priority makes operators of the same level group left to
                    // right: "8-3-2" gives 8 3 - 2 -.
                    while ((OpStack.Count != 0) && (GetOperatorPriority(Lexem) <= GetOperatorPriority(OpStack.Peek())))
                    {
                        Output.Enqueue(OpStack.Pop());
                    }

                    OpStack.Push(Lexem);
                }

                PrevLexem = Lexem;
            }

            // Operators still waiting after the last lexem are emitted in stack order.
            while (OpStack.Count != 0)
            {
                Output.Enqueue(OpStack.Pop());
            }

            return Output;
        }

        /// <summary>
        /// Reading this runs the full parse and evaluation each time.
        /// </summary>
        public string Result
        {
            get
            {
                return Calculate(Expression);
            }
        }

        /// <summary>
        /// Evaluates the reverse Polish queue. Every intermediate value is kept as a base-10 string
        /// and converted to ResultBase only at the end.
        /// </summary>
        private string Calculate(string Expression)
        {
            Queue<string> Rpn = GetRPNExpression(ParseExpression(Expression));
            Stack<string> Operands = new Stack<string>();

            while (Rpn.Count != 0)
            {
                string Lexem = Rpn.Dequeue();

                if (GetLexemType(Lexem, _ExpressionBase) == LexemType.Operand)
                {
                    // Constants are replaced by decimal text and read as base 10, whatever
                    // ExpressionBase is.
                    int LexemBase = ExpressionBase;
                    if (Lexem == "PI") { Lexem = "3.1415926535897932"; LexemBase = 10; }
                    if (Lexem == "EX") { Lexem = "2.7182818284590452"; LexemBase = 10; }
                    if (Lexem == "GR") { Lexem = "1.6180339887498948"; LexemBase = 10; }

                    // The operand is converted from its own base to a base-10 string here, so all
                    // later arithmetic works on decimal text.
                    Operands.Push(new Operand(Lexem, LexemBase, Dimension).GetValue(10));
                }

                if ((GetLexemType(Lexem, _ExpressionBase) == LexemType.Operator) || (GetLexemType(Lexem, _ExpressionBase) == LexemType.Function))
                {
                    string Res = "";
                    string Op1 = "";
                    string Op2 = "";

                    // The capacity from the tables decides how many values are popped. For a unary
                    // operation the second Operand is an empty placeholder.
                    switch (GetOperationCapacity(Lexem))
                    {
                        case 1:
                            if (Operands.Count == 0)
                                throw new CalcException(CalcException.Error.NotEnoughOperands);
                            Op1 = Operands.Pop();
                            Res = CalculateSimple(new Operand(Op1, 10, Dimension), new Operand(""), Lexem).Value;
                            break;
                        case 2:
                            if (Operands.Count == 0)
                                throw new CalcException(CalcException.Error.NotEnoughOperands);
                            // The top of the stack is the right operand. For "10 4 -", Op2 is 4
                            // and Op1 is 10, giving 6.
                            Op2 = Operands.Pop();
                            if (Operands.Count == 0)
                                throw new CalcException(CalcException.Error.NotEnoughOperands);
                            Op1 = Operands.Pop();
                            Res = CalculateSimple(new Operand(Op1, 10, Dimension), new Operand(Op2, 10, Dimension), Lexem).Value;
                            break;
                    }

                    Operands.Push(Res);
                }
            }

            // A valid expression leaves exactly one value. Extra operands, such as from "2 3", end
            // up here.
            if (Operands.Count != 1)
                throw new CalcException(CalcException.Error.ErrorInExpression);

            // The final value is masked to Dimension and written in ResultBase.
            return new Operand(Operands.Pop(), 10, Dimension).GetValue(ResultBase);
        }

        /// <summary>
        /// Applies one operator or function to Operand values. The bitwise operators and LOW/HI
        /// require a Dimension other than none, or Operand raises BinOperationOnWordNonlimited. ROL
        /// multiplies a by 2 to the power b and ROR divides by it, so with bit8, 3 ROL 2 gives 12.
        /// LOW masks with 0xFF, and HI masks with 0xFF00 without shifting, so HI(0x1234) gives
        /// 0x1200. Any other name raises OperationNotSupported.
        /// </summary>
        private Operand CalculateSimple(Operand a, Operand b, string Operator)
        {
            Operand Res;

            if (Operator == "±") Res = -a;
            else if (Operator == "+") Res = a + b;
            else if (Operator == "-") Res = a - b;
            else if (Operator == "*") Res = a * b;
            else if (Operator == "/") Res = a / b;
            else if (Operator == "%") Res = a % b;
            else if (Operator == "~") Res = ~a;
            else if (Operator == "&") Res = a & b;
            else if (Operator == "|") Res = a | b;
            else if (Operator == "^") Res = a ^ b;
            else if (Operator == "!") Res = Operand.Factorial(a);
            else if (Operator == "POW") Res = Operand.Power(a, b);
            else if (Operator == "SQRT") Res = Operand.Sqrt(a);
            else if (Operator == "ROOT") Res = Operand.Root(a, b);
            else if (Operator == "LOG") Res = Operand.Log(a, b);
            else if (Operator == "LN") Res = Operand.Ln(a);
            else if (Operator == "LG") Res = Operand.Lg(a);
            else if (Operator == "ROUND") Res = Operand.Round(a);
            else if (Operator == "FLOOR") Res = Operand.Floor(a);
            else if (Operator == "SIN") Res = Operand.Sin(a);
            else if (Operator == "COS") Res = Operand.Cos(a);
            else if (Operator == "TAN") Res = Operand.Tan(a);
            else if (Operator == "ASIN") Res = Operand.ASin(a);
            else if (Operator == "ACOS") Res = Operand.ACos(a);
            else if (Operator == "ATAN") Res = Operand.ATan(a);
            else if (Operator == "ABS") Res = Operand.Abs(a);
            else if (Operator == "ROL") Res = a * new Operand(Math.Pow(2d, Convert.ToInt32(b.GetValue(10))).ToString(), 10, a.Dim);
            else if (Operator == "ROR") Res = a / new Operand(Math.Pow(2d, Convert.ToInt32(b.GetValue(10))).ToString(), 10, a.Dim);
            else if (Operator == "LOW") Res = a & new Operand("FF", 16, a.Dim);
            else if (Operator == "HI") Res = a & new Operand("FF00", 16, a.Dim);
            else throw new CalcException(CalcException.Error.OperationNotSupported);

            return Res;
        }
    }
}
