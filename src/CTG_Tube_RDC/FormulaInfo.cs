/*
 * Formula of a custom signal, "(A op B) opC const", e.g. "(FL1-A + FL2-A) * 2". ToString writes
 * that text form and ConvertFromString reads it back.
 */
using System;
using System.Globalization;

namespace CTG_Tube_RDC
{
    /// <summary>
    /// Operator of a formula: +, -, *, /.
    /// </summary>
    public enum OperatorType
    {
        OPERATORTYPE_ADD,
        OPERATORTYPE_SUBCLASS,
        OPERATORTYPE_MULTIPLY,
        OPERATORTYPE_DIVIDE
    }

    /// <summary>
    /// A custom signal's formula: (SignalNameA OperatorAB SignalNameB) OperatorC ConstNumber.
    /// </summary>
    [Serializable]
    public class FormulaInfo
    {
        #region "private variable"

        private const string OperatorChars = "+-*/";

        #endregion

        /// <summary>Empty signal names, "+" operators, constant 0.</summary>
        public FormulaInfo()
        {
            Reset();
        }

        /// <summary>Empty signal names, "+" operators, constant 0.</summary>
        private void Reset()
        {
            SignalNameA = string.Empty;
            SignalNameB = string.Empty;
            OperatorAB = OperatorType.OPERATORTYPE_ADD;
            OperatorC = OperatorType.OPERATORTYPE_ADD;
            ConstNumber = "0";
        }

        /// <summary>First signal of the bracket.</summary>
        public string SignalNameA { get; set; }
        /// <summary>Second signal of the bracket.</summary>
        public string SignalNameB { get; set; }
        /// <summary>Operator between the two signals.</summary>
        public OperatorType OperatorAB { get; set; }
        /// <summary>Operator between the bracket and the constant.</summary>
        public OperatorType OperatorC { get; set; }
        /// <summary>Constant as invariant-culture text.</summary>
        public string ConstNumber { get; set; }

        /// <summary>The text form, "(A op B) opC const".</summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0} {1} {2}) {3} {4}",
                SignalNameA, ToChar(OperatorAB), SignalNameB, ToChar(OperatorC), ConstNumber);
        }

        /// <summary>
        /// Reads "(A op B) opC const". Spaces around the operators are optional; without them a
        /// '-' inside signal names (FL1-A) is told from the operator by taking, in "A-B", the '-'
        /// nearest the middle. A missing "opC const" part means "+ 0". Returns false, leaving the
        /// object as a new one (no signal names), when the text does not have this form.
        /// </summary>
        public bool ConvertFromString(string formula)
        {
            Reset();
            if (string.IsNullOrWhiteSpace(formula))
            {
                return false;
            }

            string text = formula.Trim();
            if (text.IndexOf('(') == -1)
            {
                // short form without brackets, e.g. "FL1-A/FL2-A"
                text = "(" + text + ")";
            }
            int open = text.IndexOf('(');
            int close = text.LastIndexOf(')');
            if (open != 0 || close <= open)
            {
                return false;
            }

            string inner = text.Substring(1, close - 1).Trim();
            string signalA;
            string signalB;
            OperatorType opAB;
            if (!SplitAB(inner, out signalA, out opAB, out signalB))
            {
                return false;
            }

            OperatorType opC = OperatorType.OPERATORTYPE_ADD;
            string constNumber = "0";
            string tail = text.Substring(close + 1).Trim();
            if (tail.Length > 0)
            {
                if (OperatorChars.IndexOf(tail[0]) == -1)
                {
                    return false;
                }

                opC = FromChar(tail[0]);
                constNumber = tail.Substring(1).Trim();
                float value;
                if (!float.TryParse(constNumber, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    return false;
                }
            }

            SignalNameA = signalA;
            SignalNameB = signalB;
            OperatorAB = opAB;
            OperatorC = opC;
            ConstNumber = constNumber;
            return true;
        }

        private static bool SplitAB(string inner, out string signalA, out OperatorType op, out string signalB)
        {
            signalA = null;
            signalB = null;
            op = OperatorType.OPERATORTYPE_ADD;

            // written form: operator between spaces
            foreach (char c in OperatorChars)
            {
                int idx = inner.IndexOf(" " + c + " ", StringComparison.Ordinal);
                if (idx > 0)
                {
                    return SplitAt(inner, idx + 1, out signalA, out op, out signalB);
                }
            }

            // compact form: '+', '*', '/' are not part of signal names
            foreach (char c in "+*/")
            {
                int idx = inner.IndexOf(c);
                if (idx > 0)
                {
                    return SplitAt(inner, idx, out signalA, out op, out signalB);
                }
            }

            int best = -1;
            for (int i = 1; i < inner.Length - 1; i++)
            {
                if (inner[i] == '-' && (best == -1 || Math.Abs(2 * i - inner.Length) < Math.Abs(2 * best - inner.Length)))
                {
                    best = i;
                }
            }

            return best != -1 && SplitAt(inner, best, out signalA, out op, out signalB);
        }

        private static bool SplitAt(string inner, int idx, out string signalA, out OperatorType op, out string signalB)
        {
            signalA = inner.Substring(0, idx).Trim();
            signalB = inner.Substring(idx + 1).Trim();
            op = FromChar(inner[idx]);
            return signalA.Length > 0 && signalB.Length > 0;
        }

        private static char ToChar(OperatorType op)
        {
            switch (op)
            {
                case OperatorType.OPERATORTYPE_SUBCLASS:
                    return '-';
                case OperatorType.OPERATORTYPE_MULTIPLY:
                    return '*';
                case OperatorType.OPERATORTYPE_DIVIDE:
                    return '/';
                default:
                    return '+';
            }
        }

        private static OperatorType FromChar(char c)
        {
            switch (c)
            {
                case '-':
                    return OperatorType.OPERATORTYPE_SUBCLASS;
                case '*':
                    return OperatorType.OPERATORTYPE_MULTIPLY;
                case '/':
                    return OperatorType.OPERATORTYPE_DIVIDE;
                default:
                    return OperatorType.OPERATORTYPE_ADD;
            }
        }
    }
}
