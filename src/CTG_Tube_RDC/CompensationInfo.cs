/*
 * Fluorescence compensation settings of one signal type (height or area) of a tube: channel
 * names, the gains and autofluorescence backgrounds they were set at, autofluorescence ratios and
 * the spillover matrix. The matrix applied to event data is the inverse of the spillover matrix.
 */
using System;
using System.Collections.Generic;
using Compute;

namespace CTG_Tube_RDC
{
    /// <summary>
    /// Compensation settings of one signal type over a list of fluorescence channels.
    /// </summary>
    [Serializable]
    public class CompensationInfo
    {
        #region "private variable"

        private string[] m_ArrayChannelName;
        private int[] m_ArrayGain;
        private float[] m_ArrayBackGroundValue;
        private float[] m_ArrayAutoFluoRadio;
        // spillover: [i, j] = part of the dye of channel i seen in channel j; identity when new
        private float[,] m_CompensationMatrix;
        // inverse of the spillover matrix, rebuilt by CalcCompensationData / UpdateCompensationMatrix
        private Matrix m_MatrixCompensation;

        #endregion

        #region "contruction and destruction"

        /// <summary>
        /// Identity spillover over the given fluorescence channels; gains, backgrounds and
        /// autofluorescence ratios 0.
        /// </summary>
        public CompensationInfo(List<string> listChannelName)
        {
            int n = listChannelName == null ? 0 : listChannelName.Count;
            m_ArrayChannelName = n == 0 ? new string[0] : listChannelName.ToArray();
            m_ArrayGain = new int[n];
            m_ArrayBackGroundValue = new float[n];
            m_ArrayAutoFluoRadio = new float[n];
            m_CompensationMatrix = new float[n, n];
            for (int i = 0; i < n; i++)
            {
                m_CompensationMatrix[i, i] = 1;
            }
            CalcCompensationData();
        }

        /// <summary>
        /// Deep copy.
        /// </summary>
        public CompensationInfo(CompensationInfo source)
            : this(source == null ? null : new List<string>(source.m_ArrayChannelName))
        {
            if (source != null)
            {
                m_ArrayGain = (int[])source.m_ArrayGain.Clone();
                m_ArrayBackGroundValue = (float[])source.m_ArrayBackGroundValue.Clone();
                m_ArrayAutoFluoRadio = (float[])source.m_ArrayAutoFluoRadio.Clone();
                m_CompensationMatrix = (float[,])source.m_CompensationMatrix.Clone();
                CalcCompensationData();
            }
        }

        #endregion

        #region "property"

        /// <summary>
        /// The channel names, in matrix order.
        /// </summary>
        public string[] ArrayChannelName
        {
            get
            {
                return m_ArrayChannelName;
            }
        }

        /// <summary>
        /// Gain of each channel; a set array is cut or padded with 0 to the channel count.
        /// </summary>
        public int[] ArrayGain
        {
            get
            {
                return m_ArrayGain;
            }
            set
            {
                m_ArrayGain = Resize(value, m_ArrayChannelName.Length);
            }
        }

        /// <summary>
        /// Autofluorescence background of each channel; a set array is cut or padded with 0 to the channel count.
        /// </summary>
        public float[] ArrayBackGroundValue
        {
            get
            {
                return m_ArrayBackGroundValue;
            }
            set
            {
                m_ArrayBackGroundValue = Resize(value, m_ArrayChannelName.Length);
            }
        }

        /// <summary>
        /// Autofluorescence ratio of each channel.
        /// </summary>
        public float[] ArrayAutoFluoRadio
        {
            get
            {
                return m_ArrayAutoFluoRadio;
            }
        }

        /// <summary>
        /// Spillover matrix, rows and columns in ArrayChannelName order.
        /// </summary>
        public float[,] CompensationMatrix
        {
            get
            {
                return m_CompensationMatrix;
            }
        }

        #endregion

        #region "public method"

