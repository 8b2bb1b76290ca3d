/*
 * Checks window discovery and switching: which top-level windows count as game windows, and the
 * tray menu and default set built at start. It covers next and previous with wrap-around and
 * skipped windows, and the maximize toggle. It also shows how closed and new windows leave and
 * join the list under gather modes 2 and 1. Hwnds lists the monitor's handles, and TopGameWindow
 * finds which listed window is highest in Z order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace FFXISwitchMon.Tests
{
    public class WindowTests
    {
        static IntPtr[] Hwnds(fMonitor monitor)
        {
            return monitor.WindowList.Select(w => w.hwnd).ToArray();
        }

        static IntPtr TopGameWindow(fMonitor monitor)
        {
            IntPtr top = IntPtr.Zero;
            // EnumWindows visits top-level windows from the top of the Z order down; returning
            // false stops at the first listed one.
            WinAPI.EnumWindows((hWnd, l) =>
            {
                if (Hwnds(monitor).Contains(hWnd)) { top = hWnd; return false; }
                return true;
            }, 0);
            // Zero means no listed window was found.
            return top;
        }

        [Fact]
        public void StartBuildsTheTrayAndDefaultSetAndFindsOnlyGameWindows()
        {
            Harness.Run(() =>
            {
                fMonitor empty = Harness.Monitor(new Pad());
                // With no game windows open, the list still holds three entries of class FAKEWND.
                Assert.Equal(new[] { "FAKEWND", "FAKEWND", "FAKEWND" }, empty.WindowList.Select(w => w.classname));

                string impostor = Path.Combine(Path.GetTempPath(), "notagame.exe");
                // The copied executable runs under another file name, so the FFXiClass window it
                // owns is left out because of its process name.
                File.Copy(Path.Combine(Harness.Stubs, "winapi/pol.exe"), impostor, true);
                using (Game a = new Game("A"))
                using (Game b = new Game("B", "FFXIVGAME", "ffxiv.exe"))
                using (new Game("Other class", "SomeClass"))
                using (new Game("Other process", "FFXiClass", impostor))
                {
                    fMonitor monitor = Harness.Monitor(new Pad());
                    // Both lists are sorted by handle value, so only membership is compared: the
                    // FFXIVGAME window of ffxiv.exe joins, and the other two do not.
                    Assert.Equal(new[] { a.Hwnd, b.Hwnd }.OrderBy(h => (long)h), Hwnds(monitor).OrderBy(h => (long)h));
                    Assert.Equal("Default", monitor.MagManager.ActiveSet.Name);
                    ToolStripMenuItem change = Harness.Field<ToolStripMenuItem>(monitor, "miChangeMagSet");
                    Assert.Equal("Default", change.DropDownItems[0].Text);
                    Assert.NotNull(change.DropDownItems[0].Image);
                    // The tray menu holds 13 items; the Default set is first in the change menu
                    // and is marked with an image as active.
                    Assert.Equal(13, Harness.Field<ContextMenuStrip>(monitor, "mTray").Items.Count);
                }
            });
        }

        [Fact]
        public void SwitchNextAndPreviousWrapSkipAndRaise()
        {
            Harness.Run(() =>
            {
                using (Game a = new Game("A"))
                using (Game b = new Game("B"))
                using (Game c = new Game("C"))
                {
                    fMonitor monitor = Harness.Monitor(new Pad());
                    IntPtr[] w = Hwnds(monitor);
                    List<IntPtr> changed = new List<IntPtr>();
                    monitor.WindowChanged += window => changed.Add(window.hwnd);

                    // The start has already switched once: the current window is the second.
                    Assert.Same(monitor.WindowList[1], monitor.CurrentWindow);
                    // From index 1, Next goes to index 2, which becomes both the foreground window
                    // and the top game window.
                    monitor.ExecuteCommand(ActionCommand.ActivateNext);
                    Assert.Equal(w[2], WinAPI.GetForegroundWindow());
                    Assert.Equal(w[2], TopGameWindow(monitor));

                    monitor.WindowList[0].unallowactivate = true;
                    // With index 0 barred, Next from index 2 wraps past it to index 1, and
                    // Previous goes back to 2.
                    monitor.ExecuteCommand(ActionCommand.ActivateNext);
                    Assert.Equal(w[1], WinAPI.GetForegroundWindow());
                    monitor.ExecuteCommand(ActionCommand.ActivatePrev);
                    Assert.Equal(w[2], WinAPI.GetForegroundWindow());
                    Assert.Equal(w[2], TopGameWindow(monitor));
                    // WindowChanged fires once per switch, with the new window.
                    Assert.Equal(new[] { w[2], w[1], w[2] }, changed);

                    // The last two close while the last is current: Previous goes to the one left.
                    monitor.WindowList[0].unallowactivate = false;
                    foreach (Game game in new[] { a, b, c })
                        if (game.Hwnd != w[0]) game.Dispose();
                    // With only w[0] left, Previous must land on it.
                    monitor.ExecuteCommand(ActionCommand.ActivatePrev);
                    Assert.Equal(w[0], WinAPI.GetForegroundWindow());
                }
            });
        }

        [Fact]
        public void ToggleZoomMaximizesThenRestores()
        {
            Harness.Run(() =>
            {
                using (Game a = new Game("A"))
                {
                    fMonitor monitor = Harness.Monitor(new Pad());
                    System.Drawing.Rectangle before = a.Bounds;
                    monitor.ExecuteCommand(ActionCommand.ToggleZoom);
                    Assert.True(WinAPI.IsZoomed(a.Hwnd));
                    // The maximized window fills the primary screen; the second toggle restores
                    // the exact earlier bounds.
                    Assert.Equal(Screen.PrimaryScreen.Bounds, a.Bounds);
                    monitor.ExecuteCommand(ActionCommand.ToggleZoom);
                    Assert.False(WinAPI.IsZoomed(a.Hwnd));
                    Assert.Equal(before, a.Bounds);
                }
            });
        }

        [Fact]
        public void ClosedWindowsLeaveAndNewOnesJoinTheList()
        {
            Harness.Run(() =>
            {
                using (Game a = new Game("A"))
                {
                    fMonitor monitor;
                    using (Game b = new Game("B"))
                    {
                        monitor = Harness.Monitor(new Pad());
                        Assert.Equal(2, monitor.WindowList.Count);
                    }
                    monitor.ExecuteCommand(ActionCommand.ActivateNext);     // gather mode 2: look at each switch
                    // b closed before the switch, so it is gone and only a remains.
                    Assert.Equal(new[] { a.Hwnd }, Hwnds(monitor));

                    using (Game c = new Game("C"))
                    {
                        // miRefresh rescans at once, so c joins without a switch.
                        Harness.Click(monitor, "miRefresh");
                        Assert.Contains(c.Hwnd, Hwnds(monitor));
                    }

                    // gathermode 1 with gatherinterval 200 makes the restarted monitor find d
                    // without any command being run.
                    RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\FFOSwitchMon");
                    key.SetValue("gathermode", 1);
                    key.SetValue("gatherinterval", 200);
                    monitor = Harness.Monitor(new Pad(), true);
                    using (Game d = new Game("D"))
                        Assert.True(Harness.Until(() => Hwnds(monitor).Contains(d.Hwnd)));
                }
            });
        }
    }
}
