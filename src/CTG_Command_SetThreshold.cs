/*
 * Marks the current tube's text as changed after a threshold edit; the command changes no
 * threshold values itself. It is set up as a user modification that cannot be undone.
 */
#region using

using System.IO;
using System.Runtime.Serialization;
using CMN_Command;
using CMN_Patterns;
using CMN_Patterns.Observer;
using CMN_Patterns.TimeStamp;
using CTG_Cytometer_RDC;
using CTG_Signal_RDC;

#endregion

namespace EldaTec
{
	internal class CTG_Command_SetThreshold : CMN_Command.CMN_Command, ICommand_SetThreshold, CMN_Command.ICommand
	{
		#region 构造函数

		private ITubeManage m_TubeManage;

		public ITubeManage TubeManage
		{
			get
			{
				return m_TubeManage;
			}
			set
			{
				m_TubeManage = value;
			}
		}

		public CTG_Command_SetThreshold()
		{
			IsUserModify = true;
			
			m_IsCanUndo = false;
		}

        #endregion

        #region ICommand 成员

        public override void Do()
		{
			ITube currentTube = CurrentTube;
			if (currentTube != null)
			{
				m_TubeManage.SetTubeTextChangedFlag(currentTube);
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

		/// <summary>
		/// Returns the manager's current tube only when the manager is set and its current object
		/// is either null or a tube. In every other case it returns null, and Do then does nothing.
		/// </summary>
		private ITube CurrentTube
		{
			get
			{
				ITubeManage tubeManage = m_TubeManage;
				if (tubeManage != null)
				{
					if (tubeManage.Current != null && (tubeManage.CurrentObject == null || tubeManage.CurrentObject is ITube))
					{
						return tubeManage.Current;
					}
				}
				return null;
			}
		}
        #endregion
    }
}
