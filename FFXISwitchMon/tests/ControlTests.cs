/*
 * xUnit tests that drive the whole program through Harness on its UI thread. Game processes supply
 * game windows, and Pad appends joystick events to a device file. Each test checks fMonitor, its
 * radial menu, its options dialog or the foreground window. Settings are written to the registry
 * before Harness.Monitor(pad, true), so the new monitor starts from them. Private fields and menu
 * items are read by name through reflection, so renaming them breaks these tests.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace FFXISwitchMon.Tests
{
    public class ControlTests
    {
        /// <summary>
        /// SingleOrDefault returns null when no menu is visible and throws if two are open.
        /// </summary>
        static fMenu OpenMenu()
        {
            return Application.OpenForms.OfType<fMenu>().SingleOrDefault(m => !m.IsDisposed && m.Visible);
        }

        [Fact]
        public void ABoundButtonRunsItsCommandAndAnUnboundOneNothing()
        {
            Harness.Run(() =>
            {
                using (new Game("A"))
                using (new Game("B"))
                {
                    // Only ActivateNext is bound, to button 2. Button 7 stays unbound, so tapping
                    // it must change nothing and open no menu.
                    Harness.FreshSettings().SetValue("buttonflipnext", 2);
                    Pad pad = new Pad();
                    fMonitor monitor = Harness.Monitor(pad, true);
                    FFXIWindow before = monitor.CurrentWindow;
                    pad.Tap(7);
                    Assert.Same(before, monitor.CurrentWindow);
                    Assert.Null(OpenMenu());
                    pad.Tap(2);
                    Assert.NotSame(before, monitor.CurrentWindow);
                    // Switching must also bring the new window to the foreground, not just change
                    // CurrentWindow.
                    Assert.Equal(monitor.CurrentWindow.hwnd, WinAPI.GetForegroundWindow());
                }
            });
        }

        [Fact]
        public void RadialMenuOpensSelectsWithTheStickAndRunsOnRelease()
        {
            Harness.Run(() =>
            {
                using (new Game("A"))
                using (new Game("B"))
                {
                    RegistryKey key = Harness.FreshSettings();
                    // menuleft becomes the menu's x and menutop its y, as the Point(140, 120)
                    // check below shows.
                    key.SetValue("menutop", 120);
                    key.SetValue("menuleft", 140);
                    RegistryKey menu = key.CreateSubKey("menu");
                    // The expected texts below show what each entry of this order yields, with
                    // %curset% replaced by the current set name, Default.
                    menu.SetValue("order", "0|2|4");
                    menu.SetValue("action:ToggleZoom", "Big %curset%");
                    Pad pad = new Pad();
                    fMonitor monitor = Harness.Monitor(pad, true);

                    // Stick at rest: the menu just closes.
                    pad.Tap(5);
                    Assert.Null(OpenMenu());

                    // Button 5 is held down: the menu stays open and runs the selected item only
                    // on release.
                    pad.Button(5, true);
                    Assert.True(Harness.Until(() => OpenMenu() != null));
                    fMenu shown = OpenMenu();
                    Assert.Equal(new System.Drawing.Point(140, 120), shown.Location);
                    // Each frame lets its buffer go: two seconds of frames don't grow the process.
                    long memory = System.Diagnostics.Process.GetCurrentProcess().WorkingSet64;
                    Harness.Pump(2000);
                    // Allows the working set to grow by at most 20 << 20 = 20,971,520 bytes.
                    Assert.InRange(System.Diagnostics.Process.GetCurrentProcess().WorkingSet64 - memory, long.MinValue, 20 << 20);
                    // Reads the menu's private item array and each item's MenuText by reflection.
                    Array items = Harness.Field<Array>(shown, "menuitems");
                    Assert.Equal(new[] { "Next", "Big Default", "Next:\n(none)" },
                        items.Cast<object>().Select(i => Harness.Prop<string>(i, "MenuText")));

                    FFXIWindow before = monitor.CurrentWindow;
                    pad.Axis(1, -32767);                                  // stick up: the first item
                    // Until pumps messages, so the menu's timers can read the axis while it waits.
                    // Index 0 is the first item.
                    Assert.True(Harness.Until(() => Harness.Field<int>(shown, "ui_cur_selected") == 0));
                    pad.Button(5, false);
                    Assert.True(Harness.Until(() => OpenMenu() == null));
                    Assert.NotSame(before, monitor.CurrentWindow);
                    // Closing the menu must leave the stored menuleft at 140.
                    Assert.Equal(140, monitor.Config.GetValue<int>("menuleft", 0));
                    // The menu's drawing surface must be disposed once it closes.
                    Assert.True(Harness.Released(Harness.Field<System.Drawing.Graphics>(shown, "gMenu")));
                    // Centres the stick so the next opening starts at rest.
                    pad.Axis(1, 0);

                    // Seven items of 51 degrees leave 54 before the first: up and left, nearer the first than the last, is the first.
                    key.CreateSubKey("menu").SetValue("order", "0|1|2|3|4|0|1");   // the menu closed its key: Mono drops every handle on it
                    pad.Button(5, true);
                    Assert.True(Harness.Until(() => OpenMenu() != null));
                    // Together with -20057 on axis 1, this points up and to the left, about 26.5
                    // degrees from straight up (atan(10000 / 20057)).
                    pad.Axis(0, -10000);
                    pad.Axis(1, -20057);
                    // Looks the menu up again, because each opening shows a new fMenu.
                    Assert.True(Harness.Until(() => Harness.Field<int>(OpenMenu(), "ui_cur_selected") == 0));
                    pad.Button(5, false);
                    Assert.True(Harness.Until(() => OpenMenu() == null));
                    pad.Axis(0, 0);
                    pad.Axis(1, 0);
                }
            });
        }

        [Fact]
        public void OptionsOkAppliesAtOnceAndCancelChangesNothing()
        {
            Harness.Run(() =>
            {
                using (new Game("A"))
                using (new Game("B"))
                {
                    // A second device file, js1, in the same folder gives the monitor a second
                    // joystick, Joysticks[1].
                    Pad first = new Pad();
                    Pad second = new Pad(first.Dir, "js1");
                    fMonitor monitor = Harness.Monitor(first);
                    // Opens two magnifiers and closes the second, so the interval change can be
                    // checked on an open one and a closed one.
                    Harness.Click(monitor, "miMagnifier");
                    fMagnifier mag = monitor.MagManager.ActiveSet.Windows.Values.Single().window;
                    Harness.Click(monitor, "miMagnifier");
                    fMagnifier closed = monitor.MagManager.ActiveSet.Windows.Values.Single(s => s.window != mag).window;
                    Harness.Click(closed, "miCloseMag");

                    // Set up before the click, so its timer finds the options form once the click
                    // shows it.
                    Harness.Answer("fOptions", form =>
                    {
                        ComboBox joysticks = (ComboBox)form.Controls["cJoystick"];
                        // Picks the second joystick, which makes the first one stop driving the
                        // program.
                        joysticks.SelectedIndex = 1;
                        ((NumericUpDown)form.Controls["nButtonActivateNext"]).Value = 4;
                        ((RadioButton)form.Controls["rGatherTimer"]).Checked = true;
                        ((NumericUpDown)form.Controls["nGatherInterval"]).Value = 200;
                        ((NumericUpDown)form.Controls["nMagInterval"]).Value = 60;
                        ((CheckedListBox)form.Controls["clWindows"]).SetItemChecked(0, true);
                        ((Button)form.Controls["bOK"]).PerformClick();
                    });
                    Harness.Click(monitor, "miOptions");

                    // The new interval reaches the open magnifier's timer at once, while the
                    // closed one keeps the default of 30.
                    Assert.Equal(60, Harness.Field<Timer>(mag, "tMain").Interval);
                    Assert.Equal(30, Harness.Field<Timer>(closed, "tMain").Interval);   // a closed magnifier hears no more
                    // Checking item 0 marks WindowList[0] as skipped.
                    Assert.True(monitor.WindowList[0].unallowactivate);
                    Assert.Same(monitor.Joysticks[1], monitor.ActiveJoystick);
                    using (Game c = new Game("C"))
                    {
                        // Timer gathering every 200 ms must find window C without any switch.
                        Assert.True(Harness.Until(() => monitor.WindowList.Any(w => w.hwnd == c.Hwnd)));
                        Assert.Same(monitor.WindowList[1], monitor.CurrentWindow);
                        first.Tap(4);                                     // the former joystick is no longer heard
                        Assert.Same(monitor.WindowList[1], monitor.CurrentWindow);
                        // Button 4 on the chosen joystick now runs ActivateNext and moves to C.
                        second.Tap(4);
                        Assert.Equal(c.Hwnd, WinAPI.GetForegroundWindow());
                        second.Tap(4);                                    // next, skipping window 0
                        Assert.Same(monitor.WindowList[1], monitor.CurrentWindow);
                    }

                    // Changes a value and cancels: neither the timer nor the saved setting may
                    // change.
                    Harness.Answer("fOptions", form =>
                    {
                        ((NumericUpDown)form.Controls["nMagInterval"]).Value = 90;
                        ((Button)form.Controls["bCancel"]).PerformClick();
                    });
                    Harness.Click(monitor, "miOptions");
                    Assert.Equal(60, Harness.Field<Timer>(mag, "tMain").Interval);
                    Assert.Equal(60, monitor.Config.GetValue<int>("maginterval", 30));
                    // The options form the monitor keeps must be disposed once it closes.
                    Assert.True(Harness.Field<fOptions>(monitor, "opt").IsDisposed);

                    // A new monitor on the same registry must read back lastjoy and the new
                    // binding, which shows OK saved them.
                    fMonitor again = Harness.Monitor(first, true);
                    Assert.Equal(monitor.Joysticks[1].ID, again.ActiveJoystick.ID);
                    Assert.Equal(4, again.Config.GetValue<int>("buttonflipnext", -1));
                }
            });
        }
    }
}
