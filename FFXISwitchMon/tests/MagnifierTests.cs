/*
 * Drives magnifier windows through the monitor's menus and commands, and through mouse handlers
 * raised directly on the form. Results are read back from the MagData states of the active set.
 * Each test runs inside Harness.Run and starts its own monitor. The tests cover drawing of the
 * target, release of Graphics objects, source switching and locking, showing and hiding all
 * magnifiers, and zoom, pan, move, border and lock handling. They also cover deleting a magnifier
 * along with its saved registry value.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FFXISwitchMon.Tests
{
    public class MagnifierTests
    {
        /// <summary>
        /// Index 0 is used only where the active set holds one magnifier; elsewhere Assert.All
        /// checks every state.
        /// </summary>
        static MagData[] States(fMonitor monitor)
        {
            return monitor.MagManager.ActiveSet.Windows.Values.ToArray();
        }

        /// <summary>
        /// Copies one screen pixel into a 1x1 bitmap, so the colour is what is actually displayed
        /// at p, whatever window lies on top.
        /// </summary>
        static Color ScreenPixel(Point p)
        {
            using (Bitmap bmp = new Bitmap(1, 1))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                    g.CopyFromScreen(p, Point.Empty, new Size(1, 1));
                return bmp.GetPixel(0, 0);
            }
        }

        /// <summary>
        /// The click count is fixed at 1; delta is the wheel amount, 120 per notch in WinForms.
        /// </summary>
        static MouseEventArgs Mouse(MouseButtons button, int x, int y, int delta = 0)
        {
            return new MouseEventArgs(button, 1, x, y, delta);
        }

        [Fact]
        public void NewMagnifierShowsTheCurrentGameWindowAndFollowsSwitches()
        {
            Harness.Run(() =>
            {
                using (new Game("A"))
                using (new Game("B"))
                {
                    fMonitor monitor = Harness.Monitor(new Pad());
                    Harness.Click(monitor, "miMagnifier");
                    fMagnifier mag = States(monitor)[0].window;
                    Assert.True(mag.Visible);
                    // Moving the form to 700,100 and pumping messages gives it time to draw before
                    // the pixel is sampled.
                    mag.Left = 700;
                    mag.Top = 100;
                    Harness.Pump(300);
                    // The game stand-in's background (0.125, 0.25, 0.5), not the magnifier's own SlateGray.
                    Color c = ScreenPixel(mag.PointToScreen(new Point(mag.ClientSize.Width / 2, mag.ClientSize.Height / 2)));
                    // Each channel must be within 2 of 32, 64 and 128, which are 0.125, 0.25 and
                    // 0.5 of 256.
                    Assert.True(Math.Abs(c.R - 32) < 3 && Math.Abs(c.G - 64) < 3 && Math.Abs(c.B - 128) < 3, c.ToString());

                    // Each frame lets its buffer go: two seconds of frames don't grow the process.
                    mag.Size = new Size(600, 500);
                    long before = Process.GetCurrentProcess().WorkingSet64;
                    Harness.Pump(2000);
                    // 20 << 20 is 20 MiB; working-set growth over two seconds of 600x500 frames
                    // must stay below that.
                    Assert.InRange(Process.GetCurrentProcess().WorkingSet64 - before, long.MinValue, 20 << 20);

                    Assert.Equal(monitor.CurrentWindow.hwnd, Harness.Field<IntPtr>(mag, "hWndTarget"));
                    Graphics first = Harness.Field<Graphics>(mag, "gSource");
                    monitor.ExecuteCommand(ActionCommand.ActivateNext);
                    Assert.Equal(monitor.CurrentWindow.hwnd, Harness.Field<IntPtr>(mag, "hWndTarget"));
                    Assert.True(Harness.Released(first));                 // the former source's Graphics is let go
                    Harness.Click(mag, "miLockSource");
                    IntPtr locked = monitor.CurrentWindow.hwnd;
                    monitor.ExecuteCommand(ActionCommand.ActivateNext);
                    // After miLockSource, ActivateNext still changes CurrentWindow, but the
                    // magnifier keeps the handle it had when locked.
                    Assert.Equal(locked, Harness.Field<IntPtr>(mag, "hWndTarget"));

                    // A hidden magnifier is shown again before a new one is made.
                    Harness.Click(mag, "miCloseMag");
                    Assert.False(States(monitor)[0].Visible);
                    // Closing hides the magnifier rather than removing it, and releases its own
                    // drawing Graphics.
                    Assert.True(Harness.Released(Harness.Field<Graphics>(mag, "gMagnifier")));
                    Harness.Click(monitor, "miMagnifier");
                    Assert.Single(States(monitor));
                    Assert.True(States(monitor)[0].Visible);
                    // With the first one visible again, a second click creates another magnifier,
                    // giving two states.
                    Harness.Click(monitor, "miMagnifier");
                    Assert.Equal(2, States(monitor).Length);
                }
            });
        }

        [Fact]
        public void ShowAllHideAllAndToggleMagnifiers()
        {
            Harness.Run(() =>
            {
                fMonitor monitor = Harness.Monitor(new Pad());
                Harness.Click(monitor, "miMagnifier");
                Harness.Click(monitor, "miMagnifier");
                Harness.Click(monitor, "miMagnifierCloseAll");
                // The stored Visible flag and the form's Visible must agree, both after close-all
                // and after open-all.
                Assert.All(States(monitor), s => Assert.False(s.Visible || s.window.Visible));
                Harness.Click(monitor, "miMagnifierOpenAll");
                Assert.All(States(monitor), s => Assert.True(s.Visible && s.window.Visible));
                // With any magnifier open, ToggleMagnifiers hides all of them; the next toggle
                // shows them all again.
                monitor.ExecuteCommand(ActionCommand.ToggleMagnifiers);
                Assert.False(monitor.MagManager.AnyOpen());
                Assert.All(States(monitor), s => Assert.False(s.Visible));
                monitor.ExecuteCommand(ActionCommand.ToggleMagnifiers);
                Assert.All(States(monitor), s => Assert.True(s.Visible && s.window.Visible));
            });
        }

        [Fact]
        public void MouseZoomsPansMovesAndSwitchesBorderUnlessLocked()
        {
            Harness.Run(() =>
            {
                fMonitor monitor = Harness.Monitor(new Pad());
                Harness.Click(monitor, "miMagnifier");
                MagData state = States(monitor)[0];
                fMagnifier mag = state.window;

                // Two notches up (delta 240) take the zoom to 52; sixty notches down then stop at
                // 1, so the zoom has a floor of 1.
                Harness.Raise(mag, "OnMouseWheel", Mouse(MouseButtons.None, 5, 5, 240));
                Assert.Equal(52, state.Zoom);
                Harness.Raise(mag, "OnMouseWheel", Mouse(MouseButtons.None, 5, 5, -120 * 60));
                Assert.Equal(1, state.Zoom);

                Harness.Raise(mag, "OnMouseDown", Mouse(MouseButtons.Left, 10, 10));
                Harness.Raise(mag, "OnMouseMove", Mouse(MouseButtons.Left, 30, 25));
                Harness.Raise(mag, "OnMouseUp", Mouse(MouseButtons.Left, 30, 25));
                // A left drag from (10,10) to (30,25) pans by the pointer's travel, giving offset
                // (20,15).
                Assert.Equal(new[] { 20, 15 }, new[] { state.OffsetX, state.OffsetY });

                // The right-button drag moves the form by the cursor's screen travel, so the real
                // cursor is moved by (40,30) as well as the event coordinates.
                Cursor.Position = mag.PointToScreen(new Point(10, 10));
                Harness.Raise(mag, "OnMouseDown", Mouse(MouseButtons.Right, 10, 10));
                Point from = mag.Location;
                Cursor.Position = new Point(Cursor.Position.X + 40, Cursor.Position.Y + 30);
                Harness.Raise(mag, "OnMouseMove", Mouse(MouseButtons.Right, 50, 40));
                Harness.Raise(mag, "OnMouseUp", Mouse(MouseButtons.Right, 50, 40));
                Assert.Equal(new Point(from.X + 40, from.Y + 30), mag.Location);
                // The state's Left and Top follow the form after the move.
                Assert.Equal(new[] { mag.Left, mag.Top }, new[] { state.Left, state.Top });

                // Double-click toggles the border off and back on, and BorderLess mirrors it.
                Harness.Raise(mag, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal(FormBorderStyle.None, mag.FormBorderStyle);
                Assert.True(state.BorderLess);
                Harness.Raise(mag, "OnDoubleClick", EventArgs.Empty);
                Assert.False(state.BorderLess);

                Harness.Click(mag, "miAlwaysOnTop");
                Assert.True(mag.TopMost && state.AlwaysOnTop);

                // Once locked, wheel, left drag and double-click must all leave zoom 1, offset
                // (20,15) and the border unchanged.
                Harness.Click(mag, "miPanMode");       // Lock Window
                Assert.False(state.Unlocked);
                Harness.Raise(mag, "OnMouseWheel", Mouse(MouseButtons.None, 5, 5, 240));
                Harness.Raise(mag, "OnMouseDown", Mouse(MouseButtons.Left, 10, 10));
                Harness.Raise(mag, "OnMouseMove", Mouse(MouseButtons.Left, 50, 50));
                Harness.Raise(mag, "OnMouseUp", Mouse(MouseButtons.Left, 50, 50));
                Harness.Raise(mag, "OnDoubleClick", EventArgs.Empty);
                Assert.Equal(new[] { 1, 20, 15 }, new[] { state.Zoom, state.OffsetX, state.OffsetY });
                Assert.False(state.BorderLess);
            });
        }

        [Fact]
        public void HideAndRemoveWindowState()
        {
            Harness.Run(() =>
            {
                fMonitor monitor = Harness.Monitor(new Pad());
                Harness.Click(monitor, "miMagnifier");
                MagData state = States(monitor)[0];
                string id = monitor.MagManager.ActiveSet.Windows.Keys.First();
                Harness.Click(state.window, "miCloseMag");
                Assert.False(state.Visible || state.window.Visible);

                Harness.Click(monitor, "miMagnifier");
                // Save writes the state first, so the registry value checked at the end exists
                // before the deletion.
                monitor.MagManager.Save();
                // Answer sets the reply for the next MessageBoxForm, so it is registered before
                // the click that opens it: No keeps the magnifier, Yes deletes it.
                Harness.Answer("MessageBoxForm", DialogResult.No);
                Harness.Click(state.window, "miKillMag");
                Assert.Single(States(monitor));
                Harness.Answer("MessageBoxForm", DialogResult.Yes);
                Harness.Click(state.window, "miKillMag");
                Assert.Empty(States(monitor));
                Assert.True(state.window.IsDisposed || !state.window.Visible);
                // Deleting also removes the magnifier's value, named by its id, under
                // sets\Default.
                Assert.Null(monitor.Config.OpenSubKey("sets").OpenSubKey("Default")[id]);
            });
        }
    }
}
