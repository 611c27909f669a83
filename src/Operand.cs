/*
 * Holds one number as decimal text, together with the base used to read and write it and an
 * optional 8-, 16- or 32-bit width. Constructors that take a base convert the input to decimal at
 * once. GetValue masks the stored value to the width, then converts it to the requested base.
 * Arithmetic and math functions read both operands back as decimal, compute in double, and wrap
 * the result in a new base-10 Operand whose width comes from GetMaxDim. The bitwise operators work
 * on Int64 and refuse operands that have no width.
 */
using System;
using System.Globalization;

namespace Calculator
{
    public class Operand
    {
        /// <summary>
        /// Number of digits written after the point when ConvertToNumber converts a fraction to
        /// another base.
        /// </summary>
        private const int DigitsAfterDot = 10; // количество знаков после разделителя, точность для преобразования в дроби
        /// <summary>
        /// Inputs may use a comma as the decimal separator. Constructors and SetValue normalise it
        /// to CorrectDot, so _Value always uses ".".
        /// </summary>
        private const string PossibleDot = ",";
        private const string CorrectDot = ".";

        public enum Dimension 
        { 
            bit8, 
            bit16, 
            bit32, 
            none 
        }

        /// <summary>
        /// When not none, GetValue drops the fraction and keeps only the low 8, 16 or 32 bits.
        /// </summary>
        private Dimension _Dim = Dimension.none;

        public Dimension Dim
        {
            get { return _Dim; }
            set { _Dim = value; }
        }

        /// <summary>
        /// Always decimal text, whatever _Base is; _Base only affects reading and writing through
        /// Value.
        /// </summary>
        private string _Value;
        private int _Base;

        /// <summary>
        /// Takes the text as already decimal and uses base 10 and no width limit.
        /// </summary>
        public Operand(string Value)
        {
            this._Dim = Dimension.none;
            this._Value = Value.Replace(PossibleDot, CorrectDot);
            this._Base = 10;

        }
        public Operand(string Value, Dimension Dim)
        {
            this._Dim = Dim;
            this._Value = Value.Replace(PossibleDot, CorrectDot);
            this._Base = 10;
        }
        /// <summary>
        /// Converts the text from Base to decimal right away, but remembers Base so that Value
        /// returns it in the same base.
        /// </summary>
        public Operand(string Value, int Base)
        {

            this._Dim = Dimension.none;
            this._Value = ConvertToDec(Value.Replace(PossibleDot, CorrectDot), Base);
            this._Base = Base;
        }
        public Operand(string Value, int Base, Dimension Dim)
        {
            this._Dim = Dim;
            this._Value = ConvertToDec(Value.Replace(PossibleDot, CorrectDot), Base);
            this._Base = Base;
        }

        // Чтение/запись значения операнда, обертка для записи в десятичном виде и чтения в текущей системе счисления
        public string Value
        {
            get
            {
                // Returns the value in this operand's own base, with the width mask applied.
                return GetValue(_Base);
            }
            set
            {
                SetValue( value , _Base );
            }
        }

        public int Base
        {
            get
            {
                return _Base;
            }
            set
            {
                _Base = value;
            }
        }

        // Получение значения операнда в заданной системе счисления
        public string GetValue(int Base)
        {
            return ConvertToNumber(DimensionApply(_Value, _Dim), Base).Replace(CorrectDot, NumberFormatInfo.CurrentInfo.NumberDecimalSeparator);
        }

        // Установка значения операнда в заданной системе счисления
        public void SetValue(string Value, int Base)
        {
            // The base passed here only controls how the input is parsed. _Base itself is not
            // changed.
            _Value = ConvertToDec(Value.Replace(PossibleDot, CorrectDot), Base);
        }

        // Парсит цифру в строку
        private static string DigitToNumber(UInt64 Digit, int Base)
        {
            // A digit is written as decimal text except in base 16, where 10 to 15 become A to F.
            if (Base != 16) return Digit.ToString();

            switch (Digit)
            {
                case 10: return "A";
                case 11: return "B";
                case 12: return "C";
                case 13: return "D";
                case 14: return "E";
                case 15: return "F";
            }

            return Digit.ToString();
        }

