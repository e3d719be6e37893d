/*
 * Command pattern base: every tube action is a command that is run with Do and reversed with Undo.
 * The flags tell the caller how to treat the command (undoable, user edit, audit trail, blocking
 * user input); Serialize and Deserialize let a command be kept in a stream.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

namespace CMN_Command
{
    /// <summary>
    /// A tube action that can be run and reversed.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// Runs the action.
        /// </summary>
        void Do();
        /// <summary>
        /// Reverses what Do did.
        /// </summary>
        void Undo();
        /// <summary>
        /// Whether Undo may be called; true unless the command says otherwise.
        /// </summary>
        bool IsCanUndo { get; set; }
        /// <summary>
        /// The command comes from a user edit.
        /// </summary>
        bool IsUserModify { get; set; }
        /// <summary>
        /// The command writes audit trail entries.
        /// </summary>
        bool IsAuditTrail { get; set; }
        /// <summary>
        /// User input is to be blocked while the command runs.
        /// </summary>
        bool IsNeedBlockUserInput { get; set; }
    }

    /// <summary>
    /// Base of the commands: holds the flags; Undo, Serialize and Deserialize do nothing unless
    /// overridden.
    /// </summary>
    [Serializable]
    public abstract class CMN_Command : ICommand
    {
        #region "variable"

        protected bool m_IsCanUndo = true;

        #endregion

        #region "property"

        /// <summary>
        /// Whether Undo may be called; true by default.
        /// </summary>
        public bool IsCanUndo
        {
            get { return m_IsCanUndo; }
            set { m_IsCanUndo = value; }
        }
        /// <summary>
        /// The command comes from a user edit.
        /// </summary>
        public bool IsUserModify { get; set; }
        /// <summary>
        /// The command writes audit trail entries.
        /// </summary>
        public bool IsAuditTrail { get; set; }
        /// <summary>
        /// User input is to be blocked while the command runs.
        /// </summary>
        public bool IsNeedBlockUserInput { get; set; }

        #endregion

        #region "public method"

        /// <summary>
        /// Runs the action.
        /// </summary>
        public abstract void Do();

        /// <summary>
        /// Reverses what Do did; does nothing here.
        /// </summary>
        public virtual void Undo()
        {
        }

        /// <summary>
        /// Writes the command to the stream; writes nothing here.
        /// </summary>
        public virtual void Serialize(IFormatter formatter, Stream stream)
        {
        }

        /// <summary>
        /// Reads the command from the stream; reads nothing here.
        /// </summary>
        public virtual void Deserialize(IFormatter formatter, Stream stream)
        {
        }

        #endregion
    }
}
