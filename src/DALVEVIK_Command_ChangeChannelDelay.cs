/*
 * Announces a channel-delay change. The current tube is notified when there is one, and otherwise
 * the tube manager is notified, so exactly one of them gets the event. No values change here,
 * TubeManage must be set before Do, and Undo and serialization are empty.
 */
using System.IO;
using System.Runtime.Serialization;
using CMN_DataManage;

namespace EldaTec
{
    class CTG_Command_ChangeChannelDelay : CMN_Command.CMN_Command, ICommand_ChangeChannelDelay
    {
        private ITubeManage m_TubeManage;

        public ITubeManage TubeManage
        {
            get { return m_TubeManage; }
            set { m_TubeManage = value; }
        }

        public override void Do()
        {
            if (m_TubeManage.Current != null)
            {
                m_TubeManage.Current.Notify((int)Tube_NotifyType.TUBE_CHANNELDELAY_CHANGED);
            }
            else
            {
                m_TubeManage.Notify((int)TubeManager_NotifyType.TUBEMANAGE_CHANNELDELAY_CHANGED);
            }
        }

        public override void Undo()
        {

        }

        public override void Serialize(IFormatter formatter, Stream stream)
        {

        }

        public override void Deserialize(IFormatter formatter, Stream stream)
        {

        }
    }
}