        // Парсит строку в число
        private static UInt64 DigitToDecimal(string Digit, int Base)
        {
            Digit = Digit.ToUpper();

            // Outside base 16 the character is parsed as a decimal digit. In any base, a character
            // that is not a digit and not A–F makes Convert.ToUInt64 throw a FormatException.
            if (Base != 16) return Convert.ToUInt64(Digit);

            switch (Digit)
            {
                case "A": return 10;
                case "B": return 11;
                case "C": return 12;
                case "D": return 13;
                case "E": return 14;
                case "F": return 15;
            }

            return Convert.ToUInt64(Digit);
        }

        // Конвертация десятичного числа в заданную систему счисления
        private static string ConvertToNumber(string Val, int Base)
        {

            // Converts decimal text to Base. The sign is removed and put back afterwards, while
            // the integer and fractional parts are converted separately.
            if (Base == 10) return Val;

            if (Val == "") return "";

            string Znak = "";

            if (Val[0] == '-')
            {
                Znak = "-";
                Val = Val.Substring(1);
            }


            string IntPart = Val, FracPart = "";
            UInt64 IntPartInt, FracPartInt;

            // The fraction digits are held as an integer, so ".05" becomes 5 with a scale of 100
            // because of its length.
            if (Val.Contains(CorrectDot))
            {
                IntPart = Val.Substring(0, Val.IndexOf(CorrectDot));
                FracPart = Val.Substring(Val.IndexOf(CorrectDot) + 1, Val.Length - (Val.IndexOf(CorrectDot) + 1));
                if (IntPart == "")
                {
                    IntPartInt = 0;
                    IntPart = "0";
                }
                else
                {
                    IntPartInt = Convert.ToUInt64(IntPart);
                }
                // Cut to 18 digits so the fraction fits in UInt64 and stays valid after it is
                // multiplied by the base.
                if (FracPart.Length > 18) FracPart = FracPart.Substring(0, 18);
                FracPartInt = Convert.ToUInt64(FracPart);
            }
            else
            {
                IntPartInt = Convert.ToUInt64(IntPart);
                FracPartInt = 0;
            }

            // Convert IntPart
            string IntRes = "";
            // Repeated division produces the digits from least significant first. The break after
            // the digit is written makes 0 still come out as "0". For 26 in base 16: 26 % 16 = 10
            // gives "A", then 1 gives "1A".
            while (IntPartInt >= 0)
            {
                IntRes = DigitToNumber(IntPartInt % (UInt64)Base, Base) + IntRes;
                IntPartInt = IntPartInt / (UInt64)Base;
                if (IntPartInt == 0) break;
            }

            if (FracPartInt == 0)
                return Znak + IntRes;

            string FracRes = CorrectDot;
            // Each step multiplies the fraction by the base. The whole part of x / FracScale is
            // the next digit, and the remainder continues. For 0.5 in base 2: 5×2 = 10, 10/10
            // gives 1, remainder 0, so the result is ".1000000000".
            UInt64 FracScale = (UInt64)Math.Pow(10, FracPart.Length);
            for (int i = 0; i < DigitsAfterDot; i++)
            {
                UInt64 x = FracPartInt * (UInt64)Base;

                FracRes += DigitToNumber(x / FracScale, Base);
                FracPartInt = x % FracScale;
            }

            // A fraction that produced digits is appended, trailing zeros included.
            if ((FracRes != CorrectDot) && (FracRes != CorrectDot + "0"))
                IntRes += FracRes;

            return Znak + IntRes;
        }

        // Конвертация в десятичное
        private static string ConvertToDec(string Val, int Base)
        {
            // Converts text in Base to decimal text. The integer part stays exact in UInt64, but
            // the fraction is built as a double.
            if (Base == 10) return Val;

            if (Val == "") return "";

            string Znak = "";

            if (Val[0] == '-')
            {
                Znak = "-";
                Val = Val.Substring(1);
            }

            string IntPart = Val, FracPart = "";

            if (Val.Contains(CorrectDot))
            {
                IntPart = Val.Substring(0, Val.IndexOf(CorrectDot));
                FracPart = Val.Substring(Val.IndexOf(CorrectDot) + 1, Val.Length - (Val.IndexOf(CorrectDot) + 1));
                if (IntPart == "") IntPart = "0";
                if (FracPart.Length > 18) FracPart = FracPart.Substring(0, 18);
            }

            // Convert IntPart
            UInt64 IntRes = 0;
            // Horner's rule: each digit is added to the result so far multiplied by the base. For
            // "1A" in base 16: 0×16+1 = 1, then 1×16+10 = 26.
            foreach (char ch in IntPart)
            {
                IntRes = (IntRes * (UInt64)Base) + DigitToDecimal(ch.ToString(), Base);
            }

            double FracRes = 0;
            UInt64 j = 1;

            // The j-th fractional digit is worth digit / Base^j. For ".8" in base 16 this gives
            // 8/16 = 0.5.
            foreach (char ch in FracPart)
            {
                FracRes = FracRes + DigitToDecimal(ch.ToString(), Base) / Math.Pow(Base, j);
                j++;
            }

            // The double's text starts with "0" and a separator, and Substring(2) removes those
            // two characters. So "A.8" in base 16 gives "10" + "." + "5", that is "10.5".
            if ((FracRes == 0) || (FracRes.ToString().Length < 2))
                return Znak + IntRes.ToString();
            else
                return Znak + IntRes.ToString() + CorrectDot + FracRes.ToString().Substring(2); //Отсекаю "0,"
        }

