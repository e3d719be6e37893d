/*
 * Custom (computed) signals. A custom signal is written into signal idxDest of every event of a
 * list of sections as
 *     dest = (A opAB B) opC C
 * evaluated left to right in float arithmetic: first the two sources are combined, then the
 * constant C is applied (so A_ADD_B_MUL_C gives (A + B) * C). A and B are the values of signals
 * idxA and idxB of the same event; E ("Events") stands for the event count the caller passes (the
 * total number of events of the list) and is the same for every event. Division follows IEEE
 * float rules (x / 0 gives an infinity or NaN). Sections that lack idxDest or a source signal are
 * skipped. Writing idxDest of a compensated section whose custom signal is shared with the raw
 * section writes the raw section's value.
 */
using System;

namespace Compute
{
    /// <summary>
    /// Computes custom signals of the form (X op Y) op C over event sections.
    /// </summary>
    public class ComputeEngineCustomSignal
    {
        private enum Op
        {
            Add,
            Subtract,
            Multiply,
            Divide
        }

        #region "A op B op C"

        /// <summary>
        /// dest = (A + B) + C
        /// </summary>
        public void CalcSignalValue_A_ADD_B_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Add, Op.Add, C);
        }

        /// <summary>
        /// dest = (A + B) - C
        /// </summary>
        public void CalcSignalValue_A_ADD_B_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Add, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A + B) * C
        /// </summary>
        public void CalcSignalValue_A_ADD_B_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Add, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A + B) / C
        /// </summary>
        public void CalcSignalValue_A_ADD_B_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Add, Op.Divide, C);
        }

        /// <summary>
        /// dest = (A - B) + C
        /// </summary>
        public void CalcSignalValue_A_SUB_B_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Subtract, Op.Add, C);
        }

        /// <summary>
        /// dest = (A - B) - C
        /// </summary>
        public void CalcSignalValue_A_SUB_B_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Subtract, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A - B) * C
        /// </summary>
        public void CalcSignalValue_A_SUB_B_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Subtract, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A - B) / C
        /// </summary>
        public void CalcSignalValue_A_SUB_B_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Subtract, Op.Divide, C);
        }

        /// <summary>
        /// dest = (A * B) + C
        /// </summary>
        public void CalcSignalValue_A_MUL_B_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Multiply, Op.Add, C);
        }

        /// <summary>
        /// dest = (A * B) - C
        /// </summary>
        public void CalcSignalValue_A_MUL_B_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Multiply, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A * B) * C
        /// </summary>
        public void CalcSignalValue_A_MUL_B_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Multiply, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A * B) / C
        /// </summary>
        public void CalcSignalValue_A_MUL_B_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Multiply, Op.Divide, C);
        }

        /// <summary>
        /// dest = (A / B) + C
        /// </summary>
        public void CalcSignalValue_A_DIV_B_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Divide, Op.Add, C);
        }

        /// <summary>
        /// dest = (A / B) - C
        /// </summary>
        public void CalcSignalValue_A_DIV_B_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Divide, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A / B) * C
        /// </summary>
        public void CalcSignalValue_A_DIV_B_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Divide, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A / B) / C
        /// </summary>
        public void CalcSignalValue_A_DIV_B_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int idxB, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, SignalSource(idxB), 0, Op.Divide, Op.Divide, C);
        }

        #endregion

        #region "E op B op C"

        /// <summary>
        /// dest = (E + B) + C
        /// </summary>
        public void CalcSignalValue_E_ADD_B_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Add, Op.Add, C);
        }

        /// <summary>
        /// dest = (E + B) - C
        /// </summary>
        public void CalcSignalValue_E_ADD_B_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Add, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E + B) * C
        /// </summary>
        public void CalcSignalValue_E_ADD_B_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Add, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E + B) / C
        /// </summary>
        public void CalcSignalValue_E_ADD_B_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Add, Op.Divide, C);
        }

        /// <summary>
        /// dest = (E - B) + C
        /// </summary>
        public void CalcSignalValue_E_SUB_B_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Subtract, Op.Add, C);
        }

        /// <summary>
        /// dest = (E - B) - C
        /// </summary>
        public void CalcSignalValue_E_SUB_B_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Subtract, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E - B) * C
        /// </summary>
        public void CalcSignalValue_E_SUB_B_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Subtract, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E - B) / C
        /// </summary>
        public void CalcSignalValue_E_SUB_B_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Subtract, Op.Divide, C);
        }

        /// <summary>
        /// dest = (E * B) + C
        /// </summary>
        public void CalcSignalValue_E_MUL_B_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Multiply, Op.Add, C);
        }

        /// <summary>
        /// dest = (E * B) - C
        /// </summary>
        public void CalcSignalValue_E_MUL_B_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Multiply, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E * B) * C
        /// </summary>
        public void CalcSignalValue_E_MUL_B_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Multiply, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E * B) / C
        /// </summary>
        public void CalcSignalValue_E_MUL_B_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Multiply, Op.Divide, C);
        }

        /// <summary>
        /// dest = (E / B) + C
        /// </summary>
        public void CalcSignalValue_E_DIV_B_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Divide, Op.Add, C);
        }

        /// <summary>
        /// dest = (E / B) - C
        /// </summary>
        public void CalcSignalValue_E_DIV_B_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Divide, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E / B) * C
        /// </summary>
        public void CalcSignalValue_E_DIV_B_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Divide, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E / B) / C
        /// </summary>
        public void CalcSignalValue_E_DIV_B_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, int idxB, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, SignalSource(idxB), 0, Op.Divide, Op.Divide, C);
        }

        #endregion

        #region "A op E op C"

        /// <summary>
        /// dest = (A + E) + C
        /// </summary>
        public void CalcSignalValue_A_ADD_E_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Add, Op.Add, C);
        }

        /// <summary>
        /// dest = (A + E) - C
        /// </summary>
        public void CalcSignalValue_A_ADD_E_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Add, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A + E) * C
        /// </summary>
        public void CalcSignalValue_A_ADD_E_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Add, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A + E) / C
        /// </summary>
        public void CalcSignalValue_A_ADD_E_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Add, Op.Divide, C);
        }

        /// <summary>
        /// dest = (A - E) + C
        /// </summary>
        public void CalcSignalValue_A_SUB_E_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Subtract, Op.Add, C);
        }

        /// <summary>
        /// dest = (A - E) - C
        /// </summary>
        public void CalcSignalValue_A_SUB_E_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Subtract, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A - E) * C
        /// </summary>
        public void CalcSignalValue_A_SUB_E_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Subtract, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A - E) / C
        /// </summary>
        public void CalcSignalValue_A_SUB_E_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Subtract, Op.Divide, C);
        }

        /// <summary>
        /// dest = (A * E) + C
        /// </summary>
        public void CalcSignalValue_A_MUL_E_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Multiply, Op.Add, C);
        }

        /// <summary>
        /// dest = (A * E) - C
        /// </summary>
        public void CalcSignalValue_A_MUL_E_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Multiply, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A * E) * C
        /// </summary>
        public void CalcSignalValue_A_MUL_E_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Multiply, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A * E) / C
        /// </summary>
        public void CalcSignalValue_A_MUL_E_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Multiply, Op.Divide, C);
        }

        /// <summary>
        /// dest = (A / E) + C
        /// </summary>
        public void CalcSignalValue_A_DIV_E_ADD_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Divide, Op.Add, C);
        }

        /// <summary>
        /// dest = (A / E) - C
        /// </summary>
        public void CalcSignalValue_A_DIV_E_SUB_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Divide, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (A / E) * C
        /// </summary>
        public void CalcSignalValue_A_DIV_E_MUL_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Divide, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (A / E) / C
        /// </summary>
        public void CalcSignalValue_A_DIV_E_DIV_C(VListEventSection listEventSection, int idxDest, int idxA, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, SignalSource(idxA), 0, -1, eventCount, Op.Divide, Op.Divide, C);
        }

        #endregion

        #region "E op E op C"

        /// <summary>
        /// dest = (E + E) + C
        /// </summary>
        public void CalcSignalValue_E_ADD_E_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Add, Op.Add, C);
        }

        /// <summary>
        /// dest = (E + E) - C
        /// </summary>
        public void CalcSignalValue_E_ADD_E_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Add, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E + E) * C
        /// </summary>
        public void CalcSignalValue_E_ADD_E_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Add, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E + E) / C
        /// </summary>
        public void CalcSignalValue_E_ADD_E_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Add, Op.Divide, C);
        }

        /// <summary>
        /// dest = (E - E) + C
        /// </summary>
        public void CalcSignalValue_E_SUB_E_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Subtract, Op.Add, C);
        }

        /// <summary>
        /// dest = (E - E) - C
        /// </summary>
        public void CalcSignalValue_E_SUB_E_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Subtract, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E - E) * C
        /// </summary>
        public void CalcSignalValue_E_SUB_E_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Subtract, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E - E) / C
        /// </summary>
        public void CalcSignalValue_E_SUB_E_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Subtract, Op.Divide, C);
        }

        /// <summary>
        /// dest = (E * E) + C
        /// </summary>
        public void CalcSignalValue_E_MUL_E_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Multiply, Op.Add, C);
        }

        /// <summary>
        /// dest = (E * E) - C
        /// </summary>
        public void CalcSignalValue_E_MUL_E_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Multiply, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E * E) * C
        /// </summary>
        public void CalcSignalValue_E_MUL_E_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Multiply, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E * E) / C
        /// </summary>
        public void CalcSignalValue_E_MUL_E_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Multiply, Op.Divide, C);
        }

        /// <summary>
        /// dest = (E / E) + C
        /// </summary>
        public void CalcSignalValue_E_DIV_E_ADD_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Divide, Op.Add, C);
        }

        /// <summary>
        /// dest = (E / E) - C
        /// </summary>
        public void CalcSignalValue_E_DIV_E_SUB_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Divide, Op.Subtract, C);
        }

        /// <summary>
        /// dest = (E / E) * C
        /// </summary>
        public void CalcSignalValue_E_DIV_E_MUL_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Divide, Op.Multiply, C);
        }

        /// <summary>
        /// dest = (E / E) / C
        /// </summary>
        public void CalcSignalValue_E_DIV_E_DIV_C(VListEventSection listEventSection, int idxDest, int eventCount, float C)
        {
            Calc(listEventSection, idxDest, -1, eventCount, -1, eventCount, Op.Divide, Op.Divide, C);
        }

        #endregion

        #region "private method"

        /// <summary>
        /// idxA / idxB of -1 mean the constant valueA / valueB (the event count) instead of a signal.
        /// </summary>
        private static void Calc(VListEventSection listEventSection, int idxDest, int idxA, float valueA, int idxB, float valueB,
            Op opAB, Op opC, float c)
        {
            if (listEventSection == null || idxDest < 0)
            {
                return;
            }
            for (int i = 0; i < listEventSection.Count; i++)
            {
                EventSection section = listEventSection[i];
                if (section == null)
                {
                    continue;
                }
                int n = section.SignalCount;
                if (idxDest >= n || idxA >= n || idxB >= n || idxA < -1 || idxB < -1)
                {
                    continue;
                }
                for (int e = 0; e < section.Count; e++)
                {
                    float a = idxA == -1 ? valueA : section.GetValue(e, idxA);
                    float b = idxB == -1 ? valueB : section.GetValue(e, idxB);
                    float value = Apply(Apply(a, b, opAB), c, opC);
                    section.SetValue(e, idxDest, value);
                }
            }
        }

        /// <summary>
        /// A negative signal index becomes -2 so that it is skipped instead of read as the
        /// constant marker -1.
        /// </summary>
        private static int SignalSource(int idxSignal)
        {
            return idxSignal < 0 ? -2 : idxSignal;
        }

        private static float Apply(float left, float right, Op op)
        {
            switch (op)
            {
                case Op.Add:
                    return left + right;
                case Op.Subtract:
                    return left - right;
                case Op.Multiply:
                    return left * right;
                default:
                    return left / right;
            }
        }

        #endregion
    }
}
