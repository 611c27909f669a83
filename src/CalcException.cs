/*
 * Carries a calculator error code and optional detail text, and builds Message from them in
 * Russian or English. Message reads MessageLang on every access, so changing that field after the
 * exception is thrown changes the language of the text. Only UnknownLexem puts MessageText into
 * the final text.
 */
using System;

namespace Calculator
{
    public class CalcException : Exception
    {
        /// <summary>
        /// Each member selects one fixed text in GetMessageRU and GetMessageEN.
        /// </summary>
        public enum Error
        {
            BinOperationOnWordNonlimited,
            UnknownLexem,
            FunctionParamWOBracket, // Function without following bracket error
            UncoordinatedBracket,
            NotEnoughOperands,
            OperationNotSupported,
            ErrorInExpression
        }

        /// <summary>
        /// Decides which branch of GetMessageRU or GetMessageEN is returned; both constructors set
        /// it.
        /// </summary>
        public CalcException.Error MessageId;
        public string MessageText;
        /// <summary>
        /// Any value other than "RU" makes Message use the English texts.
        /// </summary>
        public string MessageLang = "RU";

        /// <summary>
        /// MessageText starts empty, so UnknownLexem raised through this constructor shows only the
        /// fixed prefix.
        /// </summary>
        public CalcException(CalcException.Error MessageId)
        {
            this.MessageId = MessageId;
            this.MessageText = "";
        }

        public CalcException(CalcException.Error MessageId, string MessageText)
        {
            this.MessageId = MessageId;
            this.MessageText = MessageText;
        }

        /// <summary>
        /// Overrides Exception.Message so a handler that only reads Message gets the coded text for
        /// MessageId.
        /// </summary>
        public override string Message
        {
            get
            {
                if (MessageLang == "RU")
                    return GetMessageRU();
                else
                    return GetMessageEN();
            }
        }

        /// <summary>
        /// Checks MessageId against each Error member in turn. Any value outside the named members
        /// falls through to an empty string.
        /// </summary>
        public string GetMessageRU()
        {
            if (MessageId == CalcException.Error.BinOperationOnWordNonlimited)
            {
                return "Битовые операции над безразрядным.";
            }

            if (MessageId == CalcException.Error.UnknownLexem)
            {
                return "Нераспознаваемая лексема: " + MessageText;
            }

            if (MessageId == CalcException.Error.FunctionParamWOBracket)
            {
                return "Функция без скобок.";
            }

            if (MessageId == CalcException.Error.UncoordinatedBracket)
            {
                return "Несогласованные скобки.";
            }

            if (MessageId == CalcException.Error.NotEnoughOperands)
            {
                return "Недостаточно операндов.";
            }

            if (MessageId == CalcException.Error.OperationNotSupported)
            {
                return "Операция не поддерживается.";
            }

            if (MessageId == CalcException.Error.ErrorInExpression)
            {
                return "Ошибка в выражении.";
            }

            return "";
        }

        /// <summary>
        /// Matches GetMessageRU case for case. A new Error member needs a branch in both methods,
        /// or its message is empty.
        /// </summary>
        public string GetMessageEN()
        {
            if (MessageId == CalcException.Error.BinOperationOnWordNonlimited)
            {
                return "Binary operation on unlimited number.";
            }

            if (MessageId == CalcException.Error.UnknownLexem)
            {
                return "Unknown lexem: " + MessageText;
            }

            if (MessageId == CalcException.Error.FunctionParamWOBracket)
            {
                return "Function parameters without bracket.";
            }
            
            if (MessageId == CalcException.Error.UncoordinatedBracket)
            {
                return "Uncoordinated brackets.";
            }

            if (MessageId == CalcException.Error.NotEnoughOperands)
            {
                return "Not enough operands.";
            }

            if (MessageId == CalcException.Error.OperationNotSupported)
            {
                return "Operation not supported.";
            }

            if (MessageId == CalcException.Error.ErrorInExpression)
            {
                return "Error in expression.";
            }

            return "";
        }
    }
}
