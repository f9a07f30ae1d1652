/*
 * Declares an abstract physics service that a manager stores under one fixed name. Setting Parent
 * moves the three cursor handlers from the old manager's events to the new one, so derived classes
 * get add, update and remove notifications only from the current owner. AddService sets Parent
 * before Start, and RemoveService calls Stop before clearing it.
 */
using System;



namespace TalraNia.Multitouch.core.Physic2D
{
    /// <summary>
    /// Service Physic 2D
    /// </summary>
    public abstract class ServicePhysic2D : IService
    {
        /// <summary>
        /// Name returns this constant and the manager keys Services by it, so a second AddService
        /// on one manager throws a duplicate-key exception.
        /// </summary>
        public const string SERVICE_NAME = "ServicePhysic2D";
        

        /// <summary>
        /// Instance Body Physic 2D
        /// </summary>
        public abstract BodyPhysic2D BodyInstance();

        /// <summary>
        /// Start Phisic
        /// </summary>
        public abstract void Start();

        /// <summary>
        /// Stop the Phisic
        /// </summary>
        public abstract void Stop();
               
        /// <summary>
        /// Service name
        /// </summary>
        public string Name { get { return SERVICE_NAME; } }
        private CursorsManagerBase _Parent;

        /// <summary>
        /// Service Parent <see cref="CursorsManagerBase" />
        /// </summary>
        public CursorsManagerBase Parent { 
            get { return _Parent; } 
            set {
                if (_Parent != null)
                {
                    // Detaching first stops a reassigned service from getting each cursor event
                    // from two managers; a new delegate for the same method and target compares
                    // equal, so removal works.
                    _Parent.OnAddCursor -= new AddCursorEvent(this.OnAddCursor);
                    _Parent.OnUpdateCursor -= new UpdateCursorEvent(this.OnUpdateCursor);
                    _Parent.OnRemoveCursor -= new Action<TangiblePoint>(this.OnRemoveCursor);
                }

                _Parent = value;

                if (_Parent != null)
                {
                    _Parent.OnAddCursor += new AddCursorEvent(this.OnAddCursor);
                    _Parent.OnUpdateCursor += new UpdateCursorEvent(this.OnUpdateCursor);
                    _Parent.OnRemoveCursor += new Action<TangiblePoint>(this.OnRemoveCursor);
                }
            } 
        }


        /// <summary>
        /// tangible is null when the new point hit no touchable tangible.
        /// </summary>
        protected abstract void OnAddCursor(TangiblePoint tpoint, TangibleBase tangible);
        protected abstract void OnRemoveCursor(TangiblePoint tp);
        protected abstract void OnUpdateCursor(TangiblePoint tpoint);
    }
}
