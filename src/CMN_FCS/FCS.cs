/*
 * FCS 2.0/3.0/3.1 flow-cytometry data file: HEADER, TEXT (keyword/value pairs) and list-mode DATA.
 * Writes float32 little-endian event-major data; reads F, D and I data in either byte order.
 * Read methods return FCSErrorDefine codes as int and never let an exception escape. Write
 * methods return a code for a data set they cannot lay out; an exception of the file system
 * (path too long, folder missing, disk full, no access) reaches their caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace CMN_FCS
{
    /// <summary>
    /// Result codes of FCS.ReadFCS, ReadFCSText, WriteFcs, WriteFcsText and WriteFcsData.
    /// </summary>
    public enum FCSErrorDefine
    {
        /// <summary>
        /// These values are returned as plain int and are shared with ViewMessage, so renumbering
        /// them changes what callers compare against.
        /// </summary>
        FCSError_OK = 0,
        FCSError_FileOpenError = 1,     // file missing, locked, no access, disk / path error
        FCSError_FileDataError = 2,     // FCS file but damaged: truncated, offsets outside file, bad keywords
        FCSError_NoValidFile = 3,       // not an FCS file at all
        FCSError_OutOfMemory = 4,
        FCSError_FCSException = 5       // any other unexpected exception
    }

    /// <summary>
    /// Tube load results. They share the int space with FCSErrorDefine (callers compare one
    /// result against both), so OK is 0, the file-open and out-of-memory messages reuse the
    /// matching FCSErrorDefine values and MSG_ERR_COMMON lies outside that range.
    /// </summary>
    public enum ViewMessage
    {
        MSG_ERR_OK = FCSErrorDefine.FCSError_OK,
        MSG_ERR_OPENFILE_IS_ERROR = FCSErrorDefine.FCSError_FileOpenError,
        MSG_ERR_OUT_OF_MEMORY = FCSErrorDefine.FCSError_OutOfMemory,
        /// <summary>
        /// 100 keeps this code clear of the FCSErrorDefine values 0 to 5.
        /// </summary>
        MSG_ERR_COMMON = 100
    }

    /// <summary>
    /// FCS version strings and standard keyword names.
    /// </summary>
    public static class FCSKeyWords
    {
        /// <summary>
        /// On read, the header check accepts any "FCSd.d" prefix, so Version can hold another
        /// string. BuildText replaces any value other than these three with FCS3.1 before writing.
        /// </summary>
        public const string FCS2_0 = "FCS2.0";
        public const string FCS3_0 = "FCS3.0";
        public const string FCS3_1 = "FCS3.1";

        /// <summary>
        /// The keyword stores and the lookup dictionary in ParseFile compare names
        /// case-insensitively, so the case used here does not matter.
        /// </summary>
        public const string BEGINANALYSIS = "$BEGINANALYSIS";
        public const string ENDANALYSIS = "$ENDANALYSIS";
        public const string BEGINSTEXT = "$BEGINSTEXT";
        public const string ENDSTEXT = "$ENDSTEXT";
        public const string BEGINDATA = "$BEGINDATA";
        public const string ENDDATA = "$ENDDATA";
        public const string BYTEORD = "$BYTEORD";
        public const string DATATYPE = "$DATATYPE";
        public const string MODE = "$MODE";
        public const string NEXTDATA = "$NEXTDATA";
        public const string PAR = "$PAR";
        public const string TOT = "$TOT";

        /// <summary>"$PnN" for 1-based parameter n.</summary>
        public static string PnN(int n)
        {
            // For example, n = 3 gives "$P3N". The invariant culture keeps the digits plain ASCII
            // under any culture.
            return "$P" + n.ToString(CultureInfo.InvariantCulture) + "N";
        }

        /// <summary>"$PnB" (bits of parameter n).</summary>
        public static string PnB(int n)
        {
            return "$P" + n.ToString(CultureInfo.InvariantCulture) + "B";
        }

        /// <summary>"$PnE" (amplification of parameter n).</summary>
        public static string PnE(int n)
        {
            return "$P" + n.ToString(CultureInfo.InvariantCulture) + "E";
        }

        /// <summary>"$PnR" (range of parameter n).</summary>
        public static string PnR(int n)
        {
            return "$P" + n.ToString(CultureInfo.InvariantCulture) + "R";
        }
    }

    /// <summary>
    /// Standard keyword values.
    /// </summary>
    public static class FCSKeyValue
    {
        public const string O = "O";                    // data source: original (uncompensated) data
        /// <summary>
        /// Every file written here declares this order. ParseFile reads "1,2,3,4" as little-endian.
        /// </summary>
        public const string BYTEORD_LITTLE = "1,2,3,4";
        public const string DATATYPE_F = "F";
        public const string MODE_L = "L";
        public const string PnB_32 = "32";
        public const string PnE_LINEAR = "0,0";
        /// <summary>
        /// Written only when a parameter has no $PnR value yet; an existing range is kept.
        /// </summary>
        public const string DEFAULT_PnR = "262144";
    }

    /// <summary>
    /// One FCS data set: ordered keywords (case-insensitive lookup) and event data held as
    /// float[] in event-major order: Data[eventIndex * ParameterCount + parameterIndex].
    /// </summary>
    [Serializable]
    public class FCS
    {
        #region "private variable"

        /// <summary>
        /// The header is 6 version characters, 4 spaces and six 8-character offset fields: 6 + 4 +
        /// 48 = 58 bytes.
        /// </summary>
        private const int HeaderLength = 58;
        /// <summary>
        /// This is the largest number that fits an 8-digit header field. Larger DATA offsets are
        /// written as 0 in the header and given only by $BEGINDATA/$ENDDATA.
        /// </summary>
        private const long MaxHeaderOffset = 99999999;
        /// <summary>
        /// Extra bytes left after TEXT in incremental saves. They let TEXT grow (longer $TOT and
        /// $ENDDATA digits) without moving the event data.
        /// </summary>
        private const int TextReserve = 4096;
        private const char Delimiter = '|';

        /// <summary>
        /// m_keys keeps the write order and the first spelling of each key. m_values gives
        /// case-insensitive lookup. Every key in m_keys has an entry in m_values.
        /// </summary>
        private List<string> m_keys = new List<string>();
        private Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Kept non-null by the Data setter and by Clear, so the length checks never meet null.
        /// </summary>
        private float[] m_data = new float[0];
        private string m_version = FCSKeyWords.FCS3_1;

        #endregion

        #region "keywords, parameters, data"

        /// <summary>Header version, "FCS2.0", "FCS3.0" or "FCS3.1" on write; as found in the file on read.</summary>
        public string Version
        {
            get { return m_version; }
            set { m_version = value; }
        }

        /// <summary>Value of a keyword (case-insensitive), or null when absent.</summary>
        public string GetKeyword(string keyword)
        {
            string value;
            // The null check is needed because Dictionary.TryGetValue throws on a null key.
            if (keyword != null && m_values.TryGetValue(keyword, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>Value of a keyword (case-insensitive); false when absent.</summary>
        public bool TryGetKeyword(string keyword, out string value)
        {
            value = GetKeyword(keyword);
            return value != null;
        }

        /// <summary>Adds or replaces a keyword; a replaced keyword keeps its position.</summary>
        public void SetKeyword(string keyword, string value)
        {
            if (string.IsNullOrEmpty(keyword))
            {
                throw new ArgumentException("keyword is empty", "keyword");
            }
            // When a key is set again in another case, ContainsKey finds it. The old spelling and
            // position stay, and only the value changes.
            if (!m_values.ContainsKey(keyword))
            {
                m_keys.Add(keyword);
            }
            m_values[keyword] = value;
        }

        /// <summary>SetKeyword with the number as invariant-culture text.</summary>
        public void SetKeyword(string keyword, long value)
        {
            // The invariant culture keeps numbers free of group separators, so ParseLong can read
            // them back.
            SetKeyword(keyword, value.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>Removes all keywords and events; Version returns to FCS3.1.</summary>
        public void Clear()
        {
            m_keys.Clear();
            m_values.Clear();
            m_data = new float[0];
            m_version = FCSKeyWords.FCS3_1;
        }

        /// <summary>Number of parameters: the $PAR keyword (0 when absent or invalid).</summary>
        public int ParameterCount
        {
            get
            {
                // A missing or non-numeric $PAR gives -1 here, so the property returns 0. For
                // example, "abc" gives 0, and so does "0".
                long n = ParseLong(GetKeyword(FCSKeyWords.PAR), -1);
                return (n > 0 && n <= int.MaxValue) ? (int)n : 0;
            }
            // Any value is stored, including 0 or a negative one. CheckLayout rejects such counts
            // before a write.
            set { SetKeyword(FCSKeyWords.PAR, value); }
        }

        /// <summary>Events held in Data (Data.Length / ParameterCount). After ReadFCSText it is 0; see $TOT.</summary>
        public long EventCount
        {
            get
            {
                int par = ParameterCount;
                // Integer division drops a partial event. For example, 10 floats with $PAR 4 give
                // 2 events. The write methods reject such data through CheckLayout.
                return par > 0 ? m_data.Length / par : 0;
            }
        }

        /// <summary>Event values, event-major: event0 p1..pn, event1 p1..pn, ... Never null.</summary>
        public float[] Data
        {
            get { return m_data; }
            set { m_data = value ?? new float[0]; }
        }

        /// <summary>Sets $PAR and the event data together.</summary>
        public void SetData(float[] data, int parameterCount)
        {
            ParameterCount = parameterCount;
            Data = data;
        }

        /// <summary>$PnN of 1-based parameter n, or null.</summary>
        public string GetParameterName(int n)
        {
            return GetKeyword(FCSKeyWords.PnN(n));
        }

        /// <summary>Sets $PnN of 1-based parameter n.</summary>
        public void SetParameterName(int n, string name)
        {
            SetKeyword(FCSKeyWords.PnN(n), name);
        }

        #endregion

        #region "read"

        /// <summary>Reads HEADER, TEXT and DATA. On failure the object is left empty.</summary>
        public int ReadFCS(string path)
        {
            return Read(path, true);
        }

        /// <summary>Reads HEADER and TEXT only; Data stays empty. $TOT tells the event count.</summary>
        public int ReadFCSText(string path)
        {
            return Read(path, false);
        }

        private int Read(string path, bool readData)
        {
            // Clearing first means every failure path, including a failed open, leaves the object
            // empty.
            Clear();
            FileStream fs = null;
            try
            {
                try
                {
                    // FileShare.ReadWrite lets the file be read while another stream, such as one
                    // from OpenForWrite, holds it open for writing.
                    fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                catch (OutOfMemoryException)
                {
                    // Rethrown so the outer handler reports FCSError_OutOfMemory rather than an
                    // open error.
                    throw;
                }
                catch (Exception)
                {
                    return (int)FCSErrorDefine.FCSError_FileOpenError;
                }

                ParsedFile parsed;
                // ParseFile fills a separate ParsedFile, so this object gains keywords and data
                // only once the whole parse has succeeded.
                int ret = ParseFile(fs, readData, out parsed);
                if (ret != (int)FCSErrorDefine.FCSError_OK)
                {
                    return ret;
                }

                m_version = parsed.Version;
                foreach (KeyValuePair<string, string> kv in parsed.Keywords)
                {
                    // SetKeyword keeps the position of a keyword's first occurrence and the value
                    // of its last. The kw dictionary in ParseFile resolves duplicates the same
                    // way.
                    SetKeyword(kv.Key, kv.Value);
                }
                m_data = parsed.Data ?? new float[0];
                return (int)FCSErrorDefine.FCSError_OK;
            }
            catch (OutOfMemoryException)
            {
                Clear();
                return (int)FCSErrorDefine.FCSError_OutOfMemory;
            }
            catch (IOException)
            {
                // This catches EndOfStreamException from ReadExactly, raised by a truncated file,
                // and reports it as a damaged file.
                Clear();
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }
            catch (Exception)
            {
                Clear();
                return (int)FCSErrorDefine.FCSError_FCSException;
            }
            finally
            {
                if (fs != null)
                {
                    // Runs on every return path, including the early error returns inside the try
                    // block.
                    fs.Dispose();
                }
            }
        }

        /// <summary>What ParseFile found; Data is null unless requested.</summary>
        private class ParsedFile
        {
            public string Version;
            public List<KeyValuePair<string, string>> Keywords = new List<KeyValuePair<string, string>>();
            public float[] Data;
            public int ParameterCount;
            public long EventCount;
            public long DataBegin;
            public long DataLength;             // bytes of event data, TOT * bytes per event
            public bool IsFloat32Little;        // data bytes can be copied raw into a file we write
        }

        private int ParseFile(Stream fs, bool readData, out ParsedFile parsed)
        {
            parsed = new ParsedFile();
            long fileLength = fs.Length;
            // A file shorter than the 58-byte header cannot be FCS.
            if (fileLength < HeaderLength)
            {
                return (int)FCSErrorDefine.FCSError_NoValidFile;
            }

            byte[] header = ReadBytes(fs, 0, HeaderLength);
            string headerText = Encoding.ASCII.GetString(header);
            // The header must read "FCS", a digit, ".", a digit and four spaces. For example,
            // "FCS3.1    " passes, and Version becomes "FCS3.1".
            if (!headerText.StartsWith("FCS", StringComparison.Ordinal) || !char.IsDigit(headerText[3])
                || headerText[4] != '.' || !char.IsDigit(headerText[5]) || headerText.Substring(6, 4) != "    ")
            {
                return (int)FCSErrorDefine.FCSError_NoValidFile;
            }
            parsed.Version = headerText.Substring(0, 6);

            // The six fields are TEXT begin and end, DATA begin and end, and ANALYSIS begin and
            // end. Field i starts at character 10 + 8i, so DATA begin occupies characters 26 to
            // 33.
            long[] offsets = new long[6];
            for (int i = 0; i < 6; i++)
            {
                string field = headerText.Substring(10 + i * 8, 8).Trim();
                if (field.Length == 0)
                {
                    // A blank field counts as 0. For DATA, this leads to the $BEGINDATA/$ENDDATA
                    // fallback further down.
                    offsets[i] = 0;
                }
                else if (!long.TryParse(field, NumberStyles.None, CultureInfo.InvariantCulture, out offsets[i]))
                {
                    // NumberStyles.None allows digits only, so a sign, a decimal point or an
                    // exponent makes the header invalid.
                    return (int)FCSErrorDefine.FCSError_NoValidFile;
                }
            }

            long textBegin = offsets[0];
            long textEnd = offsets[1];
            // Offsets are inclusive, so TEXT spanning 58 to 1057 is 1000 bytes. TEXT must start
            // after the header and end inside the file.
            if (textBegin < HeaderLength || textEnd < textBegin || textEnd >= fileLength)
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }

            byte[] textBytes = ReadBytes(fs, textBegin, (int)(textEnd - textBegin + 1));
            if (!ParseText(textBytes, parsed.Keywords))
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }

            // This dictionary serves the checks below. A later duplicate keyword replaces an
            // earlier one.
            Dictionary<string, string> kw = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> kv in parsed.Keywords)
            {
                kw[kv.Key] = kv.Value;
            }

            // Supplemental TEXT: its keywords are added after the primary ones.
            long stextBegin = ParseLong(Lookup(kw, FCSKeyWords.BEGINSTEXT), 0);
            long stextEnd = ParseLong(Lookup(kw, FCSKeyWords.ENDSTEXT), 0);
            // Skipped when both offsets are 0, as in files written by this class. A supplemental
            // keyword already present in the primary TEXT is ignored, so the primary value wins.
            if (stextBegin > 0 || stextEnd > 0)
            {
                // The length limit is needed because ReadBytes takes an int count.
                if (stextBegin < HeaderLength || stextEnd < stextBegin || stextEnd >= fileLength || stextEnd - stextBegin >= int.MaxValue)
                {
                    return (int)FCSErrorDefine.FCSError_FileDataError;
                }
                List<KeyValuePair<string, string>> supplemental = new List<KeyValuePair<string, string>>();
                if (!ParseText(ReadBytes(fs, stextBegin, (int)(stextEnd - stextBegin + 1)), supplemental))
                {
                    return (int)FCSErrorDefine.FCSError_FileDataError;
                }
                foreach (KeyValuePair<string, string> kv in supplemental)
                {
                    if (!kw.ContainsKey(kv.Key))
                    {
                        kw[kv.Key] = kv.Value;
                        parsed.Keywords.Add(kv);
                    }
                }
            }

            long par = ParseLong(Lookup(kw, FCSKeyWords.PAR), -1);
            long tot = ParseLong(Lookup(kw, FCSKeyWords.TOT), -1);
            // A missing $PAR or $TOT parses as -1, so a missing value is rejected along with an
            // out-of-range one.
            if (par < 1 || par > 100000)
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }
            if (tot < 0)
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }
            // A missing $MODE is taken as list mode. Any other mode is rejected.
            string mode = (Lookup(kw, FCSKeyWords.MODE) ?? FCSKeyValue.MODE_L).Trim();
            if (!string.Equals(mode, FCSKeyValue.MODE_L, StringComparison.OrdinalIgnoreCase))
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }

            string dataType = (Lookup(kw, FCSKeyWords.DATATYPE) ?? string.Empty).Trim().ToUpperInvariant();
            if (dataType != "F" && dataType != "D" && dataType != "I")
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }
            // Spaces are removed before matching. Only plain ascending or descending orders of 1,
            // 2 or 4 bytes are accepted, so a mixed order such as "3,4,1,2" fails.
            string byteOrd = (Lookup(kw, FCSKeyWords.BYTEORD) ?? string.Empty).Replace(" ", string.Empty);
            bool bigEndian;
            if (byteOrd == "1,2,3,4" || byteOrd == "1,2" || byteOrd == "1")
            {
                bigEndian = false;
            }
            else if (byteOrd == "4,3,2,1" || byteOrd == "2,1")
            {
                bigEndian = true;
            }
            else
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }

            int[] bits = new int[par];
            ulong[] masks = new ulong[par];
            long bytesPerEvent = 0;
            bool allFloat32 = true;
            for (int p = 0; p < par; p++)
            {
                long bitCount = ParseLong(Lookup(kw, FCSKeyWords.PnB(p + 1)), -1);
                if (dataType == "F")
                {
                    // Float data must declare 32 bits or leave $PnB out. A missing $PnB is taken
                    // as 32.
                    if (bitCount != 32 && bitCount != -1)
                    {
                        return (int)FCSErrorDefine.FCSError_FileDataError;
                    }
                    bitCount = 32;
                }
                else if (dataType == "D")
                {
                    // Double data always uses 64 bits, whatever $PnB says.
                    bitCount = 64;
                    allFloat32 = false;
                }
                else
                {
                    allFloat32 = false;
                    // Integer data must use whole byte widths.
                    if (bitCount != 8 && bitCount != 16 && bitCount != 32 && bitCount != 64)
                    {
                        return (int)FCSErrorDefine.FCSError_FileDataError;
                    }
                    // 64 bits needs its own case because C# masks a ulong shift count to 6 bits:
                    // 1UL << 64 equals 1, so the formula would give a mask of 0.
                    masks[p] = bitCount == 64 ? ulong.MaxValue : (1UL << (int)bitCount) - 1;
                    double range;
                    string rangeText = Lookup(kw, FCSKeyWords.PnR(p + 1));
                    if (rangeText != null && double.TryParse(rangeText.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out range)
                        && range >= 2 && range <= masks[p])
                    {
                        ulong rangeValue = (ulong)range;
                        // The mask is narrowed only when $PnR is a power of two. For example, 16
                        // bits with $PnR 1024 gives a mask of 1023, so a raw value of 3077 reads
                        // as 5. A range of 1000 keeps the full 16-bit mask.
                        if ((rangeValue & (rangeValue - 1)) == 0)
                        {
                            masks[p] = rangeValue - 1;
                        }
                    }
                }
                bits[p] = (int)bitCount;
                // For example, integer parameters of 16, 16 and 32 bits give 2 + 2 + 4 = 8 bytes
                // per event.
                bytesPerEvent += bitCount / 8;
            }

            long dataBegin = offsets[2];
            long dataEnd = offsets[3];
            // Zero header fields, as written when offsets exceed 8 digits, send the lookup to the
            // TEXT keywords.
            if (dataBegin == 0 && dataEnd == 0)
            {
                dataBegin = ParseLong(Lookup(kw, FCSKeyWords.BEGINDATA), 0);
                dataEnd = ParseLong(Lookup(kw, FCSKeyWords.ENDDATA), 0);
            }
            // For example, 1000 events at 8 bytes each need 8000 bytes of DATA.
            long dataLength = tot * bytesPerEvent;
            // A file with no events and no DATA offsets passes without a DATA segment.
            if (tot > 0 || dataBegin > 0 || dataEnd > 0)
            {
                if (dataBegin < HeaderLength || dataEnd < dataBegin || dataEnd >= fileLength)
                {
                    return (int)FCSErrorDefine.FCSError_FileDataError;
                }
                // The segment may be longer than the events need, but not shorter.
                if (dataEnd - dataBegin + 1 < dataLength)
                {
                    return (int)FCSErrorDefine.FCSError_FileDataError;
                }
            }

            parsed.ParameterCount = (int)par;
            parsed.EventCount = tot;
            parsed.DataBegin = dataBegin;
            parsed.DataLength = dataLength;
            // Set when the DATA bytes are already float32 little-endian, so WriteFcsText can copy
            // them raw.
            parsed.IsFloat32Little = allFloat32 && !bigEndian;

            if (readData)
            {
                parsed.Data = ReadEvents(fs, dataBegin, tot, (int)par, dataType, bits, masks, bigEndian, bytesPerEvent);
            }
            return (int)FCSErrorDefine.FCSError_OK;
        }

        private static float[] ReadEvents(Stream fs, long dataBegin, long tot, int par, string dataType, int[] bits,
            ulong[] masks, bool bigEndian, long bytesPerEvent)
        {
            long count = tot * par;
            if (count > int.MaxValue - 64)
            {
                // Thrown as OutOfMemoryException, so Read reports FCSError_OutOfMemory.
                throw new OutOfMemoryException("too many events for one array");
            }
            float[] data = new float[count];
            // No events means nothing is read and no seek is made.
            if (count == 0)
            {
                return data;
            }

            fs.Seek(dataBegin, SeekOrigin.Begin);
            // Each chunk holds about 1 MiB of whole events. For example, 16 bytes per event gives
            // 65536 events and a 1048576-byte buffer. An event larger than 1 MiB gives one event
            // per chunk.
            long eventsPerChunk = Math.Max(1, (1 << 20) / bytesPerEvent);
            byte[] buffer = new byte[eventsPerChunk * bytesPerEvent];
            long index = 0;
            long eventsLeft = tot;
            // A swap is needed only when the file's byte order differs from the machine's, for
            // example a big-endian file read on a little-endian machine.
            bool swap = bigEndian == BitConverter.IsLittleEndian;
            while (eventsLeft > 0)
            {
                long events = Math.Min(eventsLeft, eventsPerChunk);
                int bytes = (int)(events * bytesPerEvent);
                ReadExactly(fs, buffer, bytes);
                if (dataType == "F" && !swap)
                {
                    // Float bytes in machine order are copied straight into the array. The
                    // destination offset is in bytes, which is why index is multiplied by 4.
                    Buffer.BlockCopy(buffer, 0, data, (int)(index * 4), bytes);
                    index += events * par;
                }
                else
                {
                    int pos = 0;
                    for (long e = 0; e < events; e++)
                    {
                        for (int p = 0; p < par; p++)
                        {
                            int size = bits[p] / 8;
                            if (swap && size > 1)
                            {
                                // Bytes are reversed in place, one value at a time, before being
                                // converted.
                                Array.Reverse(buffer, pos, size);
                            }
                            float value;
                            if (dataType == "F")
                            {
                                value = BitConverter.ToSingle(buffer, pos);
                            }
                            else if (dataType == "D")
                            {
                                // Double values are narrowed to float, so precision beyond float
                                // is lost.
                                value = (float)BitConverter.ToDouble(buffer, pos);
                            }
                            else
                            {
                                ulong raw;
                                switch (size)
                                {
                                    case 1: raw = buffer[pos]; break;
                                    case 2: raw = BitConverter.ToUInt16(buffer, pos); break;
                                    case 4: raw = BitConverter.ToUInt32(buffer, pos); break;
                                    default: raw = BitConverter.ToUInt64(buffer, pos); break;
                                }
                                // Integer values are unsigned and masked with the mask from $PnB
                                // or $PnR.
                                value = (float)(raw & masks[p]);
                            }
                            data[index++] = value;
                            pos += size;
                        }
                    }
                }
                eventsLeft -= events;
            }
            return data;
        }

        /// <summary>
        /// Splits a TEXT segment: first char is the delimiter, then key/value tokens separated by
        /// it; a doubled delimiter is a literal one. A lone space value is read as empty.
        /// </summary>
        private static bool ParseText(byte[] bytes, List<KeyValuePair<string, string>> result)
        {
            // TEXT is decoded as UTF-8, the same encoding BuildText writes.
            string text = Encoding.UTF8.GetString(bytes);
            if (text.Length < 2)
            {
                return false;
            }
            char delimiter = text[0];
            // The delimiter must be a non-blank, non-alphanumeric character other than "$".
            if (delimiter == ' ' || char.IsLetterOrDigit(delimiter) || delimiter == '$')
            {
                return false;
            }

            List<string> tokens = new List<string>();
            StringBuilder sb = new StringBuilder();
            int i = 1;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == delimiter)
                {
                    // A doubled delimiter is a literal one. For example, "|$X|a||b|" gives the key
                    // "$X" with the value "a|b".
                    if (i + 1 < text.Length && text[i + 1] == delimiter)
                    {
                        sb.Append(delimiter);
                        i += 2;
                        continue;
                    }
                    tokens.Add(sb.ToString());
                    sb.Clear();
                    i++;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            // Text after the last delimiter counts only if it holds more than padding whitespace
            // or NUL characters.
            if (sb.ToString().Trim(' ', '\0', '\r', '\n', '\t').Length > 0)
            {
                tokens.Add(sb.ToString());
            }
            // Tokens must form complete key/value pairs.
            if (tokens.Count < 2 || tokens.Count % 2 != 0)
            {
                return false;
            }

            for (int t = 0; t < tokens.Count; t += 2)
            {
                string key = tokens[t].Trim();
                if (key.Length == 0)
                {
                    return false;
                }
                // A value written as one space is read as empty. BuildText writes empty values
                // this way because two adjacent delimiters would be read as a literal delimiter.
                string value = tokens[t + 1] == " " ? string.Empty : tokens[t + 1];
                result.Add(new KeyValuePair<string, string>(key, value));
            }
            return true;
        }

        #endregion

        #region "write"

        /// <summary>Writes HEADER, TEXT and all events in Data to a new file (overwrites).</summary>
        public int WriteFcs(string path)
        {
            int par;
            // Both $PAR and the data length are checked before the file is touched.
            int ret = CheckLayout(out par);
            if (ret != (int)FCSErrorDefine.FCSError_OK)
            {
                return ret;
            }
            float[] data = m_data;
            // FileMode.Create replaces any existing file.
            using (FileStream fs = OpenForWrite(path, FileMode.Create))
            {
                // With a reserve of 0, the DATA segment starts right after TEXT.
                WriteWhole(fs, data.LongLength / par, 0, s => WriteFloats(s, data, 0, data.Length));
            }
            return (int)FCSErrorDefine.FCSError_OK;
        }

        /// <summary>
        /// Writes this object's keywords as the file's TEXT. Events already in the file (a valid FCS
        /// file with the same $PAR) are kept; Data of this object is not written. Without such a
        /// file, a file with no events ($TOT 0) is written. A valid file with a different $PAR
        /// gives FCSError_FileDataError and is left untouched.
        /// </summary>
        public int WriteFcsText(string path)
        {
            int par;
            // textOnly skips the check of Data's length, because Data is not written here.
            int ret = CheckLayout(out par, true);
            if (ret != (int)FCSErrorDefine.FCSError_OK)
            {
                return ret;
            }

            ParsedFile old = null;
            FileStream oldStream = null;
            if (File.Exists(path))
            {
                try
                {
                    // Only HEADER and TEXT are parsed. The stream stays open so the old events can
                    // be copied later.
                    oldStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                    if (ParseFile(oldStream, false, out old) != (int)FCSErrorDefine.FCSError_OK)
                    {
                        old = null;
                    }
                }
                catch (IOException)
                {
                    // An unreadable or invalid file is treated as absent and is overwritten with
                    // an empty data set.
                    old = null;
                }
                catch (UnauthorizedAccessException)
                {
                    old = null;
                }
            }

            try
            {
                if (old == null || old.EventCount == 0)
                {
                    if (oldStream != null)
                    {
                        // The reading stream is closed first, because it shares only reads and
                        // would block the write open on the same path.
                        oldStream.Dispose();
                        oldStream = null;
                    }
                    using (FileStream fs = OpenForWrite(path, FileMode.Create))
                    {
                        // With no events and no reserve, the header and $BEGINDATA/$ENDDATA hold
                        // 0.
                        WriteWhole(fs, 0, 0, s => { });
                    }
                    return (int)FCSErrorDefine.FCSError_OK;
                }
                if (old.ParameterCount != par)
                {
                    return (int)FCSErrorDefine.FCSError_FileDataError;
                }

                // The new file is built beside the old one. The old file stays intact until the
                // move.
                string tempPath = path + ".fcstmp";
                using (FileStream fs = OpenForWrite(tempPath, FileMode.Create))
                {
                    if (old.IsFloat32Little)
                    {
                        // The old DATA bytes are copied raw, because they are already in the
                        // layout this class writes.
                        WriteWhole(fs, old.EventCount, 0, s => CopyBytes(oldStream, old.DataBegin, old.DataLength, s));
                    }
                    else
                    {
                        ParsedFile full;
                        ParseFile(oldStream, true, out full);
                        // Other formats are read again with their events, converted to float, and
                        // written as float32 little-endian.
                        WriteWhole(fs, full.EventCount, 0, s => WriteFloats(s, full.Data, 0, full.Data.Length));
                    }
                }
                // The old file must be closed before File.Move can overwrite it.
                oldStream.Dispose();
                oldStream = null;
                File.Move(tempPath, path, true);
                return (int)FCSErrorDefine.FCSError_OK;
            }
            finally
            {
                // This closes the stream on the early return taken for a $PAR mismatch.
                if (oldStream != null)
                {
                    oldStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Incremental save while acquiring. Appends the events in Data to the file and rewrites
        /// HEADER/TEXT ($TOT = all events in the file). fcsPara carries the file layout between
        /// calls: when fcsPara.DataBegin is 0 (as after GetFCSPara) or the file is gone, a new file
        /// is started (overwriting); fcsPara.DataBegin and EventCount are updated on success.
        /// </summary>
        public int WriteFcsData(string path, ref Compute.FCSPara fcsPara)
        {
            if (fcsPara == null)
            {
                fcsPara = new Compute.FCSPara();
            }
            int par;
            int ret = CheckLayout(out par);
            if (ret != (int)FCSErrorDefine.FCSError_OK)
            {
                return ret;
            }
            float[] data = m_data;
            long newEvents = data.LongLength / par;
            // Each event takes 4 bytes per parameter, so $PAR 4 gives 16 bytes.
            long eventBytes = 4L * par;

            // A new file gets TextReserve bytes of spare room after TEXT for later rewrites.
            if (fcsPara.DataBegin <= 0 || !File.Exists(path))
            {
                long dataBegin;
                using (FileStream fs = OpenForWrite(path, FileMode.Create))
                {
                    dataBegin = WriteWhole(fs, newEvents, TextReserve, s => WriteFloats(s, data, 0, data.Length));
                }
                fcsPara.ParameterCount = par;
                fcsPara.DataBegin = dataBegin;
                fcsPara.EventCount = newEvents;
                return (int)FCSErrorDefine.FCSError_OK;
            }

            // The data set must keep the parameter count the file was started with.
            if (fcsPara.ParameterCount != par || fcsPara.EventCount < 0)
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }

            long total = fcsPara.EventCount + newEvents;
            bool relocate = false;
            using (FileStream fs = OpenForWrite(path, FileMode.Open))
            {
                // For example, with DataBegin 6000, 100 events and $PAR 4, the old events end at
                // 7600. New events are written there, over the old 8-byte CRC field.
                long oldEnd = fcsPara.DataBegin + fcsPara.EventCount * eventBytes;
                if (fs.Length < oldEnd)
                {
                    return (int)FCSErrorDefine.FCSError_FileDataError;
                }
                fs.Seek(oldEnd, SeekOrigin.Begin);
                WriteFloats(fs, data, 0, data.Length);
                WriteCrc(fs);
                // The file is cut right after the new CRC field.
                fs.SetLength(fs.Position);

                // The offsets are inclusive. Continuing the example, 150 events end at 6000 + 2400
                // - 1 = 8399.
                long dataEnd = total > 0 ? fcsPara.DataBegin + total * eventBytes - 1 : 0;
                byte[] text = BuildText(par, total, total > 0 ? fcsPara.DataBegin : 0, dataEnd);
                // The rewritten TEXT must fit between the header and DataBegin. The rest of that
                // space is filled with spaces.
                if (HeaderLength + text.Length <= fcsPara.DataBegin)
                {
                    byte[] header = BuildHeader(HeaderLength, HeaderLength + text.Length - 1,
                        total > 0 ? fcsPara.DataBegin : 0, dataEnd);
                    fs.Seek(0, SeekOrigin.Begin);
                    fs.Write(header, 0, header.Length);
                    fs.Write(text, 0, text.Length);
                    WritePadding(fs, fcsPara.DataBegin - HeaderLength - text.Length);
                }
                else
                {
                    // The move is left until the stream above is closed.
                    relocate = true;
                }
            }

            if (relocate)
            {
                // TEXT outgrew its reserved space: copy into a new file with a larger reserve.
                string tempPath = path + ".fcstmp";
                long dataBegin;
                using (FileStream src = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (FileStream fs = OpenForWrite(tempPath, FileMode.Create))
                {
                    // Copied to a local so the lambda does not read fcsPara.
                    long begin = fcsPara.DataBegin;
                    // All events, old and new, are copied raw into a file with a fresh reserve.
                    dataBegin = WriteWhole(fs, total, TextReserve, s => CopyBytes(src, begin, total * eventBytes, s));
                }
                File.Move(tempPath, path, true);
                fcsPara.DataBegin = dataBegin;
            }
            // EventCount is updated on both the in-place path and the relocated path.
            fcsPara.EventCount = total;
            return (int)FCSErrorDefine.FCSError_OK;
        }

        /// <summary>
        /// Prepares fcsPara for a new incremental save (WriteFcsData) of this data set: takes
        /// ParameterCount from $PAR and resets EventCount and DataBegin so the first
        /// WriteFcsData starts a new file.
        /// </summary>
        public void GetFCSPara(ref Compute.FCSPara fcsPara)
        {
            if (fcsPara == null)
            {
                fcsPara = new Compute.FCSPara();
            }
            // EventCount and DataBegin are reset to 0, so the next WriteFcsData starts a new file.
            fcsPara.ParameterCount = ParameterCount;
            fcsPara.EventCount = 0;
            fcsPara.DataBegin = 0;
        }

        private int CheckLayout(out int par, bool textOnly = false)
        {
            par = ParameterCount;
            if (par < 1)
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }
            // For example, 10 floats with $PAR 4 do not divide evenly and are rejected.
            if (!textOnly && m_data.LongLength % par != 0)
            {
                return (int)FCSErrorDefine.FCSError_FileDataError;
            }
            return (int)FCSErrorDefine.FCSError_OK;
        }

        /// <summary>
        /// Writes a whole file from position 0: HEADER, TEXT, reserve bytes of padding, the events
        /// (written by writeData, exactly events * $PAR * 4 bytes) and the CRC field. Returns the
        /// DATA begin offset.
        /// </summary>
        private long WriteWhole(Stream fs, long events, int reserve, Action<Stream> writeData)
        {
            int par = ParameterCount;
            long dataBytes = events * par * 4L;
            byte[] text = BuildText(par, events, 0, 0);
            long dataBegin = 0;
            long dataEnd = 0;
            // TEXT holds $BEGINDATA and $ENDDATA, whose digit count depends on TEXT's own length.
            // The loop rebuilds TEXT until its length stops changing, for at most 10 passes.
            for (int pass = 0; pass < 10; pass++)
            {
                // For example, 900 bytes of TEXT with a reserve of 4096 give 58 + 900 + 4096 + 450
                // = 5504.
                long begin = HeaderLength + text.Length + (reserve > 0 ? reserve + text.Length / 2 : 0);
                // With no events and no reserve there is no DATA segment, and its offsets are 0.
                dataBegin = events > 0 || reserve > 0 ? begin : 0;
                dataEnd = events > 0 ? dataBegin + dataBytes - 1 : 0;
                byte[] next = BuildText(par, events, events > 0 ? dataBegin : 0, dataEnd);
                bool stable = next.Length == text.Length;
                text = next;
                if (stable && HeaderLength + text.Length <= begin)
                {
                    break;
                }
            }
            // The TEXT end offset must fit an 8-digit header field. The exception reaches the
            // caller.
            if (HeaderLength + text.Length > MaxHeaderOffset)
            {
                throw new InvalidDataException("TEXT segment too large");
            }

            // BuildHeader writes 0 for DATA offsets above 99999999. Readers then take them from
            // the TEXT keywords.
            byte[] header = BuildHeader(HeaderLength, HeaderLength + text.Length - 1, events > 0 ? dataBegin : 0, dataEnd);
            fs.Write(header, 0, header.Length);
            fs.Write(text, 0, text.Length);
            // The gap between TEXT and DATA is filled with spaces.
            if (dataBegin > 0)
            {
                WritePadding(fs, dataBegin - HeaderLength - text.Length);
            }
            writeData(fs);
            WriteCrc(fs);
            // The file ends right after the CRC field.
            fs.SetLength(fs.Position);
            return dataBegin;
        }

        /// <summary>
        /// Sets the structural keywords on this object (so it matches the file) and encodes TEXT.
        /// </summary>
        private byte[] BuildText(int par, long events, long dataBegin, long dataEnd)
        {
            // An unrecognized version string is written as FCS3.1.
            if (m_version != FCSKeyWords.FCS2_0 && m_version != FCSKeyWords.FCS3_0 && m_version != FCSKeyWords.FCS3_1)
            {
                m_version = FCSKeyWords.FCS3_1;
            }
            // The structural keywords are overwritten on this object on every call, so after a
            // write they describe the file just written.
            SetKeyword(FCSKeyWords.BEGINANALYSIS, "0");
            SetKeyword(FCSKeyWords.ENDANALYSIS, "0");
            SetKeyword(FCSKeyWords.BEGINSTEXT, "0");
            SetKeyword(FCSKeyWords.ENDSTEXT, "0");
            SetKeyword(FCSKeyWords.BEGINDATA, dataBegin);
            SetKeyword(FCSKeyWords.ENDDATA, dataEnd);
            SetKeyword(FCSKeyWords.BYTEORD, FCSKeyValue.BYTEORD_LITTLE);
            SetKeyword(FCSKeyWords.DATATYPE, FCSKeyValue.DATATYPE_F);
            SetKeyword(FCSKeyWords.MODE, FCSKeyValue.MODE_L);
            SetKeyword(FCSKeyWords.NEXTDATA, "0");
            SetKeyword(FCSKeyWords.PAR, par);
            SetKeyword(FCSKeyWords.TOT, events);
            for (int n = 1; n <= par; n++)
            {
                if (string.IsNullOrEmpty(GetKeyword(FCSKeyWords.PnN(n))))
                {
                    // A parameter without a name is given "P1", "P2" and so on.
                    SetKeyword(FCSKeyWords.PnN(n), "P" + n.ToString(CultureInfo.InvariantCulture));
                }
                // Bits and amplification are always set to match the float32 linear data written.
                // $PnR is kept when already set.
                SetKeyword(FCSKeyWords.PnB(n), FCSKeyValue.PnB_32);
                SetKeyword(FCSKeyWords.PnE(n), FCSKeyValue.PnE_LINEAR);
                if (string.IsNullOrEmpty(GetKeyword(FCSKeyWords.PnR(n))))
                {
                    SetKeyword(FCSKeyWords.PnR(n), FCSKeyValue.DEFAULT_PnR);
                }
            }

            string delimiterText = Delimiter.ToString();
            string escapedDelimiter = delimiterText + delimiterText;
            StringBuilder sb = new StringBuilder();
            sb.Append(Delimiter);
            foreach (string key in m_keys)
            {
                string value = m_values[key];
                sb.Append(key.Replace(delimiterText, escapedDelimiter));
                sb.Append(Delimiter);
                // The delimiter is doubled inside keys and values. Empty values become one space,
                // which ParseText reads back as empty.
                sb.Append(value.Length == 0 ? " " : value.Replace(delimiterText, escapedDelimiter));
                sb.Append(Delimiter);
            }
            // The byte length, not the character count, sets the offsets, so non-ASCII text is
            // placed correctly.
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        private byte[] BuildHeader(long textBegin, long textEnd, long dataBegin, long dataEnd)
        {
            // The header then carries 0 for both DATA offsets, and $BEGINDATA/$ENDDATA in TEXT
            // hold the real ones.
            if (dataEnd > MaxHeaderOffset)
            {
                dataBegin = 0;
                dataEnd = 0;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append(m_version);
            sb.Append("    ");
            foreach (long offset in new long[] { textBegin, textEnd, dataBegin, dataEnd, 0, 0 })
            {
                // Each offset is right-aligned in 8 characters. Six fields after the 10-character
                // prefix give the 58-byte header. The ANALYSIS offsets are always 0.
                sb.Append(offset.ToString(CultureInfo.InvariantCulture).PadLeft(8));
            }
            return Encoding.ASCII.GetBytes(sb.ToString());
        }

        private static void WriteFloats(Stream fs, float[] data, int start, int count)
        {
            // Each chunk is 262144 floats, or 1 MiB.
            const int chunk = 1 << 18;
            byte[] buffer = BitConverter.IsLittleEndian ? null : new byte[4];
            for (int i = start; i < start + count; i += chunk)
            {
                int n = Math.Min(chunk, start + count - i);
                if (BitConverter.IsLittleEndian)
                {
                    // On a little-endian machine, the float memory is already in file order and is
                    // written directly.
                    fs.Write(MemoryMarshal.AsBytes(new ReadOnlySpan<float>(data, i, n)));
                }
                else
                {
                    for (int k = i; k < i + n; k++)
                    {
                        BitConverter.TryWriteBytes(buffer, data[k]);
                        // On a big-endian machine, each value is reversed into little-endian
                        // order.
                        Array.Reverse(buffer);
                        fs.Write(buffer, 0, 4);
                    }
                }
            }
        }

        private static void WriteCrc(Stream fs)
        {
            // Eight ASCII zeros follow every DATA segment. WriteFcsData overwrites them when it
            // appends events.
            byte[] crc = Encoding.ASCII.GetBytes("00000000");
            fs.Write(crc, 0, crc.Length);
        }

        private static void WritePadding(Stream fs, long count)
        {
            // TEXT gaps are padded with spaces, 4096 bytes at a time.
            byte[] spaces = new byte[4096];
            for (int i = 0; i < spaces.Length; i++)
            {
                spaces[i] = (byte)' ';
            }
            while (count > 0)
            {
                int n = (int)Math.Min(count, spaces.Length);
                fs.Write(spaces, 0, n);
                count -= n;
            }
        }

        private static void CopyBytes(Stream src, long offset, long count, Stream dst)
        {
            src.Seek(offset, SeekOrigin.Begin);
            byte[] buffer = new byte[1 << 20];
            while (count > 0)
            {
                int n = (int)Math.Min(count, buffer.Length);
                // ReadExactly throws EndOfStreamException if the source holds fewer bytes than
                // requested.
                ReadExactly(src, buffer, n);
                dst.Write(buffer, 0, n);
                count -= n;
            }
        }

        private static FileStream OpenForWrite(string path, FileMode mode)
        {
            // FileShare.Read lets readers, such as Read, open the file while it is being written.
            return new FileStream(path, mode, FileAccess.ReadWrite, FileShare.Read);
        }

        #endregion

        #region "helpers"

        private static string Lookup(Dictionary<string, string> kw, string key)
        {
            string value;
            return kw.TryGetValue(key, out value) ? value : null;
        }

        private static long ParseLong(string text, long fallback)
        {
            long value;
            // Surrounding spaces and a leading sign are accepted. Values such as "1e3" or "12.5"
            // give the fallback.
            if (text != null && long.TryParse(text.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return fallback;
        }

        private static byte[] ReadBytes(Stream fs, long offset, int count)
        {
            byte[] buffer = new byte[count];
            fs.Seek(offset, SeekOrigin.Begin);
            ReadExactly(fs, buffer, count);
            return buffer;
        }

        private static void ReadExactly(Stream fs, byte[] buffer, int count)
        {
            int read = 0;
            while (read < count)
            {
                // Stream.Read may return fewer bytes than asked for, so the loop reads until count
                // is reached. A return of 0 means the file ended early.
                int n = fs.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    throw new EndOfStreamException("unexpected end of FCS file");
                }
                read += n;
            }
        }

        #endregion
    }
}
