/*
 * xUnit tests that drive the calculator through a helper, which fixes the culture and returns the
 * result string. They cover operator precedence, functions and their ';'-separated arguments,
 * constants, base conversion and word-size masking. They also check the RPN output, error ids with
 * their Russian and English messages, and direct Operand conversion. The static lexem classifier
 * and operation-capacity lookup are tested on their own.
 */
using System.Globalization;
using Calculator;
using Xunit;

namespace CalculatorTests
{
    public class CalculatorTests
    {
        // Дробные результаты пишутся с разделителем текущей культуры (Operand.GetValue)
        private static string Result(string Expression, int ExpressionBase = 10, int ResultBase = 10, Operand.Dimension Dimension = Operand.Dimension.none)
        {
            // Each call resets the culture to invariant, so fractions print with '.', because
            // FractionUsesCultureSeparator switches the thread to ru-RU.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            return new Calculator.Calculator(Expression, ExpressionBase, ResultBase, Dimension).Result;
        }

        /// <summary>
        /// "10-4-3" giving 3 shows left associativity, "2*-3" shows unary minus after an operator,
        /// and "3!-1" is 6-1=5, so postfix factorial binds before minus.
        /// </summary>
        [Theory]
        [InlineData("2+3*4", "14")]
        [InlineData("(2+3)*4", "20")]
        [InlineData("10-4-3", "3")]
        [InlineData("10/4", "2.5")]
        [InlineData("7%3", "1")]
        [InlineData("2*-3", "-6")]
        [InlineData("-(2+3)", "-5")]
        [InlineData("3!-1", "5")]
        public void EvaluatesOperatorsWithPrecedence(string Expression, string Expected)
        {
            Assert.Equal(Expected, Result(Expression));
        }

        /// <summary>
        /// LOG(8;2)=3 shows the second argument is the base, and ROOT(16;4)=2 takes the fourth
        /// root; inverse trigonometric results are in radians.
        /// </summary>
        [Theory]
        [InlineData("POW(2;3)+1", "9")]
        [InlineData("SQRT(16)", "4")]
        [InlineData("ROOT(16;4)", "2")]
        [InlineData("LOG(8;2)", "3")]
        [InlineData("LN(EX)", "1")]
        [InlineData("LG(100)", "2")]
        [InlineData("ROUND(2.6)", "3")]
        [InlineData("FLOOR(2.6)", "2")]
        [InlineData("ABS(-5)", "5")]
        [InlineData("SIN(0)", "0")]
        [InlineData("COS(0)", "1")]
        [InlineData("TAN(0)", "0")]
        [InlineData("ASIN(1)", "1.5707963267948966")]
        [InlineData("ACOS(1)", "0")]
        [InlineData("ATAN(1)", "0.7853981633974483")]
        public void EvaluatesFunctions(string Expression, string Expected)
        {
            Assert.Equal(Expected, Result(Expression));
        }

        /// <summary>
        /// POW(2+1;3)=27 shows ';' closes the whole first argument before the exponent, and
        /// POW(-2;2)=4 shows unary minus at an argument's start.
        /// </summary>
        [Theory]
        [InlineData("POW(2+1;3)", "27")]
        [InlineData("POW(-2;2)", "4")]
        public void SemiEndsFirstArgument(string Expression, string Expected)
        {
            Assert.Equal(Expected, Result(Expression));
        }

        /// <summary>
        /// The same constant value comes out whether the expression base is 10 or 16.
        /// </summary>
        [Theory]
        [InlineData("PI", 10, "3.1415926535897932")]
        [InlineData("EX", 10, "2.7182818284590452")]
        [InlineData("GR", 10, "1.6180339887498948")]
        [InlineData("PI", 16, "3.1415926535897932")]
        public void ConstantsAreDecimalInAnyBase(string Expression, int ExpressionBase, string Expected)
        {
            Assert.Equal(Expected, Result(Expression, ExpressionBase));
        }

