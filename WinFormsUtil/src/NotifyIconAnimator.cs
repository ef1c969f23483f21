/*
 * Animates a tray NotifyIcon by cycling through a set of icon frames on a System.Threading.Timer.
 * Frames come from an .ico file, from a bitmap strip cut into 16x16 tiles, or from an Icon array
 * passed in directly. Setting Filename loads the frames, and an empty name stops the timer and
 * hides the icon. SetIcons replaces the frames and restarts the timer. The timer's Tick callback
 * runs on a pool thread and shares lock(this) with the code that swaps frames. The animator
 * disposes the frames it holds when they are replaced and on disposal.
 */
using System;

using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using Timer = System.Threading.Timer;

namespace WinFormsUtil
{
	/// <summary>
	/// Summary description for NotifyIconAnimator.
	/// </summary>
	public class NotifyIconAnimator : System.ComponentModel.Component , IDisposable {
    private NotifyIcon notifyIcon;
    public NotifyIcon NotifyIcon {
      get { return notifyIcon; }
      set { notifyIcon = value; }
    }
    /// <summary>
    /// The interval is in milliseconds. It is read only when SetIcons creates the timer, so a
    /// change takes effect on the next SetIcons.
    /// </summary>
    int interval = 200;
    [Browsable(true)]
    public int Interval {
      get { return interval; }
      set { interval = value; }
    }
    /// <summary>
    /// This is the index of the frame Tick shows next.
    /// </summary>
    int currentIcon = 0;
    Icon[] icons;
    Timer timer;

    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    
    public NotifyIconAnimator() : base() {
      InitializeComponent();
    }
    public NotifyIconAnimator(System.ComponentModel.IContainer container) : base() {
      container.Add(this);
      InitializeComponent();
    }

    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if(components != null) {
          components.Dispose();
        }
        ((IDisposable)this).Dispose();
      }
      base.Dispose( disposing );
    }

    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
    }

    string filename;
    [Browsable(false)]
    public string Filename {
      get { return filename; }
      set {
        filename = value;
        LoadFromFilename();
      }
    }
    private void LoadFromFilename() {
      // NotifyIcon must already be set. If Filename is assigned before NotifyIcon, nothing loads
      // until Filename is assigned again.
      if (!DesignMode && notifyIcon!=null) {
        if (string.IsNullOrEmpty(filename)) {
          if (timer!=null) {
            timer.Dispose();
            timer = null;
          }
          DisposeIcons();
          notifyIcon.Icon = null;
          notifyIcon.Visible = false;
          return;
        }
        //http://msdn.microsoft.com/en-us/library/ms171565.aspx

        //http://msdn.microsoft.com/en-us/library/eba053c7.aspx
        if (filename.EndsWith(".ico")) {
          // The extension test is case-sensitive, so a name ending in ".ICO" goes down the bitmap
          // path instead.
          SetIcon(new Icon(filename));
        }
        else {
          // Each frame is cloned into its own bitmap, so the source bitmap can be disposed once
          // slicing is done.
          using (Bitmap b = new Bitmap(filename)) {
            SetIcons(b);
          }
        }
        notifyIcon.Visible = true;
      }
    }

    /// <summary>
    /// This does not stop a running timer, so Tick keeps reassigning the single frame.
    /// </summary>
    public void SetIcon(Icon i) {
      // The lock keeps Tick from reading the frames while they are swapped.
      lock (this) {
        DisposeIcons();
        icons = new Icon[] { i };
        currentIcon = 0;
        if (notifyIcon != null) notifyIcon.Icon = icons[0];
      }
    }
    public void SetIcons(Icon[] ics) {
      if (!DesignMode) {
        lock (this) {
          DisposeIcons();
          // The animator takes ownership of the array, so the caller's icons are disposed on the
          // next replacement.
          this.icons = ics;
          currentIcon=0;
          if (icons.Length>0) {
            if (notifyIcon!=null) notifyIcon.Icon = icons[0];
          }
          if (timer != null) {
            timer.Dispose();
            timer = null;
          }
          // The timer first fires after one interval and then repeats every interval. It starts
          // even for an empty or single-frame array.
          timer = new Timer(Tick, null, interval, interval);
        }
      }
    }
    public void SetIcons(Bitmap b) {
      SetIcons(b, 0);
    }
    public void SetIcons(Bitmap b, int yOffset) {
      if (!DesignMode) {
        // For example, a 64x16 strip gives 4 frames, and a 70-pixel-wide strip also gives 4,
        // because leftover columns narrower than 16 pixels are dropped.
        int numAniFrames = b.Width / 16;
        Icon[] icons = new Icon[numAniFrames];
        for (int i = 0; i < numAniFrames; i++) {
          // yOffset selects the row, so a taller sheet can hold several 16-pixel animations
          // stacked vertically.
          Bitmap frame = b.Clone(new Rectangle(i * 16, yOffset, 16, 16), System.Drawing.Imaging.PixelFormat.Undefined);
          icons[i] = Icon.FromHandle(frame.GetHicon());
        }
        SetIcons(icons);
      }
    }

    /// <summary>
    /// The index wraps around: with 3 frames, the icons shown are 0, 1, 2, 0, and so on.
    /// </summary>
    private void Tick(object o) {
      if (!DesignMode) {
        lock (this) {
          if (icons != null && icons.Length > 0) {
            if (notifyIcon!=null) notifyIcon.Icon = icons[currentIcon];
            currentIcon++;
            if (icons == null || currentIcon >= icons.Length) currentIcon = 0;
          }
        }
      }
    }

    private void DisposeIcons() {
      lock (this) {
        if (icons != null) {
          foreach (Icon i in icons) i.Dispose();
        }
        icons = null;
      }
    }

    #region IDisposable Members

    /// <summary>
    /// Stops the timer and frees the icons; Component.Dispose() runs it too.
    /// </summary>
    void IDisposable.Dispose() {
      // The timer is stopped first so that no further ticks are scheduled, and then the frames are
      // freed.
      if (timer != null) {
        timer.Dispose();
        timer = null;
      }
      DisposeIcons();
    }

    #endregion
  }
}
