/*
 * A rows x columns matrix of doubles, read and written by [row, column]. Determinant uses
 * Gaussian elimination with partial pivoting (0 exactly when a pivot column is all zero), and
 * Inverse uses Gauss-Jordan elimination; both need a square matrix. The engine applies a matrix
 * M to a vector x as y[r] = sum over c of M[r, c] * x[c].
 */
using System;

namespace Compute
{
    /// <summary>
    /// Matrix of doubles, used for spillover and compensation.
    /// </summary>
    [Serializable]
    public class Matrix
    {
        #region "private variable"

        private int m_Rows;
        private int m_Columns;
        private double[,] m_Values;

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// A rows x columns matrix of zeros.
        /// </summary>
        public Matrix(int rows, int columns)
        {
            if (rows < 0)
            {
                throw new ArgumentOutOfRangeException("rows");
            }
            if (columns < 0)
            {
                throw new ArgumentOutOfRangeException("columns");
            }
            m_Rows = rows;
            m_Columns = columns;
            m_Values = new double[rows, columns];
        }

        #endregion

        #region "member property"

        /// <summary>
        /// Number of rows.
        /// </summary>
        public int Rows
        {
            get
            {
                return m_Rows;
            }
        }

        /// <summary>
        /// Number of columns.
        /// </summary>
        public int Columns
        {
            get
            {
                return m_Columns;
            }
        }

        /// <summary>
        /// Value at [row, column].
        /// </summary>
        public double this[int row, int column]
        {
            get
            {
                return m_Values[row, column];
            }
            set
            {
                m_Values[row, column] = value;
            }
        }

        #endregion

        #region "member function"

        /// <summary>
        /// Determinant of a square matrix; 1 for a 0 x 0 matrix.
        /// </summary>
        public double Determinant()
        {
            CheckSquare();
            int n = m_Rows;
            double[,] a = (double[,])m_Values.Clone();
            double det = 1.0;
            for (int k = 0; k < n; k++)
            {
                int pivot = FindPivot(a, k, n);
                if (a[pivot, k] == 0.0)
                {
                    return 0.0;
                }
                if (pivot != k)
                {
                    SwapRows(a, pivot, k, n);
                    det = -det;
                }
                det *= a[k, k];
                for (int i = k + 1; i < n; i++)
                {
                    double factor = a[i, k] / a[k, k];
                    if (factor == 0.0)
                    {
                        continue;
                    }
                    for (int j = k; j < n; j++)
                    {
                        a[i, j] -= factor * a[k, j];
                    }
                }
            }
            return det;
        }

        /// <summary>
        /// Inverse of a square matrix. Throws InvalidOperationException when it is singular.
        /// </summary>
        public Matrix Inverse()
        {
            CheckSquare();
            int n = m_Rows;
            double[,] a = (double[,])m_Values.Clone();
            Matrix result = new Matrix(n, n);
            double[,] inv = result.m_Values;
            for (int i = 0; i < n; i++)
            {
                inv[i, i] = 1.0;
            }
            for (int k = 0; k < n; k++)
            {
                int pivot = FindPivot(a, k, n);
                if (a[pivot, k] == 0.0)
                {
                    throw new InvalidOperationException("Matrix is singular.");
                }
                if (pivot != k)
                {
                    SwapRows(a, pivot, k, n);
                    SwapRows(inv, pivot, k, n);
                }
                double p = a[k, k];
                for (int j = 0; j < n; j++)
                {
                    a[k, j] /= p;
                    inv[k, j] /= p;
                }
                for (int i = 0; i < n; i++)
                {
                    if (i == k)
                    {
                        continue;
                    }
                    double factor = a[i, k];
                    if (factor == 0.0)
                    {
                        continue;
                    }
                    for (int j = 0; j < n; j++)
                    {
                        a[i, j] -= factor * a[k, j];
                        inv[i, j] -= factor * inv[k, j];
                    }
                }
            }
            return result;
        }

        #endregion

        #region "private method"

        private void CheckSquare()
        {
            if (m_Rows != m_Columns)
            {
                throw new InvalidOperationException("Matrix is not square.");
            }
        }

        private static int FindPivot(double[,] a, int k, int n)
        {
            int pivot = k;
            double max = Math.Abs(a[k, k]);
            for (int i = k + 1; i < n; i++)
            {
                double v = Math.Abs(a[i, k]);
                if (v > max)
                {
                    max = v;
                    pivot = i;
                }
            }
            return pivot;
        }

        private static void SwapRows(double[,] a, int r1, int r2, int n)
        {
            for (int j = 0; j < n; j++)
            {
                double t = a[r1, j];
                a[r1, j] = a[r2, j];
                a[r2, j] = t;
            }
        }

        #endregion
    }
}
