/*
 * Serializable list types of the compute engine, plus two small shared definitions. Every VList*
 * derives from List<T> so callers get Count, the indexer, Add, Clear, IndexOf, Contains, Remove
 * and RemoveAt, and the lists can be saved or cloned with BinaryFormatter. VListSignalSection holds
 * one float array per event section (the values of one signal); VListFilterSection holds one bool
 * array per event section (true = the event passes the gate). FluoSum names the number of
 * fluorescence colours a compensation matrix is built for; FCSPara is the FCS writing state that
 * GetFCSPara fills and SaveData hands back.
 */
using System;
using System.Collections.Generic;

namespace Compute
{
    /// <summary>
    /// Number of fluorescence colours; used as a byte, (byte)FluoSum.FOURCOLORFLUO == 4.
    /// </summary>
    public enum FluoSum : byte
    {
        FOURCOLORFLUO = 4
    }

    /// <summary>
    /// FCS writing parameters, filled by the FCS layer and passed back to it by ref.
    /// </summary>
    [Serializable]
    public class FCSPara
    {
        /// <summary>
        /// $PAR of the file being written.
        /// </summary>
        public int ParameterCount { get; set; }

        /// <summary>
        /// Events already in the file.
        /// </summary>
        public long EventCount { get; set; }

        /// <summary>
        /// Byte offset of DATA; 0 when no file has been started yet.
        /// </summary>
        public long DataBegin { get; set; }
    }

    /// <summary>
    /// List of floats.
    /// </summary>
    [Serializable]
    public class VListFloat : List<float>
    {
    }

    /// <summary>
    /// Dispose only empties the list; there is no unmanaged memory behind it.
    /// </summary>
    [Serializable]
    public class VListInt : List<int>, IDisposable
    {
        /// <summary>
        /// Empties the list.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }
    }

    /// <summary>
    /// List of bools.
    /// </summary>
    [Serializable]
    public class VListBool : List<bool>
    {
    }

    /// <summary>
    /// Event sections read as one run of events.
    /// </summary>
    [Serializable]
    public class VListEventSection : List<EventSection>
    {
    }

    /// <summary>
    /// Element i is the gate flag array of event section i: element e is true when event e of that
    /// section passes the gate. A missing or short array means the events it lacks do not pass.
    /// </summary>
    [Serializable]
    public class VListFilterSection : List<bool[]>
    {
    }

    /// <summary>
    /// Element i holds the values of one signal for the Count events of event section i.
    /// </summary>
    [Serializable]
    public class VListSignalSection : List<float[]>
    {
    }
}
