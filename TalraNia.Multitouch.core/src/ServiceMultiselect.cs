/*
 * Groups the tangibles one cursor passes over into a multiselection and sends the group's members
 * its current gesture state. Setting Parent subscribes to the cursor manager's rollover, rollout
 * and cursor-removal events. Each cursor id maps to its own MultiselectTangibles in a dictionary
 * that Start creates, so Start must run before any event arrives. Rollovers and drag-out rollouts
 * update the group and broadcast an ACTION message to its members. When the cursor is removed, its
 * group is dropped and passed to ExecuteAction subscribers.
 */
using System;
using System.Collections.Generic;

namespace TalraNia.Multitouch.core
{
    public class ServiceMultiselect : IService
    {
        /// <summary>
        /// The enum value, cast to int, becomes MessageParam.Id in every broadcast.
        /// </summary>
        public enum ACTION { NOTHING, MULTISELECT_DRAG_OUT, MULTISELECT_DRAG_IN }
        /// <summary>
        /// Receives a removed cursor's final group; its Action holds the last state broadcast.
        /// </summary>
        public event Action<MultiselectTangibles> ExecuteAction;
        public class MultiselectTangibles
        {
            ServiceMultiselect Parent;
            public List<TangibleBase> Tangibles { get; private set; }
            public ACTION Action { get; private set; }

            public MultiselectTangibles(ServiceMultiselect parent)
            {
                Parent = parent;
                Tangibles = new List<TangibleBase>();
            }

            /// <summary>
            /// Rolling back onto a member trims the path after it, while a tangible not yet in the
            /// list is appended.
            /// </summary>
            public void Rollover(TangibleBase tangible)
            {
                int idx = Tangibles.IndexOf(tangible);
                if (idx != -1)
                {
                    int tc = Tangibles.Count;
                    if (tc == 1)
                    {
                        // Revisiting the only member resets it and empties the group.
                        SendMessageToAll(ACTION.NOTHING);
                        Tangibles.Clear();
                        return;
                    }
                    else if (tc > idx)
                    {
                        // With [A,B,C] and a rollover on B, C gets NOTHING and is removed, leaving
                        // [A,B], which then gets MULTISELECT_DRAG_IN.
                        MessageParam mp = GetMessageParam(ACTION.NOTHING);
                        for (int i = idx + 1; i < tc; i++)
                            Tangibles[i].RaiseMessage(mp);
                        Tangibles.RemoveRange(idx + 1, tc - (idx + 1));
                    }
                }
                else
                    Tangibles.Add(tangible);
                // With one member the gesture is still a single selection, so it gets NOTHING; two
                // or more get MULTISELECT_DRAG_IN.
                if (Tangibles.Count == 1)
                    SendMessageToAll(ACTION.NOTHING);
                else
                    SendMessageToAll(ACTION.MULTISELECT_DRAG_IN);
            }     
       
            public void Rollout(TangibleBase tangible)
            {
                SendMessageToAll(ACTION.MULTISELECT_DRAG_OUT);
            }
            public void SendMessageToAll(ACTION action)
            {
                MessageParam mp = GetMessageParam(action);
                Tangibles.ForEach((t) => t.RaiseMessage(mp));
                // Set after the broadcast so it records the state the members were last sent.
                Action = action;
            }

            private MessageParam GetMessageParam(ACTION action)
            {
                return new MessageParam() { Id = (int)action, Source = this };
            }
        }


        public string Name { get { return "MultiSelect"; } }

        /// <summary>
        /// Keyed by cursor id; int ids from rollout events widen to long.
        /// </summary>
        private Dictionary<long, MultiselectTangibles> TangiblesInRollover;

        private CursorsManagerBase _Parent;
        public CursorsManagerBase Parent
        {
            get { return _Parent; }
            set
            {
                // Unhooking the old manager first stops one manager's events from reaching this
                // service twice when Parent is reassigned.
                if (_Parent != null)
                {
                    _Parent.OnTangibleRollover -= ManagerCursors_OnTangibleRollover;
                    _Parent.OnTangibleRollout -= ManagerCursors_OnTangibleRollout;
                    _Parent.OnRemoveCursor -= ManagerCursor_OnRemoveCursor;
                }
                _Parent = value;
                if (_Parent != null)
                {
                    _Parent.OnTangibleRollover += ManagerCursors_OnTangibleRollover;
                    _Parent.OnTangibleRollout += ManagerCursors_OnTangibleRollout;
                    _Parent.OnRemoveCursor += ManagerCursor_OnRemoveCursor;
                }
            }
        }

        public void Start()
        {
            TangiblesInRollover = new Dictionary<long, MultiselectTangibles>();
        }

        public void Stop()
        { }

        private void ManagerCursors_OnTangibleRollover(TangiblePoint tpoint, TangibleBase tangible)
        {
            MultiselectTangibles mst = GetOrCreateMultiselect(tpoint);
            mst.Rollover(tangible);
        }

        private void ManagerCursors_OnTangibleRollout(int idCursor, TangibleBase tangible, bool isDragOut)
        {
            // Only drag-out rollouts change the group's state; other rollouts are ignored.
            if (isDragOut)
            {
                MultiselectTangibles mst = GetMultiselect(idCursor);
                mst.Rollout(tangible);
            }
        }

        private void ManagerCursor_OnRemoveCursor(TangiblePoint tp)
        {
            MultiselectTangibles mst = GetMultiselect(tp.IDCursor);
            // A cursor that never rolled over a tangible has no group, so nothing is raised.
            if (mst != null)
            {
                RemoveMultiselect(tp.IDCursor);
                if (ExecuteAction != null)
                    ExecuteAction(mst);
            }
        }

       

        private MultiselectTangibles GetOrCreateMultiselect(TangiblePoint tpoint)
        {
            MultiselectTangibles multi = GetMultiselect(tpoint.IDCursor);
            if (multi == null)
            {
                multi = new MultiselectTangibles(this);
                TangiblesInRollover.Add(tpoint.IDCursor, multi);
            }
            return multi;
        }

        private MultiselectTangibles GetMultiselect(long idCursor)
        {
            MultiselectTangibles multi = null;
            // A missing cursor id returns null instead of throwing.
            if (TangiblesInRollover.ContainsKey(idCursor))
                multi = TangiblesInRollover[idCursor];
            return multi;
        }

        private bool RemoveMultiselect(long idCursor)
        {
            return TangiblesInRollover.Remove(idCursor);
        }
    }
}
