/*
 * Slides and fades a host form into view from a screen edge when it is shown, and plays the same
 * motion in reverse when the user closes it, optionally closing it on its own after a delay. When
 * the parent changes, it hooks the form's Load, Shown, FormClosing and FormClosed events. Load
 * computes the start and end bounds and opacity. Shown starts a worker thread that runs
 * MoveToFinish and then polls for auto-close. FormClosing swaps start and end and runs
 * MoveToFinish on a second thread. The phase flags record which stage the form is in and drive
 * CompletelyShownRectangle.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;

namespace WinFormsUtil
{
	public class FormToaster : ContainerAwareComponent
	{
		#region Variables
		/// <summary>
		/// Bounds at the start of the current animation. FormClosing swaps this with
		/// finalRectangle, so the same MoveToFinish runs the motion backwards.
		/// </summary>
		protected Rectangle initialRectangle;
		/// <summary>
		/// Per-frame bounds written by the worker thread and read inside the Invoke delegate on the
		/// form's thread.
		/// </summary>
		protected Rectangle currentRectangle;
		protected Rectangle finalRectangle;

		/// <summary>
		/// Opacity endpoints, kept and swapped in step with the rectangles.
		/// </summary>
		protected double initialOpacity;
		protected double currentOpacity;
		protected double finalOpacity;

		/// <summary>
		/// True from Shown until the opening animation ends; disappearing is true from FormClosing
		/// until FormClosed.
		/// </summary>
		private bool appearing = false;
		private bool disappearing = false;
		private bool completelyShown = false;
		private bool completelyClosed = false;
		private DateTime startTime;
		/// <summary>
		/// Milliseconds, counted from the moment the form is fully shown; 0 or less disables
		/// auto-close.
		/// </summary>
		private int autoCloseDelay = 5000;
		/// <summary>
		/// Milliseconds slept per animation frame; also the Join timeout in the closing wait loop.
		/// </summary>
		protected int animationDelay = 30;
		/// <summary>
		/// Added to the speed every frame; speed is measured on a 0 to 100 progress scale.
		/// </summary>
		protected double acceleration = -0.2;
		protected double initialSpeed = 10;

		/// <summary>
		/// Pixels from the working area's top or bottom edge; only the four corner positions use
		/// it.
		/// </summary>
		protected int trayOffset = 0;

		private bool enabled = true;

		private ToasterTray.ToastPosition position = ToasterTray.ToastPosition.BottomRight;

		/// <summary>
		/// Opacity the form starts the animation with; the form's own Opacity at Load is the end
		/// value.
		/// </summary>
		private double startOpacity = 0;

		private System.ComponentModel.IContainer components = null;


		#endregion

		#region Properties
		/// <summary>
		/// Determines if form is animating or not
		/// </summary>
		[Browsable(false)]
		public bool Appearing
		{
			get { return this.appearing;  }
		}

		/// <summary>
		/// Determines if form is animating or not
		/// </summary>
		[Browsable(false)]
		public bool Disappearing
		{
			get { return this.disappearing;  }
		}

		/// <summary>
		/// Determines if form is completely shown in the screen
		/// </summary>
		[Browsable(false)]
		public bool CompletelyShown
		{
			get { return this.completelyShown; }
		}

		/// <summary>
		/// Determines if form is completely closed in the screen
		/// </summary>
		[Browsable(false)]
		public bool CompletelyClosed
		{
			get { return this.completelyClosed; }
		}

		/// <summary>
		/// Fires when the parent form is closing
		/// </summary>
		public event EventHandler ParentFormClosing;

		/// <summary>
		/// Fires when the parent form is closed
		/// </summary>
		public event EventHandler ParentFormClosed;

		/// <summary>
		/// Fires when the parent form is showing
		/// </summary>
		public event EventHandler ParentFormShowing;

		/// <summary>
		/// Fires when the parent form is completelly shown
		/// </summary>
		public event EventHandler ParentFormShown;

		/// <summary>
		/// Bounds of parent form when it's shown
		/// </summary>
		[Browsable(false)]
		public Rectangle CompletelyShownRectangle
		{
			get
			{
				// While appearing the shown bounds are the end of the motion; while disappearing
				// they are the start, because the rectangles were swapped.
				if (appearing)
				{
					return this.finalRectangle;
				}
				else if (disappearing)
				{
					return this.initialRectangle;
				}
				else
				{
					return new Rectangle(this.ParentForm.Location, this.ParentForm.Size);
				}
			}
		}

		/// <summary>
		/// Offset from the borde 
		/// </summary>
		[Browsable(false)]
		public int TrayOffset
		{
			get { return this.trayOffset; }
			set { this.trayOffset = value; }
		}

		#endregion


		#region Public properties
		/// <summary>
		/// Determines if the form should deccelerate as it appears or dissapears, if false the speed is continuous
		/// </summary>
		[Description("Determines if the form should deccelerate as it appears or dissapears, if false the speed is continuous")]
		[Browsable(true)]
		[Category("Behaviour")]
		public bool Deccelerate
		{
			get
			{
				return (acceleration < 0);
			}
			set
			{
				// The two presets give different frame counts over the 0 to 100 scale.
				// Decelerating steps by 9.8, 9.6, and so on, reaching 100 after 12 frames.
				// Constant speed steps by 4 and takes 25 frames.
				if (value)
				{
					acceleration = -0.2;
					initialSpeed = 10;
				}
				else
				{
					acceleration = 0;
					initialSpeed = 4;
				}
			}
		}

		[Browsable(true)]
		[Description("Miliseconds to close the Form, from the moment the form is completely shown, 0 to don't autoclose")]
		[Category("Behaviour")]
		public int AutoCloseDelay
		{
			get { return this.autoCloseDelay; }
			set { this.autoCloseDelay = value; }
		}

		[Browsable(true)]
		[Category("Behaviour")]
		public bool Enabled
		{
			get { return this.enabled; }
			set { this.enabled = value; }
		}

		[Category("Behaviour")]
		[Browsable(true)]
		public virtual ToasterTray.ToastPosition Position
		{
			get { return this.position; }
			set { this.position = value; }
		}

		[Browsable(true)]
		[Category("Appeareance")]
		public double StartOpacity
		{
			get { return this.startOpacity; }
			set { this.startOpacity = value; }
		}



		#endregion

		public FormToaster()
		{
			InitializeComponent();
		}

		public FormToaster(IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);

			InitializeComponent();
		}

		protected override void OnParentChanged()
		{
			base.OnParentChanged();
			// Handlers are attached on every parent change, not at construction.
			this.Subscribe();
		}

		private void Subscribe()
		{
			// Enabled is read only here, so changing it later neither adds nor removes handlers.
			if (enabled)
			{
				if (!DesignMode)
				{
					if (this.ParentForm != null)
					{
						this.ParentForm.Load += new EventHandler(ParentForm_Load);
						this.ParentForm.Shown += new EventHandler(ParentForm_Shown);
						this.ParentForm.FormClosing += new FormClosingEventHandler(ParentForm_FormClosing);
						this.ParentForm.FormClosed += new FormClosedEventHandler(ParentForm_FormClosed);
					}
				}
			}
		}

		protected virtual void MoveToFinish()
		{
			if (this.ParentForm != null)
			{
				// t is progress from 0 to 100, and v0 is how far t moves per frame.
				double t0 = 0, t1 = 100, v0 = initialSpeed, t = t0;
				while (t < t1)
				{
					// r maps progress to 0..1 for linear interpolation. For example, t 50 blends
					// bounds and opacity half way between start and end.
					double r = (t - t0) / (t1 - t0);

					currentOpacity = initialOpacity * (1 - r) + finalOpacity * r;
					currentRectangle.X = (int)Math.Round(initialRectangle.X * (1 - r) + finalRectangle.X * r);
					currentRectangle.Y = (int)Math.Round(initialRectangle.Y * (1 - r) + finalRectangle.Y * r);
					currentRectangle.Width = (int)Math.Round(initialRectangle.Width * (1 - r) + finalRectangle.Width * r);
					currentRectangle.Height = (int)Math.Round(initialRectangle.Height * (1 - r) + finalRectangle.Height * r);

					// This runs on a worker thread, so the form is moved on its own thread.
					if (this.ParentForm.IsHandleCreated)
						this.ParentForm.Invoke((MethodInvoker)delegate
						{
							this.ParentForm.Bounds = currentRectangle;
							this.ParentForm.Opacity = currentOpacity;
						});
					Application.DoEvents();
					Thread.Sleep(animationDelay);

					v0 += acceleration;
					// With a negative acceleration, speed would otherwise reach zero or below, and
					// t would never get to t1, so the loop would not end.
					if (v0 < 0.1) v0 = 0.1; // used for precission errors
					t += v0;

					// Once t reaches t1 the loop exits without drawing r = 1, which is why the
					// final frame is set explicitly below.
					if (t > t1) t = t1;
				}

				if (this.ParentForm.IsHandleCreated)
					this.ParentForm.Invoke((MethodInvoker)delegate
					{
						this.ParentForm.Bounds = finalRectangle;
						this.ParentForm.Opacity = finalOpacity;
					});
			}
		}

		private void ParentForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			completelyShown = false;
			disappearing = true;

			// Only user closes animate; the form stays open here until the reverse motion finishes
			// or 10 seconds pass.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				/* inverts rectangles */
				Rectangle t = initialRectangle;
				initialRectangle = finalRectangle;
				finalRectangle = t;

				double tr = initialOpacity;
				initialOpacity = finalOpacity;
				finalOpacity = tr;

				if (ParentFormClosing != null) ParentFormClosing(this, e);

				// The worker's Invoke calls run only while this thread processes messages, so a
				// plain Join here would leave both threads waiting on each other.
				Thread closeThread = new Thread(new ThreadStart(closeForm));
				closeThread.Start();
				// Holds the closing handler for up to 10 seconds so the form stays open while the
				// closing animation plays, pumping the messages that move the form.
				DateTime until = DateTime.Now.AddSeconds(10);
				while (!closeThread.Join(animationDelay) && DateTime.Now < until) Application.DoEvents();
			}
			else
			{
				// For any other close reason the form closes immediately without animation, though
				// ParentFormClosing still fires.
				if (ParentFormClosing != null) ParentFormClosing(this, e);
			}
		}

		private void showForm()
		{
			// Blocks this worker thread for the whole opening animation before the flags change.
			this.MoveToFinish();
			this.appearing = false;
			this.completelyShown = true;
			// Auto-close timing starts here, after the animation, not when Shown fired.
			this.startTime = DateTime.Now;

			if (this.ParentFormShown != null)
				this.ParentFormShown(this, new EventArgs());

			// Keeps this worker thread alive, polling until the form is hidden or closed.
			this.checkAutoClose();
		}

		private void closeForm()
		{
			this.MoveToFinish();
		}

		private void ParentForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			this.completelyShown = false;
			this.disappearing = false;
			this.completelyClosed = true;
			if (ParentFormClosed != null) ParentFormClosed(this, e);
		}
		private void ParentForm_Shown(object sender, EventArgs e)
		{
			// Set before ParentFormShowing fires, so handlers already see Appearing as true.
			this.appearing = true;

			if (ParentFormShowing != null) ParentFormShowing(this, new EventArgs());

			Application.DoEvents();
			// The animation runs off the UI thread so this handler returns at once; the form's
			// thread then services the worker's Invoke calls.
			Thread showThread = new Thread(new ThreadStart(showForm));
			showThread.Start();
		}

		private void checkAutoClose()
		{
			if (this.ParentForm != null)
			{
				// Polls every 100 ms, so with the default 5000 the close comes between 5.0 and
				// about 5.1 seconds after the form is fully shown.
				while (this.ParentForm.Visible)
				{
					if (autoCloseDelay > 0)
					{
						if (DateTime.Now.Subtract(startTime).TotalMilliseconds >= autoCloseDelay)
						{
							// Close runs on the form's thread, which raises FormClosing and its
							// closing animation there.
							ParentForm.Invoke((MethodInvoker)ParentForm.Close);
							break;
						}
					}
					Thread.Sleep(100);
					Application.DoEvents();
				}
			}
		}

		private void ParentForm_Load(object sender, EventArgs e)
		{
			if (this.ParentForm != null)
			{
				ToasterTray.Get(this.position).NewToaster(this);
				int offset = this.trayOffset;

				Rectangle r = Screen.FromControl(ParentForm).WorkingArea;
				// Example for BottomRight, with a 1920×1040 working area at 0,0, a 300×100 form
				// and offset 0. Start is (1604, 1040, 300, 0) and end is (1604, 940, 300, 100), so
				// the form grows upward from the bottom edge. Top positions keep Y and grow
				// downward.
				switch (position)
				{
					case ToasterTray.ToastPosition.Center:
						// Start Y is the bottom edge of a vertically centred form; the end lifts
						// it by its height so it grows upward into place.
						initialRectangle = new Rectangle(r.X + (r.Width - ParentForm.Width) / 2, r.Y + (r.Height + ParentForm.Height) / 2, ParentForm.Width, 0);
						finalRectangle = new Rectangle(initialRectangle.X, initialRectangle.Y - ParentForm.Height, initialRectangle.Width, ParentForm.Height);
						break;

					case ToasterTray.ToastPosition.Default:
						// Default animates from the form's own location and is the only case that
						// ignores the working area.
						initialRectangle = new Rectangle(ParentForm.Left, ParentForm.Top + ParentForm.Height, ParentForm.Width, 0);
						finalRectangle = new Rectangle(initialRectangle.X, initialRectangle.Y - ParentForm.Height, initialRectangle.Width, ParentForm.Height);
						break;

					case ToasterTray.ToastPosition.BottomLeft:
						// Positions are measured from the working area's edges and sit 16 pixels in
						// from the side edge.
						initialRectangle = new Rectangle(r.Left + 16, r.Bottom - offset, ParentForm.Width, 0);
						finalRectangle = new Rectangle(initialRectangle.X, initialRectangle.Y - ParentForm.Height, initialRectangle.Width, ParentForm.Height);
						break;

					case ToasterTray.ToastPosition.BottomRight:
						initialRectangle = new Rectangle(r.Right - ParentForm.Width - 16, r.Bottom - offset, ParentForm.Width, 0);
						finalRectangle = new Rectangle(initialRectangle.X, initialRectangle.Y - ParentForm.Height, initialRectangle.Width, ParentForm.Height);
						break;

					case ToasterTray.ToastPosition.TopLeft:
						initialRectangle = new Rectangle(r.Left + 16, r.Top + offset, ParentForm.Width, 0);
						finalRectangle = new Rectangle(initialRectangle.X, initialRectangle.Y, initialRectangle.Width, ParentForm.Height);
						break;

					case ToasterTray.ToastPosition.TopRight:
						initialRectangle = new Rectangle(r.Right - ParentForm.Width - 16, r.Top + offset, ParentForm.Width, 0);
						finalRectangle = new Rectangle(initialRectangle.X, initialRectangle.Y, initialRectangle.Width, ParentForm.Height);
						break;
				}

				initialOpacity = startOpacity;
				finalOpacity = ParentForm.Opacity;
				// When the form's opacity is below 1, a start value of 1 or more is lowered to
				// 0.99, so every frame stays below full opacity.
				if (finalOpacity < 1 && initialOpacity >= 1) initialOpacity = 0.99;

				currentRectangle = initialRectangle;
				currentOpacity = initialOpacity;
				// The form is placed at the start bounds and opacity during Load, before Shown
				// starts the animation.
				this.ParentForm.Location = currentRectangle.Location;
				this.ParentForm.Size = currentRectangle.Size;
				this.ParentForm.Opacity = currentOpacity;
				Application.DoEvents();
			}
		}


		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();

		}
		#endregion

		#endregion

	}
}
