/*
 * Undoable command that wraps two delegates, one run on execute and one on undo; either may be
 * null, and then that step does nothing.
 */
using TalraNia.Multitouch.core;
using System;

namespace JallaTec
{
    public class AtomActionSimple : AtomAction
    {
        public Action ActionExecute;
        public Action ActionUndo;

        public AtomActionSimple(Action actExec, Action actUndo)
        {
            ActionExecute = actExec;
            ActionUndo = actUndo;
        }

        public override void Execute()
        {
            if (ActionExecute != null)
                ActionExecute();
        }

        public override void ExecuteUndo()
        {
            if (ActionUndo != null)
                ActionUndo();
        }
    }
}
