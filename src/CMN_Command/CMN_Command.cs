/*
 * Command pattern base: every tube action is a command that is run with Do and reversed with Undo.
 * Redo runs Do again. The flags tell the caller how to treat the command (undoable, user edit,
 * audit trail, blocking user input); Serialize and Deserialize let a command be kept in a stream.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace CMN_Command
{
    public interface ICommand
    {
        void Do();
        void Undo();
        void Redo();
        bool IsCanUndo { get; set; }
        bool IsUserModify { get; set; }
        bool IsAuditTrail { get; set; }
        bool IsNeedBlockUserInput { get; set; }
    }

    [Serializable]
    public abstract class CMN_Command : ICommand
    {
        protected bool m_IsCanUndo = true;

        public bool IsCanUndo
        {
            get { return m_IsCanUndo; }
            set { m_IsCanUndo = value; }
        }
        public bool IsUserModify { get; set; }
        public bool IsAuditTrail { get; set; }
        public bool IsNeedBlockUserInput { get; set; }

        public abstract void Do();

        public virtual void Undo()
        {
        }

        public virtual void Redo()
        {
            Do();
        }

        public virtual void Serialize(IFormatter formatter, Stream stream)
        {
        }

        public virtual void Deserialize(IFormatter formatter, Stream stream)
        {
        }
    }
}
