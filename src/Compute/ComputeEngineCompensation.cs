/*
 * Fluorescence compensation of event sections. For each event, the signals at the positions
 * listed in listSignalIndex form a vector x (entry k = signal listSignalIndex[k]); the k-th entry
 * of that list matches row and column k of the matrix and entry k of the background list. The
 * compensated value written to position listSignalIndex[r] of the output section is
 *     y[r] = sum over k of M[r, k] * (x[k] - background[k])
 * (a missing background entry counts as 0; only k, r below min(list count, matrix rows, matrix
 * columns) take part). The area matrix applies to the area positions and the height matrix to the
 * height positions; a null matrix leaves its positions alone. All other signals of the output are
 * not written (they are shared with or copied from the source by
 * SynchronousEventSectionCompensation). Section i of the output pairs with section i of the source.
 */
using System;

namespace Compute
{
    /// <summary>
    /// Applies compensation matrices to event sections.
    /// </summary>
    public class ComputeEngineCompensation
    {
        #region "member function"

        /// <summary>
        /// Compensates every section pair (compensation[i], source[i]) for i below the smaller of
        /// the two list counts.
        /// </summary>
        public void CalcCompensation(VListEventSection listEventSectionCompensation, VListEventSection listEventSection,
            Matrix matrixA, VListFloat listBackGroundA, VListInt listSignalIndexA,
            Matrix matrixH, VListFloat listBackGroundH, VListInt listSignalIndexH)
        {
            if (listEventSectionCompensation == null || listEventSection == null)
            {
                return;
            }
            int count = Math.Min(listEventSectionCompensation.Count, listEventSection.Count);
            for (int i = 0; i < count; i++)
            {
                CalcCompensation_Section(listEventSectionCompensation[i], listEventSection[i],
                    matrixA, listBackGroundA, listSignalIndexA,
                    matrixH, listBackGroundH, listSignalIndexH);
            }
        }

        /// <summary>
        /// Compensates one section: the area positions with matrixA, then the height positions
        /// with matrixH, over min(source.Count, compensation.Count) events.
        /// </summary>
        public void CalcCompensation_Section(EventSection eventSectionCompensation, EventSection eventSection,
            Matrix matrixA, VListFloat listBackGroundA, VListInt listSignalIndexA,
            Matrix matrixH, VListFloat listBackGroundH, VListInt listSignalIndexH)
        {
            if (eventSectionCompensation == null || eventSection == null)
            {
                return;
            }
            Apply(eventSectionCompensation, eventSection, matrixA, listBackGroundA, listSignalIndexA);
            Apply(eventSectionCompensation, eventSection, matrixH, listBackGroundH, listSignalIndexH);
        }

        #endregion

        #region "private method"

        private static void Apply(EventSection dest, EventSection source, Matrix matrix, VListFloat listBackGround, VListInt listSignalIndex)
        {
            if (matrix == null || listSignalIndex == null)
            {
                return;
            }
            int n = Math.Min(listSignalIndex.Count, Math.Min(matrix.Rows, matrix.Columns));
            if (n == 0)
            {
                return;
            }
            int[] index = new int[n];
            double[] background = new double[n];
            for (int k = 0; k < n; k++)
            {
                index[k] = listSignalIndex[k];
                if (index[k] < 0 || index[k] >= source.SignalCount || index[k] >= dest.SignalCount)
                {
                    return;
                }
                if (listBackGround != null && k < listBackGround.Count)
                {
                    background[k] = listBackGround[k];
                }
            }
            double[,] m = new double[n, n];
            for (int r = 0; r < n; r++)
            {
                for (int k = 0; k < n; k++)
                {
                    m[r, k] = matrix[r, k];
                }
            }
            // A compensated position must never write through to the raw data it may share.
            for (int k = 0; k < n; k++)
            {
                dest.MakeSignalOwn(index[k]);
            }

            int events = Math.Min(source.Count, dest.Count);
            double[] x = new double[n];
            for (int e = 0; e < events; e++)
            {
                for (int k = 0; k < n; k++)
                {
                    x[k] = source.GetValue(e, index[k]) - background[k];
                }
                for (int r = 0; r < n; r++)
                {
                    double sum = 0.0;
                    for (int k = 0; k < n; k++)
                    {
                        sum += m[r, k] * x[k];
                    }
                    dest.SetValue(e, index[r], (float)sum);
                }
            }
        }

        #endregion
    }
}
