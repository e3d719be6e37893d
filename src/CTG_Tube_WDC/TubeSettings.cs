/*
 * Tube-related settings (write side). The factory hands out one shared settings object whose
 * analysis memory upper limit is 2048 MB.
 */
using System;

namespace CTG_Tube_WDC
{
    /// <summary>
    /// Settings read by the tube management code.
    /// </summary>
    public interface ITubeSettings
    {
        /// <summary>
        /// Memory upper limit, in megabytes, for the event data of analysed tubes.
        /// </summary>
        int AnalysisTubeMemoryUpperLimit_MB { get; }
    }

    [Serializable]
    internal class TubeSettings : ITubeSettings
    {
        private int m_AnalysisTubeMemoryUpperLimit_MB = 2048;

        /// <summary>
        /// Memory upper limit, in megabytes, for the event data of analysed tubes; 2048.
        /// </summary>
        public int AnalysisTubeMemoryUpperLimit_MB
        {
            get { return m_AnalysisTubeMemoryUpperLimit_MB; }
        }
    }

    /// <summary>
    /// Hands out the tube settings.
    /// </summary>
    public static class CTG_Tube_WDC_Factory
    {
        private static readonly object m_Sync = new object();
        private static TubeSettings m_TubeSettings;

        /// <summary>
        /// Returns the shared settings, created with defaults on first use.
        /// </summary>
        public static ITubeSettings CreateTubeSettings()
        {
            lock (m_Sync)
            {
                if (m_TubeSettings == null)
                {
                    m_TubeSettings = new TubeSettings();
                }
                return m_TubeSettings;
            }
        }
    }
}