        // Ограничение разрядидности операнда
        private string DimensionApply(string Value, Dimension Dim)
        {
            // With no width the full value is kept, fraction included.
            if (Dim == Dimension.none) return Value;

            // The fraction is dropped before masking, so 3.9 with bit8 becomes 3.
            if (Value.Contains(CorrectDot))
                Value = Value.Substring(0, Value.IndexOf(CorrectDot));

            string Res = "";

            Int64 Num = Convert.ToInt64(Value);

            switch (Dim)
            {
                case Dimension.bit8:
                    {
                        // Masking also maps negatives into the unsigned range: -1 becomes 255 and
                        // 300 becomes 44.
                        Res = (Num & 0xFF).ToString();
                    }
                    break;
                case Dimension.bit16:
                    {
                        Res = (Num & 0xFFFF).ToString();
                    }
                    break;
                case Dimension.bit32:
                    {
                        Res = (Num & 0xFFFFFFFF).ToString();
                    }
                    break;
            }

            return Res;
        }

        // Определение максимального бита, над которым будет производиться операция
        private static Dimension GetMaxDim(Operand a, Operand b)
        {
            // Returns the wider of the two widths, with none counting as widest. So bit8 with
            // bit16 gives bit16, and anything with none gives none.
            Dimension res = Dimension.bit8;
            if ((a.Dim == Dimension.bit16) || (b.Dim == Dimension.bit16)) res = Dimension.bit16;
            if ((a.Dim == Dimension.bit32) || (b.Dim == Dimension.bit32)) res = Dimension.bit32;
            if ((a.Dim == Dimension.none) || (b.Dim == Dimension.none)) res = Dimension.none;
            return res;
        }

        public override string ToString()
        {
            // Same text as Value: masked and written in this operand's own base.
            return Value;
        }

        //=========================Базовые операции

        public static Operand operator +(Operand a, Operand b)
        {
            return Sum(a, b);
        }

