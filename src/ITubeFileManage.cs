/*
 * Tracks tube files: it deletes tubes and their files, records and removes tube time stamps, and
 * reports whether a tube still needs saving.
 */
using System.Collections.Generic;

namespace EldaTec
{
    public interface ITubeFileManage
    {
        void DeleteListTube(List<ITube> listTube);
        void DeleteTube(ITube tube);
        bool IsNeedSave(ITube tube);

        void RecordTubeTimeStamp(ITube tube);
        void RemoveTubeTimeStamp(ITube tube);

        void Clear();

        void DeleteTubeFile(string path);
        bool IsContain(ITube tube);

        void UpdateSaveTubeTimeStamp();
    }
}
