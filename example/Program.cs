/*
 * Command-line front end that takes an expression plus optional expression base, result base and
 * word size from the arguments. It prints the expression in reverse Polish notation and then its
 * result, or the calculator's error message.
 */
using System;
using Calculator;

// Пример: dotnet run --project example -- "<выражение>" [основание выражения] [основание результата] [разрядность]
class Program
{
    static void Main(string[] args)
    {
        // Missing arguments default to base 10 and word size none; the size must be spelled as an
        // enum member, for example bit8.
        int ExpressionBase = args.Length > 1 ? Convert.ToInt32(args[1]) : 10;
        int ResultBase = args.Length > 2 ? Convert.ToInt32(args[2]) : 10;
        Operand.Dimension Dimension = args.Length > 3 ? Enum.Parse<Operand.Dimension>(args[3]) : Operand.Dimension.none;

        Calculator.Calculator Calc = new Calculator.Calculator(args[0], ExpressionBase, ResultBase, Dimension);
        try
        {
            // For "2+3*4" this prints "2 3 4 * +".
            Console.WriteLine(string.Join(" ", Calc.RPNExpression));
            Console.WriteLine(Calc.Result);
        }
        catch (CalcException e)
        {
            // The message is Russian unless MessageLang is set to "EN".
            Console.WriteLine(e.Message);
        }
    }
}
