/*
 * Tests the WinFormsUtil pieces on the test thread, using UI.Pump to let their timers run.
 * ToasterTests checks where FormToaster and PhysicFormToaster bring their forms: x = 16 pixels
 * from the left or right edge of the working area, and y set by the toaster's TrayOffset. It also
 * checks how a new toaster picks its offset among those already shown. ControlTests covers
 * NotifyIconAnimator, GlassSurface drawing and hit-testing, the expander column's expand and
 * collapse cycle, MouseWatcher and SimpleTimer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WinFormsUtil;
using Xunit;

namespace Tests
{
    public class ToasterTests
    {
        static Form NewForm(int height)
        {
            return new Form { FormBorderStyle = FormBorderStyle.None, Size = new Size(200, height), ShowInTaskbar = false };
        }

        static FormToaster Show(Form form, ToasterTray.ToastPosition position, int autoCloseDelay)
        {
            // The toaster is attached through ContainerControl followed by EndInit, whereas the
            // physic test uses ParentForm.
            var toaster = new FormToaster { ContainerControl = form, Position = position, AutoCloseDelay = autoCloseDelay };
            toaster.EndInit();
            form.Show();
            return toaster;
        }

        /// <summary>
        /// Each form is closed in turn, and the test waits for its toaster to report
        /// CompletelyClosed. Pump would wait up to ten seconds, so the second assert narrows the
        /// allowed time to five.
        /// </summary>
        static void CloseAll(params FormToaster[] toasters)
        {
            foreach (var toaster in toasters)
            {
                var closing = DateTime.Now;
                toaster.ParentForm.Close();
                Assert.True(UI.Pump(() => toaster.CompletelyClosed));
                Assert.True(DateTime.Now - closing < TimeSpan.FromSeconds(5));
            }
        }

        [Fact]
        public void AFormToasterBringsItsFormToItsCornerAndClosesItAfterTheDelay()
        {
            Control.CheckForIllegalCrossThreadCalls = true;
            var form = NewForm(100);
            var toaster = Show(form, ToasterTray.ToastPosition.BottomRight, 1500);

            Assert.True(UI.Pump(() => toaster.CompletelyShown));
            var area = Screen.FromControl(form).WorkingArea;
            // For a 1920×1040 working area and an offset of 0, the expected bounds are (1704, 940,
            // 200, 100): 16 pixels from the right edge, resting on the bottom.
            var corner = new Rectangle(area.Width - 200 - 16, area.Height - toaster.TrayOffset - 100, 200, 100);
            // The form is given up to two more seconds to reach the corner before the exact
            // comparison.
            UI.Pump(() => form.Bounds == corner, 2);
            Assert.Equal(corner, form.Bounds);
            Assert.True(form.Visible);
            Assert.True(UI.Pump(() => toaster.CompletelyClosed));
            Assert.True(Control.CheckForIllegalCrossThreadCalls);
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        [Fact]
        public void ANewToasterTakesTheFirstGapInItsTrayThatFitsItsHeight()
        {
            // The first form takes offset 0 and the second goes after it. Both are closed
            // explicitly by CloseAll.
            var first = Show(NewForm(100), ToasterTray.ToastPosition.TopRight, 0);
            var second = Show(NewForm(80), ToasterTray.ToastPosition.TopRight, 0);
            // The wait also requires the forms' full heights, not only CompletelyShown, before the
            // second toaster's offset is moved.
            UI.Pump(() => first.CompletelyShown && second.CompletelyShown && first.ParentForm.Height == 100 && second.ParentForm.Height == 80);
            // Moving the second toaster to 250 leaves a 150-pixel gap from 100 to 250, below the
            // first form's 100 pixels.
            second.TrayOffset = 250;

            var fitsBetween = Show(NewForm(120), ToasterTray.ToastPosition.TopRight, 0);
            var goesAfter = Show(NewForm(200), ToasterTray.ToastPosition.TopRight, 0);

            Assert.Equal(0, first.TrayOffset);
            // The 120-pixel form fits the 150-pixel gap, so it takes offset 100 and occupies 100
            // to 220. The 200-pixel form fits neither the 30 pixels left before 250 nor anywhere
            // earlier, so it goes after the second form at 250 + 80 = 330.
            Assert.Equal(100, fitsBetween.TrayOffset);
            Assert.Equal(330, goesAfter.TrayOffset);
            UI.Pump(() => fitsBetween.CompletelyShown && goesAfter.CompletelyShown);
            CloseAll(first, second, fitsBetween, goesAfter);
        }

        [Fact]
        public void APhysicFormToasterBringsItsFormToRestOnTheFinalRectangle()
        {
            var form = NewForm(100);
            var toaster = new PhysicFormToaster { ParentForm = form, Position = ToasterTray.ToastPosition.BottomLeft, AutoCloseDelay = 0 };
            form.Show();

            // The physic toaster is given 30 seconds, longer than the others, to finish showing.
            Assert.True(UI.Pump(() => toaster.CompletelyShown, 30));
            var area = Screen.FromControl(form).WorkingArea;
            // At BottomLeft the form rests 16 pixels from the left edge, with its bottom
            // TrayOffset above the working area's bottom.
            var final = new Rectangle(16, area.Height - toaster.TrayOffset - 100, 200, 100);
            UI.Pump(() => form.Bounds == final, 2);
            Assert.Equal(final, form.Bounds);
            CloseAll(toaster);
        }
    }

    public class ControlTests
    {
        static Bitmap Square(Color color)
        {
            var b = new Bitmap(40, 40);
            using (var g = Graphics.FromImage(b))
                g.Clear(color);
            return b;
        }

        [Fact]
        public void NotifyIconAnimatorCutsAStripIntoFramesCyclesThemAndHidesOnAnEmptyFilename()
        {
            // Appending an extension gives new names beside the empty temporary files, and the
            // tests write into those new names.
            string strip = Path.GetTempFileName() + ".png", ico = Path.GetTempFileName() + ".ico";
            // The 50-pixel strip with 16-pixel height must give three frames. That implies the 2
            // pixels left after three 16-pixel frames form no frame of their own.
            new Bitmap(50, 16).Save(strip, ImageFormat.Png);
            using (var stream = File.Create(ico))
                SystemIcons.Application.Save(stream);
            using (var notifyIcon = new NotifyIcon())
            {
                var animator = new NotifyIconAnimator { NotifyIcon = notifyIcon, Interval = 100 };
                animator.Filename = strip;
                var seen = new List<Icon>();
                UI.Pump(() =>
                {
                    // The icon is recorded each time it changes, until five have been seen. Three
                    // distinct icons, with the fourth the same object as the first, shows the
                    // frames repeating in a cycle.
                    if (seen.LastOrDefault() != notifyIcon.Icon) seen.Add(notifyIcon.Icon);
                    return seen.Count >= 5;
                }, 5);

                Assert.True(notifyIcon.Visible);
                Assert.Equal(3, seen.Distinct().Count());
                Assert.Same(seen[0], seen[3]);

                // An .ico file gives one icon, which must stay unchanged for half a second.
                animator.Filename = ico;
                var icon = notifyIcon.Icon;
                UI.Pump(() => notifyIcon.Icon != icon, 0.5);
                Assert.Same(icon, notifyIcon.Icon);

                // An empty filename must hide the tray icon and clear it.
                animator.Filename = "";
                Assert.False(notifyIcon.Visible);
                Assert.Null(notifyIcon.Icon);
                ((IDisposable)animator).Dispose();
            }
        }

        [Fact]
        public void GlassSurfaceDrawsReflectionsAndFindsItsItemsAtAPoint()
        {
            var glass = new GlassSurface { Size = new Size(200, 150) };
            // The red item covers x 10 to 49 and y 40 to 79 and draws a shadow. The blue item
            // covers x 30 to 69 and y 60 to 99 and draws none.
            var red = new GraphicShadowItem { Image = Square(Color.Red), Bounds = new Rectangle(10, 40, 40, 40), Visible = true, ShadowVisible = true, Text = "red" };
            var blue = new GraphicShadowItem { Image = Square(Color.Blue), Bounds = new Rectangle(30, 60, 40, 40), Visible = true, Text = "blue" };
            glass.GraphicItems.Add(red);
            glass.GraphicItems.Add(blue);
            using (var bitmap = new Bitmap(200, 150))
            {
                glass.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 150));
                // (20,50) lies inside red only, so it must be pure red.
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(20, 50).ToArgb());
                // (15,85) is just below the red square, and its red channel must exceed that of
                // the far pixel (150,120) by more than 20, which shows a red reflection there.
                Assert.True(bitmap.GetPixel(15, 85).R > bitmap.GetPixel(150, 120).R + 20);
                // (50,105) is just below the blue square, which has ShadowVisible off, so no blue
                // may show there.
                Assert.Equal(0, bitmap.GetPixel(50, 105).B);
            }

            // (35,65) lies in both squares. GetItemAtPoint must pick red, and GetItemsAtPoint must
            // list red then blue.
            Assert.Same(red, glass.GetItemAtPoint(new Point(35, 65)));
            Assert.Equal(new[] { red, blue }, glass.GetItemsAtPoint(new Point(35, 65)));
            Assert.Null(glass.GetItemAtPoint(new Point(190, 10)));

            GraphicShadowItem clicked = null;
            glass.ItemMouseClick += (s, e) => clicked = e.GraphicShadowItem;
            // OnMouseClick is protected and is invoked through reflection. (60,90) lies past red's
            // right edge at 49, so only blue is hit.
            typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(glass, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 60, 90, 0) });
            Assert.Same(blue, clicked);
            // Mixing red (255,0,0) and blue (0,0,255) at 0.5 gives 127.5 in each channel. The
            // expected 127 shows that the fraction is dropped rather than rounded up.
            Assert.Equal(Color.FromArgb(255, 127, 0, 127), glass.MixColors(Color.Red, Color.Blue, 0.5));
        }

        [Fact]
        public void ClickingTheExpanderCellExpandsAndCollapsesTheRowAroundItsChild()
        {
            var form = new Form();
            var grid = new DataGridView { AllowUserToAddRows = false, Width = 250 };
            form.Controls.Add(grid);
            var expander = new ExpanderDataGridViewColumn();
            var child = new TextBox { Multiline = true, Size = new Size(100, 60) };
            expander.ChildControl_Create += (s, e) => e.ChildControl = child;
            int collapses = 0;
            expander.ChildControl_Collapsed += (s, e) => collapses++;
            grid.Columns.Add("Name", "Name");
            // Name is column 0 and the expander is column 1. The second row lets the test call
            // ExpandRow on a row that was never expanded.
            grid.Columns.Add(expander);
            grid.Rows.Add();
            grid.Rows.Add();
            var row = grid.Rows[0];
            int collapsedHeight = row.Height;
            // OnCellClick is protected and is invoked through reflection. It always targets row 0.
            Action<int> click = column => typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(grid, new object[] { new DataGridViewCellEventArgs(column, 0) });

            Assert.Null(ExpanderDataGridViewColumn.GetChildControl(row));
            click(1);
            // Expanding grows the row by the child's height, 60 pixels. The expander cell's image
            // becomes opaque at (4,4).
            Assert.Equal(collapsedHeight + 60, row.Height);
            Assert.Equal(255, ((Bitmap)row.Cells[1].Value).GetPixel(4, 4).A);
            Assert.Same(child, ExpanderDataGridViewColumn.GetChildControl(row));
            form.Show();
            // The child is hosted in a parent control. Once the form is shown, that parent must
            // become visible and stay inside the grid's right edge.
            Assert.True(UI.Pump(() => child.Parent.Visible));
            Assert.True(child.Parent.Right <= grid.Right);

            click(1);
            Assert.Equal(collapsedHeight, row.Height);
            Assert.Equal(0, ((Bitmap)row.Cells[1].Value).GetPixel(4, 4).A);
            expander.ExpandRow(1, false);
            // One collapse comes from the second click on row 0. A count of 2 means ExpandRow(1,
            // false) on row 1, which was never expanded, also raises ChildControl_Collapsed.
            Assert.Equal(2, collapses);

            var copy = new DataGridView();
            ExpanderDataGridViewColumn.CloneDataGridView(grid, copy, true);
            // The copy keeps both columns, with the expander's header text empty, and both data
            // rows.
            Assert.Equal(new[] { "Name", "" }, copy.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
            Assert.Equal(2, copy.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));

            // This second expander column has no ChildControl_Create handler, and clicking it must
            // leave the row's height unchanged.
            grid.Columns.Add(new ExpanderDataGridViewColumn());
            click(2);
            Assert.Equal(collapsedHeight, row.Height);

            click(1);
            var panel = child.Parent;
            // Removing an expanded row must dispose the control that hosts its child.
            grid.Rows.RemoveAt(0);
            Assert.True(panel.IsDisposed);
            // After the removal, index 0 is the former second row. Once it is expanded and all
            // rows are cleared, only the grid may remain on the form.
            expander.ExpandRow(0, true);
            grid.Rows.Clear();
            Assert.Equal(new Control[] { grid }, form.Controls.Cast<Control>());
            form.Dispose();
        }

        [Fact]
        public void MouseWatcherRaisesMouseMoveOnlyWhenTheCursorMoves()
        {
            // The cursor is placed before the watcher starts, so its first sample is not counted
            // as a move.
            Cursor.Position = new Point(10, 10);
            using (var watcher = new MouseWatcher { Interval = 20 })
            {
                Point? moved = null;
                watcher.MouseMove += (s, e) => moved = e.Location;
                watcher.Start();
                // At a 20-millisecond interval, 200 milliseconds allows about ten samples, none of
                // which may raise MouseMove.
                Thread.Sleep(200);
                Assert.Null(moved);

                Cursor.Position = new Point(120, 80);
                Assert.True(UI.Pump(() => moved == new Point(120, 80), 3));
            }
        }

        [Fact]
        public void SimpleTimerTicksUntilDisposed()
        {
            int ticks = 0;
            var timer = new SimpleTimer { Interval = 10 };
            // Interlocked keeps the count correct even if Tick is raised on another thread.
            timer.Tick += (s, e) => Interlocked.Increment(ref ticks);
            timer.Start();
            Assert.True(UI.Pump(() => ticks >= 3, 3));

            timer.Dispose();
            int afterDispose = ticks;
            // No tick may arrive in the 100 milliseconds after Dispose.
            Thread.Sleep(100);
            Assert.Equal(afterDispose, ticks);
        }
    }
}
