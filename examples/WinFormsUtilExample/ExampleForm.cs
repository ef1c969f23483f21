/*
 * Builds one window that exercises the WinFormsUtil controls. The constructor wires up several
 * pieces: a button that shows numbered toasts, a label fed by MouseWatcher events, a GlassSurface
 * of three coloured squares that report clicks, a DataGridView whose expander column creates a
 * text box for each row, and a tray icon animated from a strip of three circles. The watcher is
 * started last, after every handler is attached. OnFormClosed disposes the watcher, the animator
 * and the tray icon before the base close runs.
 */
namespace WinFormsUtilExample
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using WinFormsUtil;

    /// <summary>
    /// One form that sets each WinFormsUtil control going; its images are drawn in code.
    /// </summary>
    public class ExampleForm : Form
    {
        /// <summary>
        /// The form owns these three and disposes them in OnFormClosed. The constructor hands the
        /// NotifyIcon to the animator.
        /// </summary>
        readonly MouseWatcher mouseWatcher = new MouseWatcher();
        readonly NotifyIcon notifyIcon = new NotifyIcon { Text = "WinFormsUtil example" };
        readonly NotifyIconAnimator animator = new NotifyIconAnimator();
        /// <summary>
        /// ShowToaster pre-increments this before use, so the first toast reads "Toaster 1", the
        /// second "Toaster 2", and so on.
        /// </summary>
        int toasts = 0;

        public ExampleForm()
        {
            this.Text = "WinFormsUtil example";
            this.ClientSize = new Size(640, 330);

            var toast = new Button { Text = "Toast", Location = new Point(10, 10) };
            toast.Click += (s, e) => this.ShowToaster();
            var mousePosition = new Label { Location = new Point(100, 15), AutoSize = true };
            // The label is set through BeginInvoke, so the update runs on the thread that owns the
            // form whichever thread raises MouseMove.
            this.mouseWatcher.MouseMove += (s, e) => this.BeginInvoke((MethodInvoker)(() => mousePosition.Text = "Mouse at " + e.X + ", " + e.Y));

            var glass = new GlassSurface { Location = new Point(10, 50), Size = new Size(300, 260) };
            Color[] colors = { Color.Red, Color.Green, Color.Blue };
            // Item i sits at x = 20 + 90i and y = 40 + 20i, giving (20,40), (110,60) and (200,80).
            // The 64-pixel squares therefore never overlap horizontally, and all fit inside the
            // 300-pixel-wide surface. Z grows by 4 per item.
            for (int i = 0; i < colors.Length; i++)
            {
                glass.GraphicItems.Add(new GraphicShadowItem
                {
                    Image = Square(colors[i], 64), Bounds = new Rectangle(20 + i * 90, 40 + i * 20, 64, 64),
                    Text = colors[i].Name, Visible = true, ShadowVisible = true, Z = i * 4
                });
            }
            // Text holds the colour's name, so a click shows "Red", "Green" or "Blue".
            glass.ItemMouseClick += (s, e) => MessageBox.Show(e.GraphicShadowItem.Text);

            var grid = new DataGridView { Location = new Point(320, 50), Size = new Size(310, 260), AllowUserToAddRows = false };
            // The expander is added before the Name column, so it becomes column 0 and Name
            // becomes column 1. That is why the rows below write to Cells[1].
            var expander = new ExpanderDataGridViewColumn { Width = 24 };
            // RowIndex is zero-based, so the first row's text box says "Details of row 1".
            expander.ChildControl_Create += (s, e) => e.ChildControl = new TextBox { Multiline = true, Size = new Size(250, 60), Text = "Details of row " + (e.RowIndex + 1) };
            grid.Columns.Add(expander);
            grid.Columns.Add("Name", "Name");
            this.Controls.AddRange(new Control[] { toast, mousePosition, glass, grid });
            // Rows.Add() returns the new row's index, which is used to set that row's Name cell to
            // "Row 1" through "Row 3".
            for (int i = 1; i <= 3; i++)
                grid.Rows[grid.Rows.Add()].Cells[1].Value = "Row " + i;

            using (var strip = new Bitmap(48, 16))
            using (var g = Graphics.FromImage(strip))
            {
                // The circles start at x = 0, 16 and 32. Each is 15 pixels wide, so each stays
                // inside its own 16-pixel slice of the 48×16 strip.
                for (int i = 0; i < colors.Length; i++)
                    g.FillEllipse(new SolidBrush(colors[i]), i * 16, 0, 15, 15);
                this.animator.NotifyIcon = this.notifyIcon;
                // The strip and its Graphics are disposed as soon as SetIcons returns and the
                // using blocks end.
                this.animator.SetIcons(strip);
            }
            // The tray icon is made visible only after the animator has been given its frames.
            this.notifyIcon.Visible = true;
            this.mouseWatcher.Start();
        }

        /// <summary>
        /// Returns a new size×size bitmap filled with one colour. The caller keeps it; here it
        /// becomes a GraphicShadowItem's Image.
        /// </summary>
        static Bitmap Square(Color color, int size)
        {
            var b = new Bitmap(size, size);
            using (var g = Graphics.FromImage(b))
                g.Clear(color);
            return b;
        }

        /// <summary>
        /// A small form at the bottom right that closes by itself; one shown while another is
        /// still up stacks above it.
        /// </summary>
        void ShowToaster()
        {
            // The form is borderless, stays off the taskbar and is topmost, so the toast floats
            // above other windows without a taskbar button.
            var form = new Form { FormBorderStyle = FormBorderStyle.None, Size = new Size(220, 70), ShowInTaskbar = false, TopMost = true, BackColor = Color.LightYellow };
            form.Controls.Add(new Label { Text = "Toaster " + (++this.toasts), Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
            // The FormToaster is kept in no field and is tied to the form only through ParentForm.
            new FormToaster { ParentForm = form, Position = ToasterTray.ToastPosition.BottomRight, AutoCloseDelay = 4000 };
            form.Show();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            this.mouseWatcher.Dispose();
            ((IDisposable)this.animator).Dispose();
            this.notifyIcon.Dispose();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment for COM-based features such as the
        /// clipboard and drag and drop.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }
    }
}
