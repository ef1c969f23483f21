using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace WinFormsUtil
{
    /// <summary>
    /// Extends FormToaster to provide the ability to move the form in a physical manner from the point it started to its 
    /// specified position using the gravity and  friction laws of physics.
    /// </summary>
    public class PhysicFormToaster : FormToaster
    {
        private IContainer components = null;

        private float friction = 0.01f;
        private float cushion = 0.6f;
        private float startSpeed = 520;

        private PointF speed;
        private PointF location;
        private Rectangle bounds;

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        public PhysicFormToaster()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        /// <param name="container">Supplies a container for this object</param>
        public PhysicFormToaster(IContainer container)
        {
            //
            // Required for Windows.Forms Class Composition Designer support
            //
            container.Add(this);

            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the final position where the FormToaster will be shown
        /// </summary>
        [Browsable(true), Category("Behaviour")]
        public override ToasterTray.ToastPosition Position
        {
            get
            {
                return base.Position;
            }
            set
            {
                // Default, Center and the top corners are refused with an error box and replaced
                // by BottomRight; only the bottom corners are kept.
                switch (value)
                {
                    case ToasterTray.ToastPosition.Default:
                    case ToasterTray.ToastPosition.Center:
                    case ToasterTray.ToastPosition.TopLeft:
                    case ToasterTray.ToastPosition.TopRight:
                        MessageBox.Show(string.Format("{0} is an invalid position for this toaster", value.ToString()), "Invalid Position", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        value = ToasterTray.ToastPosition.BottomRight;
                        break;
                    default:
                        break;
                }

                base.Position = value;
            }
        }

        [Category("Behaviour"), Browsable(true)]
        public float StartSpeed
        {
            get { return startSpeed; }
            // Values of 300 or less show an error box and leave the previous start speed
            // unchanged.
            set { if (value > 300) startSpeed = value;
                  else MessageBox.Show("Start speed must be greater than 300", "Invalid Position", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }

        /// <summary>
        /// Appearing, the form takes its final size and opacity at once and moves until both speed
        /// components fall below 1 px/s. Disappearing, it keeps its current size and falls until
        /// its top-left corner leaves bounds. This runs on the calling thread until finished.
        /// </summary>
        protected override void MoveToFinish()
        {
            if (ParentForm != null)
            {
                bool appearing = Appearing;
                bool bounced = false;
                
                if (appearing)
                {
                    currentRectangle.Size = finalRectangle.Size;
                    currentOpacity = finalOpacity;
                }
                else
                {
                    finalRectangle.Size = currentRectangle.Size;
                    finalOpacity = currentOpacity;
                }

                location.X = currentRectangle.Location.X;
                location.Y = currentRectangle.Location.Y;

                PointF accelerationForce = new PointF();

                // Bounds are one pixel wider on each side than the final rectangle, 300 px taller
                // above and 5 px deeper below. For a final rectangle at Y 700 with height 100, Top
                // is 400, Height is 405 and the floor is at 805.
                bounds = finalRectangle;
                bounds.X -= 1;
                bounds.Width += 2;
                bounds.Y -= 300;
                bounds.Height += 305;

                if (!appearing)
                {
                    // With a working area 1040 high, Top 400 and height 100, Height becomes 744
                    // and the end position is Y 1208. That is below the bounds, so the form
                    // finishes off screen.
                    bounds.Height = Screen.GetWorkingArea(ParentForm).Bottom - bounds.Top + finalRectangle.Height + 64;
                    finalRectangle.Y = bounds.Top + bounds.Height + 64;
                }

                // Because of the friction, to stop the window at a desired position must be drop slowly
                speed = new PointF(0, appearing ? -startSpeed : -200);

                bool finished = false;

                do
                {
                    // Make forces sums to zero
                    accelerationForce.X = 0;
                    // Constant downward pull of 600 px/s², with friction opposing 1% of the speed
                    // on each axis. Starting upward at 520 px/s, the form rises about 225 px (520²
                    // / 1200) before falling back, which stays inside the 300 px margin above the
                    // target.
                    accelerationForce.Y = 600;

                    // Traslational force
                    accelerationForce.X += -speed.X * friction;
                    accelerationForce.Y += -speed.Y * friction;

                    // Calculate new window speed
                    double t = animationDelay / 1000F;
                    speed.X += (float)(accelerationForce.X * t);
                    speed.Y += (float)(accelerationForce.Y * t);

                    // Calculate new window position
                    location.X += (float)(speed.X * t);
                    location.Y += (float)(speed.Y * t);

                    if (appearing)
                    {
                        // Make window cushion
                        if (bounds.Contains((int)location.X, (int)location.Y) && bounds.Contains((int)(location.X + currentRectangle.Width), (int)(location.Y+currentRectangle.Height)))
                        {
                            bounced = true;
                        }
                        if (bounced)
                        {
                            if (location.Y + currentRectangle.Height > bounds.Top + bounds.Height)
                            {
                                int bottom = bounds.Top + bounds.Height - currentRectangle.Height;
                                // Overshoot is mirrored back above the floor. A bottom edge at 810
                                // with the floor at 805 ends at 800, and the speed is reversed and
                                // kept at 60%.
                                location.Y = bottom - (location.Y - bottom);
                                speed.Y = -Math.Abs(speed.Y) * cushion;
                            }
                        }

                        finished = Math.Abs(speed.X) < 1 && Math.Abs(speed.Y) < 1;
                    }
                    else
                    {
                        if (!bounds.Contains((int)location.X, (int)location.Y))
                        {
                            finished = true;
                        }
                    }

                    currentRectangle.Location = new Point((int)location.X, (int)location.Y);

                    // This runs on the animation worker, so the form is moved on its own thread.
                    if (ParentForm.IsHandleCreated)
                        ParentForm.Invoke((MethodInvoker)delegate
                        {
                            ParentForm.Location = currentRectangle.Location;
                            ParentForm.Size = currentRectangle.Size;
                            ParentForm.Opacity = currentOpacity;
                        });

                    // Lets the form repaint and process messages between frames.
                    Application.DoEvents();
                    Thread.Sleep(animationDelay);
                }
                while (!finished);

                // The settled position rests against the floor, 5 px below the target, and is
                // truncated to whole pixels. The form is therefore placed exactly at the final
                // rectangle.
                if (ParentForm.IsHandleCreated)
                    ParentForm.Invoke((MethodInvoker)delegate
                    {
                        ParentForm.Location = finalRectangle.Location;
                        ParentForm.Size = finalRectangle.Size;
                        ParentForm.Opacity = finalOpacity;
                    });
            }
        }
    }
}
