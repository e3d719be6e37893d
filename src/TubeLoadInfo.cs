/*
 * Pairs a tube with a timestamp. A new instance holds no tube and a fresh TimeStamp, so TimeStamp
 * stays non-null until a caller replaces it.
 */
#region using

using CMN_DataManage;
using CMN_Patterns.TimeStamp;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
    internal class TubeLoadInfo
    {

        public TubeLoadInfo()
        {
            Tube = null;
            TimeStamp = new TimeStamp();
        }
        #region ITubeLoadInfo 成员

        public ITube Tube { get; set; }

        public TimeStamp TimeStamp { get; set; }
        #endregion
    }
}