        /// <summary>
        /// Traces: binary 1010 is 10, plus 1 gives 11; octal 17 is 15; hex A.8 is 10+8/16=10.5;
        /// 10.5 in octal is 12.4 padded to ten fractional digits; with no word size, 5-7 in hex
        /// keeps its sign as -2. The last case is 1+10+10=21, with function names parsed in base
        /// 16.
        /// </summary>
        [Theory]
        [InlineData("1010+1", 2, 10, "11")]
        [InlineData("17", 8, 10, "15")]
        [InlineData("255", 10, 16, "FF")]
        [InlineData("5-7", 10, 16, "-2")]
        [InlineData("A.8", 16, 10, "10.5")]
        [InlineData("10.5", 10, 8, "12.4000000000")]
        [InlineData("COS(0)+ABS(-A)+FLOOR(A.8)", 16, 10, "21")]
        public void ConvertsBetweenBases(string Expression, int ExpressionBase, int ResultBase, string Expected)
        {
            Assert.Equal(Expected, Result(Expression, ExpressionBase, ResultBase));
        }

        /// <summary>
        /// Traces: FF+1 wraps to 0 in 8 bits; 70000 mod 65536 is 4464; ~0 in 32 bits is 4294967295;
        /// LN(100)≈4.6 drops its fraction to 4; HI(1234) keeps the high byte in place as 1200, not
        /// shifted down.
        /// </summary>
        [Theory]
        [InlineData("FF+1", 16, 2, Operand.Dimension.bit8, "0")]
        [InlineData("70000", 10, 10, Operand.Dimension.bit16, "4464")]
        [InlineData("~0", 10, 10, Operand.Dimension.bit32, "4294967295")]
        [InlineData("6&3", 10, 10, Operand.Dimension.bit8, "2")]
        [InlineData("6|3", 10, 10, Operand.Dimension.bit8, "7")]
        [InlineData("6^3", 10, 10, Operand.Dimension.bit8, "5")]
        [InlineData("ROL(1;3)", 10, 10, Operand.Dimension.bit8, "8")]
        [InlineData("ROR(16;2)", 10, 10, Operand.Dimension.bit8, "4")]
        [InlineData("LN(100)", 10, 10, Operand.Dimension.bit8, "4")]
        [InlineData("LOW(1234)", 16, 16, Operand.Dimension.bit16, "34")]
        [InlineData("HI(1234)", 16, 16, Operand.Dimension.bit16, "1200")]
        public void MasksToWordSize(string Expression, int ExpressionBase, int ResultBase, Operand.Dimension Dimension, string Expected)
        {
            Assert.Equal(Expected, Result(Expression, ExpressionBase, ResultBase, Dimension));
        }

        [Fact]
        public void GivesReversePolishNotation()
        {
            // Operands keep their order while * comes before + because of precedence.
            Calculator.Calculator Calc = new Calculator.Calculator("2+3*4", 10, 10, Operand.Dimension.none);
            Assert.Equal("2 3 4 * +", string.Join(" ", Calc.RPNExpression));
        }

        /// <summary>
        /// "(2)(3)" has adjacent bracket groups with no operator between them; the bitwise cases
        /// fail because the word size is none.
        /// </summary>
        [Theory]
        [InlineData("2+X", CalcException.Error.UnknownLexem, "Нераспознаваемая лексема: X", "Unknown lexem: X")]
        [InlineData("SIN1", CalcException.Error.FunctionParamWOBracket, "Функция без скобок.", "Function parameters without bracket.")]
        [InlineData("2+3)", CalcException.Error.UncoordinatedBracket, "Несогласованные скобки.", "Uncoordinated brackets.")]
        [InlineData("2+", CalcException.Error.NotEnoughOperands, "Недостаточно операндов.", "Not enough operands.")]
        [InlineData("!", CalcException.Error.NotEnoughOperands, "Недостаточно операндов.", "Not enough operands.")]
        [InlineData("(2)(3)", CalcException.Error.ErrorInExpression, "Ошибка в выражении.", "Error in expression.")]
        [InlineData("6&3", CalcException.Error.BinOperationOnWordNonlimited, "Битовые операции над безразрядным.", "Binary operation on unlimited number.")]
        [InlineData("6|3", CalcException.Error.BinOperationOnWordNonlimited, "Битовые операции над безразрядным.", "Binary operation on unlimited number.")]
        [InlineData("6^3", CalcException.Error.BinOperationOnWordNonlimited, "Битовые операции над безразрядным.", "Binary operation on unlimited number.")]
        [InlineData("~6", CalcException.Error.BinOperationOnWordNonlimited, "Битовые операции над безразрядным.", "Binary operation on unlimited number.")]
        public void ReportsErrorsInRussianAndEnglish(string Expression, CalcException.Error MessageId, string MessageRU, string MessageEN)
        {
            // Message starts in Russian; setting MessageLang on the same instance switches it to
            // English.
            CalcException e = Assert.Throws<CalcException>(() => Result(Expression));
            Assert.Equal(MessageId, e.MessageId);
            Assert.Equal(MessageRU, e.Message);
            e.MessageLang = "EN";
            Assert.Equal(MessageEN, e.Message);
        }

