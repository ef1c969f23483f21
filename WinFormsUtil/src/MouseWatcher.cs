using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinFormsUtil
{
    /// <summary>
    /// Watches the movement of the user's mouse cursor and raises a MouseMove event when it detects the cursor was just moved by the user.
    /// </summary>
    public class MouseWatcher : SimpleTimer
    {
        /// <summary>
        /// Baseline for change detection; each tick compares it with the live cursor position.
        /// </summary>
        private Point currentMousePosition;

        /// <summary>
        /// Creates a new Mouse Watcher.
        /// </summary>
        public MouseWatcher()
        {
            // Initialize the mouse position
            currentMousePosition = Control.MousePosition;
        }

        /// <summary>
        /// Gets the last known mouse position.
        /// </summary>
        public Point CurrentMousePosition
        { 
            get { return currentMousePosition; } 
            // Setting this replaces the baseline, so the next tick reports movement only if the
            // cursor differs from the value set.
            set { currentMousePosition = value; }
        }

        /// <summary>
        /// MouseMove is raised only on ticks where the position changed, so a resting cursor raises
        /// nothing.
        /// </summary>
        protected override void OnTick()
        {
            // Check if the mouse has moved
            if (currentMousePosition != Control.MousePosition)
            {
                // Mouse has moved, update the property and notify subscribers
                currentMousePosition = Control.MousePosition;
                // Exceptions from subscribers are discarded here, so base.OnTick still runs after
                // a failing handler.
                try
                {
                    // Notify subscribers of the mouse movement
                    if (MouseMove != null) MouseMove(this, new MouseEventArgs(Control.MouseButtons, 0, currentMousePosition.X, currentMousePosition.Y, 0));
                }
                catch
                {
                }
            }
            base.OnTick();
        }

        /// <summary>
        /// Occurs when the user moves the mouse.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseMove;
    }
}