        private static Operand Sum(Operand a, Operand b)
        {
            // Both sides are read as masked decimal values, so each width applies before the sum
            // and the result's width applies when it is read.
            return new Operand((Convert.ToDouble(a.GetValue(10)) + Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        public static Operand operator -(Operand a, Operand b)
        {
            return Sub(a, b);
        }

        private static Operand Sub(Operand a, Operand b)
        {
            return new Operand((Convert.ToDouble(a.GetValue(10)) - Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        public static Operand operator *(Operand a, Operand b)
        {
            return Mult(a, b);
        }
        private static Operand Mult(Operand a, Operand b)
        {
            return new Operand((Convert.ToDouble(a.GetValue(10)) * Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        public static Operand operator /(Operand a, Operand b)
        {
            return Div(a, b);
        }

        private static Operand Div(Operand a, Operand b)
        {
            return new Operand((Convert.ToDouble(a.GetValue(10)) / Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        public static Operand operator %(Operand a, Operand b)
        {
            return Mod(a, b);
        }

        private static Operand Mod(Operand a, Operand b)
        {
            return new Operand((Convert.ToDouble(a.GetValue(10)) % Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        //=============================Исключения

        public static Operand operator -(Operand a)
        {
            return Negative(a);
        }

        private static Operand Negative(Operand a)
        {
            // Flips the sign on the text of Value and rebuilds the operand in the same base and
            // width. An empty operand stays empty.
            if (a.Value == "") return new Operand("");
            if (a.Value.Substring(0, 1) == "-")
                return new Operand(a.Value.Substring(1), a.Base, a.Dim);
            else
                return new Operand("-" + a.Value, a.Base, a.Dim);
        }

        public static Operand operator ~(Operand a)
        {
            return Not(a);
        }

        private static Operand Not(Operand a)
        {
            // Complements all 64 bits. The width mask then keeps only the low bits when the value
            // is read, so with bit8, ~5 = -6 reads as 250.
            if (a.Dim == Dimension.none) throw new CalcException(CalcException.Error.BinOperationOnWordNonlimited);

            return new Operand((~Convert.ToInt64(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand operator &(Operand a, Operand b)
        {
            return And(a, b);
        }

        private static Operand And(Operand a, Operand b)
        {
            // Both operands must have a width. The result keeps a's width, not the wider one.
            if (a.Dim == Dimension.none) throw new CalcException(CalcException.Error.BinOperationOnWordNonlimited);
            if (b.Dim == Dimension.none) throw new CalcException(CalcException.Error.BinOperationOnWordNonlimited);

            return new Operand((Convert.ToInt64(a.GetValue(10)) & Convert.ToInt64(b.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand operator |(Operand a, Operand b)
        {
            return Or(a, b);
        }

        private static Operand Or(Operand a, Operand b)
        {
            if (a.Dim == Dimension.none) throw new CalcException(CalcException.Error.BinOperationOnWordNonlimited);
            if (b.Dim == Dimension.none) throw new CalcException(CalcException.Error.BinOperationOnWordNonlimited);

            return new Operand((Convert.ToInt64(a.GetValue(10)) | Convert.ToInt64(b.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand operator ^(Operand a, Operand b)
        {
            return Xor(a, b);
        }

        private static Operand Xor(Operand a, Operand b)
        {
            if (a.Dim == Dimension.none) throw new CalcException(CalcException.Error.BinOperationOnWordNonlimited);
            if (b.Dim == Dimension.none) throw new CalcException(CalcException.Error.BinOperationOnWordNonlimited);

            return new Operand((Convert.ToInt64(a.GetValue(10)) ^ Convert.ToInt64(b.GetValue(10))).ToString(), a.Dim);
        }


        // =================================== EXTENDED FUNCS =========

        public static Operand Power(Operand a, Operand b)
        {
            // Uses double precision, so large powers lose exactness even when the result is read
            // through a bit width.
            return new Operand(Math.Pow(Convert.ToDouble(a.GetValue(10)), Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        public static Operand Root(Operand a, Operand b)
        {
            // The b-th root is computed as a raised to 1/b, so ROOT(27;3) gives 3.
            return new Operand(Math.Pow(Convert.ToDouble(a.GetValue(10)), 1 / Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        public static Operand Sqrt(Operand a)
        {
            return new Operand(Math.Sqrt(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Log(Operand a, Operand b)
        {
            // The logarithm of a in base b, so LOG(8;2) gives 3.
            return new Operand(Math.Log(Convert.ToDouble(a.GetValue(10)), Convert.ToDouble(b.GetValue(10))).ToString(), GetMaxDim(a, b));
        }

        public static Operand Ln(Operand a)
        {
            return new Operand(Math.Log(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Lg(Operand a)
        {
            return new Operand(Math.Log10(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Round(Operand a)
        {
            return new Operand(Math.Round(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Floor(Operand a)
        {
            return new Operand(Math.Floor(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Sin(Operand a)
        {
            return new Operand(Math.Sin(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Cos(Operand a)
        {
            return new Operand(Math.Cos(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Tan(Operand a)
        {
            return new Operand(Math.Tan(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand ASin(Operand a)
        {
            return new Operand(Math.Asin(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand ACos(Operand a)
        {
            return new Operand(Math.Acos(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand ATan(Operand a)
        {
            return new Operand(Math.Atan(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Abs(Operand a)
        {
            return new Operand(Math.Abs(Convert.ToDouble(a.GetValue(10))).ToString(), a.Dim);
        }

        public static Operand Factorial(Operand a)
        {
            double Val = Convert.ToDouble(a.GetValue(10));
            double Res = 1d;
            // Multiplies 1 through the largest integer not above the value. 5.5 gives 120, and any
            // value below 1 gives 1.
            for (int i = 1; i <= Val; i++) Res *= i;
            return new Operand(Res.ToString(), a.Dim);
        }
    }
}
