/*
 * Tube-related settings (write side). The factory hands out one shared settings object whose
 * analysis memory upper limit defaults to 2048 MB.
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
        internal const int DefaultAnalysisTubeMemoryUpperLimit_MB = 2048;

        private int m_AnalysisTubeMemoryUpperLimit_MB = DefaultAnalysisTubeMemoryUpperLimit_MB;

        public int AnalysisTubeMemoryUpperLimit_MB
        {
            get { return m_AnalysisTubeMemoryUpperLimit_MB; }
            set { m_AnalysisTubeMemoryUpperLimit_MB = value > 0 ? value : DefaultAnalysisTubeMemoryUpperLimit_MB; }
        }
    }

    public static class CTG_Tube_WDC_Factory
    {
        private static readonly object s_Sync = new object();
        private static TubeSettings s_TubeSettings;

        /// <summary>
        /// Returns the shared settings, created with defaults on first use.
        /// </summary>
        public static ITubeSettings CreateTubeSettings()
        {
            lock (s_Sync)
            {
                if (s_TubeSettings == null)
                {
                    s_TubeSettings = new TubeSettings();
                }
                return s_TubeSettings;
            }
        }
    }
}