        [Fact]
        public void OperandConvertsBetweenBasesWithinWordSize()
        {
            // "1FF" is masked to 8 bits, giving FF=255; SetValue then loads octal 17=15, which is
            // F in hex.
            Operand o = new Operand("1FF", 16, Operand.Dimension.bit8);
            Assert.Equal("255", o.GetValue(10));
            Assert.Equal("11111111", o.GetValue(2));
            o.SetValue("17", 8);
            Assert.Equal("F", o.GetValue(16));
        }

        [Fact]
        public void FractionUsesCultureSeparator()
        {
            // ru-RU makes ',' the fraction separator for output and for Operand input; hex 0.5 is
            // 0.8, padded to ten digits.
            CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
            Assert.Equal("2,5", new Calculator.Calculator("5/2", 10, 10, Operand.Dimension.none).Result);
            Assert.Equal("A,8000000000", new Operand("10,5", 10).GetValue(16));
        }

        /// <summary>
        /// Classification ignores case and checks digits against the base: "12" fails in base 2,
        /// "18" in base 8 and "FF" in base 10. A constant such as "pi" counts as an operand in any
        /// base, and the empty string is its own type.
        /// </summary>
        [Theory]
        [InlineData("", 10, Calculator.Calculator.LexemType.Empty)]
        [InlineData(";", 10, Calculator.Calculator.LexemType.Semi)]
        [InlineData("(", 10, Calculator.Calculator.LexemType.LeftBracket)]
        [InlineData(")", 10, Calculator.Calculator.LexemType.RightBracket)]
        [InlineData("pi", 2, Calculator.Calculator.LexemType.Operand)]
        [InlineData("^", 10, Calculator.Calculator.LexemType.Operator)]
        [InlineData("sqrt", 10, Calculator.Calculator.LexemType.Function)]
        [InlineData("101.1", 2, Calculator.Calculator.LexemType.Operand)]
        [InlineData("12", 2, Calculator.Calculator.LexemType.Error)]
        [InlineData("17", 8, Calculator.Calculator.LexemType.Operand)]
        [InlineData("18", 8, Calculator.Calculator.LexemType.Error)]
        [InlineData("99", 10, Calculator.Calculator.LexemType.Operand)]
        [InlineData("ff", 16, Calculator.Calculator.LexemType.Operand)]
        [InlineData("FF", 10, Calculator.Calculator.LexemType.Error)]
        public void TellsLexemTypeInBase(string Lexem, int ExpressionBase, Calculator.Calculator.LexemType Expected)
        {
            Assert.Equal(Expected, Calculator.Calculator.GetLexemType(Lexem, ExpressionBase));
        }

        /// <summary>
        /// The capacity is the number of operands taken, with "-" counted as binary; an unknown
        /// name gives 0.
        /// </summary>
        [Theory]
        [InlineData("-", 2)]
        [InlineData("~", 1)]
        [InlineData("POW", 2)]
        [InlineData("SQRT", 1)]
        [InlineData("X", 0)]
        public void TellsOperationCapacity(string Operation, int Expected)
        {
            Assert.Equal(Expected, Calculator.Calculator.GetOperationCapacity(Operation));
        }
    }
}
