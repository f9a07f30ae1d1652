/*
 * Raises Update once per WPF frame, with the time since the previous call, by subscribing to
 * CompositionTarget.Rendering while running; IsRunning starts or stops this, and IsRunningChanged
 * reports each change.
 */
using System;

using System.Windows.Media;

namespace TalraNia {
    public class RenderLoop : IDisposable {
        #region Member Variables
        private bool isRunning;
        private DateTime lastUpdateTime = DateTime.MinValue;
        #endregion

        #region Public Properties
        public bool IsRunning {
            get { return isRunning; }
            set {
                if (value) Start(); else Stop();
            }
        }
        #endregion

        #region Public Events and Delegates
        public delegate void UpdateDelegate(TimeSpan elapsedTime);
        public event UpdateDelegate Update;

        public delegate void IsRunningChangedDelegate(bool isEnabled);
        public event IsRunningChangedDelegate IsRunningChanged;
        #endregion

        #region Private Event Handlers
        // Viene invocato in ogni frame
        private void BeforeRender(object sender, EventArgs e) {
            if (Update != null) {
                // Time is measured only while Update has subscribers, so the first call after
                // subscribing includes the idle time since Start or the last update.
                TimeSpan elapsedTime = DateTime.Now - lastUpdateTime;
                lastUpdateTime = DateTime.Now;
                Update(elapsedTime);
            }
        }
        #endregion

        #region Public Methods
        private void Start() {
            // Reset even when already running, so setting IsRunning to true again restarts the
            // elapsed time.
            lastUpdateTime = DateTime.Now;
            if (isRunning) return;
            CompositionTarget.Rendering += new EventHandler(BeforeRender);
            isRunning = true;
            if (IsRunningChanged != null) IsRunningChanged(true);
        }

        private void Stop() {
            if (!isRunning) return;
            // A new delegate for the same method and target removes the earlier subscription.
            CompositionTarget.Rendering -= new EventHandler(BeforeRender);
            isRunning = false;
            if (IsRunningChanged != null) IsRunningChanged(false);
        }

        public void Dispose() {
            // The static Rendering event keeps this object reachable until Stop unsubscribes it.
            Stop();
        }
        #endregion
    }
}
