/*
 * Raises Tick over and over on its own low-priority background thread, sleeping Interval
 * milliseconds between ticks. Start runs the thread, and Dispose sets the stop flag and waits up
 * to a second for it to end.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace WinFormsUtil
{
	public class SimpleTimer :IDisposable
	{
		private Thread thread;
		private bool stop = false;
		/// <summary>
		/// GDI delay, thread sleep
		/// </summary>
		private int interval = 50;
		private bool started = false;
		private bool disposed = false;

		public bool Started
		{
			get { return this.started; }
		}

		public bool Disposed
		{
			get { return this.disposed; }
		}

		public int Interval
		{
			get { return this.interval; }
			set { this.interval = value; }
		}
		public event EventHandler Tick;

		public SimpleTimer()
		{
			// The thread is created once, here, and Thread.Start throws if called again, so Start
			// can succeed only once per instance.
			thread = new Thread(new ThreadStart(loop));
			thread.Priority = ThreadPriority.Lowest;
			thread.IsBackground = true;
		}

		public void Start()
		{
			lock (this)
			{
				started = true;
				thread.Start();
			}
		}

		private void loop()
		{
			while (!stop)
			{
				try
				{
					OnTick();
				}
				catch
				{
					// An exception escaping OnTick ends the loop for good; the base OnTick
					// swallows handler exceptions, so only an override can stop it this way.
					stop = true;
				}
				if (!stop)
				{
					Application.DoEvents();
					// Interval is read on every pass, so a change applies from the next wait.
					Thread.Sleep(interval);
					Application.DoEvents();
				}
			}
		}

		protected virtual void OnTick()
		{
			try
			{
				if (Tick != null) Tick(this, new EventArgs());
			}
			catch
			{ }
		}

		public void Dispose()
		{
			lock (this)
			{
				if (!disposed)
				{
					// A timer that was never started has no running thread to stop, but is still
					// marked disposed.
					if (thread != null && started)
					{
						stop = true;
						Application.DoEvents();
						try
						{
							thread.Join(1000);
						}
						catch
						{
							try
							{
								thread.Abort();
							}
							catch
							{ }
						}
						finally
						{
							thread = null;
						}
					}
				}
				disposed = true;
			}
		}


	}
}