        /// <summary>
        /// True when the matrix covers exactly these channels in this order (names compared
        /// ignoring case).
        /// </summary>
        public bool CheckMatrix(List<string> listChannelName)
        {
            if (listChannelName == null || listChannelName.Count != m_ArrayChannelName.Length)
            {
                return false;
            }

            for (int i = 0; i < m_ArrayChannelName.Length; i++)
            {
                if (!string.Equals(m_ArrayChannelName[i], listChannelName[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Index of the channel (name compared ignoring case); -1 when not found.
        /// </summary>
        public int FindChannelIdx(string channelName)
        {
            for (int i = 0; i < m_ArrayChannelName.Length; i++)
            {
                if (string.Equals(m_ArrayChannelName[i], channelName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// True when the matrix covers the channel.
        /// </summary>
        public bool IsMatrixContainChannelName(string channelName)
        {
            return FindChannelIdx(channelName) != -1;
        }

        /// <summary>
        /// Gain the channel's coefficients were set at; 0 for an unknown channel.
        /// </summary>
        public int FindGain(string channelName)
        {
            int idx = FindChannelIdx(channelName);
            return idx == -1 ? 0 : m_ArrayGain[idx];
        }

        /// <summary>
        /// Autofluorescence ratio of the channel; 0 for an unknown channel.
        /// </summary>
        public float FindAutoFluoRadio(string channelName)
        {
            int idx = FindChannelIdx(channelName);
            return idx == -1 ? 0 : m_ArrayAutoFluoRadio[idx];
        }

        /// <summary>
        /// Sets a channel's gain and rescales what depends on it, taking the signal as
        /// proportional to the gain: with k = new / old gain, the spillover the channel receives
        /// (column) is multiplied by k, the spillover it sends (row) divided by k, and its
        /// background multiplied by k. A previous gain of 0 only records the gain. Unknown
        /// channels are ignored. Call CalcCompensationData afterwards.
        /// </summary>
        public void SetGainAndUpdateCompensation(string channelName, int gain)
        {
            int idx = FindChannelIdx(channelName);
            if (idx == -1)
            {
                return;
            }

            int oldGain = m_ArrayGain[idx];
            if (oldGain > 0 && gain > 0 && oldGain != gain)
            {
                float k = (float)gain / oldGain;
                int n = m_ArrayChannelName.Length;
                for (int j = 0; j < n; j++)
                {
                    if (j != idx)
                    {
                        m_CompensationMatrix[j, idx] *= k;
                        m_CompensationMatrix[idx, j] /= k;
                    }
                }
                m_ArrayBackGroundValue[idx] *= k;
            }

            m_ArrayGain[idx] = gain;
        }

        /// <summary>
        /// Takes the spillover coefficients and autofluorescence ratios of the channels this
        /// info shares with another one; gains and backgrounds stay.
        /// </summary>
        public void Copy_Exist(CompensationInfo source)
        {
            if (source == null)
            {
                return;
            }

            int n = m_ArrayChannelName.Length;
            for (int i = 0; i < n; i++)
            {
                int si = source.FindChannelIdx(m_ArrayChannelName[i]);
                if (si == -1)
                {
                    continue;
                }

                m_ArrayAutoFluoRadio[i] = source.m_ArrayAutoFluoRadio[si];
                for (int j = 0; j < n; j++)
                {
                    int sj = source.FindChannelIdx(m_ArrayChannelName[j]);
                    if (sj != -1)
                    {
                        m_CompensationMatrix[i, j] = source.m_CompensationMatrix[si, sj];
                    }
                }
            }

            CalcCompensationData();
        }

        /// <summary>
        /// Rebuilds the compensation matrix from the spillover matrix.
        /// </summary>
        public void CalcCompensationData()
        {
            m_MatrixCompensation = BuildCompensationMatrix();
        }

        /// <summary>
        /// Rebuilds the compensation matrix after the ratios or coefficients were changed
        /// directly. fluoSum (number of colours of the instrument) does not change the result.
        /// </summary>
        public void UpdateCompensationMatrix(byte fluoSum)
        {
            CalcCompensationData();
        }

        /// <summary>
        /// Matrix applied to event data: the inverse of the transposed spillover matrix. A singular
        /// spillover matrix is returned as it is, so Determinant() == 0 tells the caller.
        /// </summary>
        public Matrix GetCompensationMatrix()
        {
            if (m_MatrixCompensation == null)
            {
                CalcCompensationData();
            }

            return m_MatrixCompensation;
        }

        /// <summary>
        /// Gives the channel names, the compensation matrix and the background to subtract per
        /// channel (background value x autofluorescence ratio).
        /// </summary>
        public void AnalyzeCompensationInfo(ref List<string> listChannelName, ref Matrix matrix, ref VListFloat listBackGround)
        {
            if (listChannelName == null)
            {
                listChannelName = new List<string>();
            }
            listChannelName.Clear();
            listChannelName.AddRange(m_ArrayChannelName);

            matrix = GetCompensationMatrix();

            if (listBackGround == null)
            {
                listBackGround = new VListFloat();
            }
            for (int i = 0; i < m_ArrayChannelName.Length; i++)
            {
                listBackGround.Add(m_ArrayBackGroundValue[i] * m_ArrayAutoFluoRadio[i]);
            }
        }

        #endregion

        #region "private method"

        private Matrix BuildCompensationMatrix()
        {
            int n = m_ArrayChannelName.Length;
            Matrix spillover = new Matrix(n, n);
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // transposed: the engine applies y = M x, with x[j] the value in channel j
                    spillover[i, j] = m_CompensationMatrix[j, i];
                }
            }

            if (n == 0 || spillover.Determinant() == 0)
            {
                return spillover;
            }

            return spillover.Inverse();
        }

        private static T[] Resize<T>(T[] values, int length)
        {
            T[] result = new T[length];
            if (values != null)
            {
                Array.Copy(values, result, Math.Min(values.Length, length));
            }
            return result;
        }

        #endregion
    }
}
