using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace FFXISwitchMon.Tests
{
    /// <summary>
    /// Runs the program's own parts here: Program's start-up, stand-in game windows, a js_event device file.
    /// </summary>
    static class Harness
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so Stubs is ready for
        /// any Game started afterwards.
        /// </summary>
        public static readonly string Stubs = FindStubs();

        /// <summary>
        /// A control of the program's UI thread, the thread that runs Program.Main and its message loop.
        /// </summary>
        static Control ui;

        /// <summary>
        /// Runs once, so every test shares one running program and one UI thread.
        /// </summary>
        static Harness()
        {
            // The program runs from its own folder (its menu sound is found there).
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Program.Main fills Program's tables, creates its fMonitor (with no joystick) and runs its message loop.
            Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICE_DIR", new Pad().Dir);
            ManualResetEvent running = new ManualResetEvent(false);
            Control control = null;
            Thread main = new Thread(() =>
            {
                // Created on the thread that will run the message loop, so Invoke through it lands
                // on that thread.
                control = new Control();
                control.CreateControl();
                // A Forms timer ticks only once a message loop is running, so running is set only
                // after Main has entered its loop. The timer is disposed on the first tick, so it
                // fires once.
                System.Windows.Forms.Timer started = new System.Windows.Forms.Timer();
                started.Interval = 10;
                started.Tick += (s, e) => { started.Dispose(); running.Set(); };
                started.Start();
                typeof(fMonitor).Assembly.EntryPoint.Invoke(null, null);
            });
            // A background thread lets the test process exit while the message loop is still
            // running.
            main.IsBackground = true;
            // Windows Forms needs a single-threaded apartment.
            main.SetApartmentState(ApartmentState.STA);
            main.Start();
            running.WaitOne();
            ui = control;
        }

        /// <summary>
        /// Run a test on the program's UI thread, where Windows Forms' timers tick.
        /// </summary>
        public static void Run(Action test)
        {
            // Invoke blocks until the test ends and rethrows its exceptions on the calling thread,
            // so failed assertions reach xUnit.
            ui.Invoke(new Action(() =>
            {
                List<Form> before = new List<Form>();
                // The snapshot limits the cleanup to forms this test opened; the program's own
                // monitor stays.
                foreach (Form form in Application.OpenForms) before.Add(form);
                try { test(); }
                finally
                {
                    foreach (fMonitor monitor in monitors) monitor.Dispose();
                    monitors.Clear();
                    List<Form> opened = new List<Form>();
                    // Collected first, because disposing a form changes Application.OpenForms
                    // while it is being enumerated.
                    foreach (Form form in Application.OpenForms) if (!before.Contains(form)) opened.Add(form);
                    foreach (Form form in opened) form.Dispose();
                }
            }));
        }

        static readonly List<fMonitor> monitors = new List<fMonitor>();

        static string FindStubs()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Requires stubs/winapi in the base directory or one of its ancestors.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "winapi")))
                dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, "stubs");
        }

        /// <summary>
        /// A new fMonitor, as Program creates it, on a fresh registry key and a fresh joystick device file.
        /// </summary>
        public static fMonitor Monitor(Pad pad, bool keepRegistry = false)
        {
            if (!keepRegistry)
                FreshSettings();
            // Set before construction, so the new monitor sees this pad's directory.
            Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICE_DIR", pad.Dir);
            fMonitor monitor = new fMonitor();
            monitors.Add(monitor);
            // Gives the new monitor time to run its first timer ticks and a joystick poll.
            Pump(100);
            return monitor;
        }

        /// <summary>
        /// The program's registry key, emptied.
        /// </summary>
        public static RegistryKey FreshSettings()
        {
            // With false, a key that is already missing raises no error.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\FFOSwitchMon", false);
            return Registry.CurrentUser.CreateSubKey(@"SOFTWARE\FFOSwitchMon");
        }

        /// <summary>
        /// Pump the message loop until the condition holds (or the time runs out); returns the condition.
        /// </summary>
        public static bool Until(Func<bool> condition, int ms = 3000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Sleeps 10 ms between pumps. The condition is checked once more after the time runs
            // out, so the result reflects the final state.
            while (!condition() && sw.ElapsedMilliseconds < ms)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return condition();
        }

        public static void Pump(int ms)
        {
            // The condition is never true, so this pumps for the full time.
            Until(() => false, ms);
        }

        /// <summary>
        /// Answer the next modal form of the given type name, as a user would.
        /// </summary>
        public static Func<bool> Answer(string formType, Action<Form> answer)
        {
            bool answered = false;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form.GetType().Name == formType && form.Visible)
                    {
                        // Disposed before answering, so a second tick during answer cannot answer
                        // the form again.
                        timer.Dispose();
                        answered = true;
                        answer(form);
                        return;
                    }
                }
            };
            timer.Start();
            return () => answered;
        }

        public static Func<bool> Answer(string formType, DialogResult result)
        {
            // Setting DialogResult on a modal form closes it.
            return Answer(formType, form => form.DialogResult = result);
        }

        public static T Field<T>(object owner, string name)
        {
            // Only non-public instance fields are found. A wrong name yields null and a
            // NullReferenceException.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Raise a control's event as Windows Forms does, through its protected On... method.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            // Picks the overload whose single parameter has exactly the runtime type of args.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { args.GetType() }, null)
                .Invoke(control, new object[] { args });
        }

        public static T Prop<T>(object owner, string name)
        {
            return (T)owner.GetType().GetProperty(name).GetValue(owner);
        }

        /// <summary>
        /// Whether a Graphics has been disposed: a released one throws on use.
        /// </summary>
        public static bool Released(System.Drawing.Graphics g)
        {
            // DpiX is never negative, so a live Graphics returns false; a disposed one throws
            // ArgumentException.
            try { return g.DpiX < 0; }
            catch (ArgumentException) { return true; }
        }

        public static void Click(object owner, string menuItem)
        {
            Field<ToolStripMenuItem>(owner, menuItem).PerformClick();
        }
    }

    /// <summary>
    /// A stand-in game window (stubs/winapi/pol.exe or ffxiv.exe).
    /// </summary>
    sealed class Game : IDisposable
    {
        public readonly Process Process;
        public IntPtr Hwnd;

        public Game(string title, string cls = "FFXiClass", string exe = "pol.exe")
        {
            // Arguments: the quoted title, then the window class.
            Process = Process.Start(Path.Combine(Path.Combine(Harness.Stubs, "winapi"), exe), "\"" + title + "\" " + cls);
            Harness.Until(() =>
            {
                WinAPI.EnumWindows((hWnd, l) =>
                {
                    uint pid;
                    WinAPI.GetWindowThreadProcessId(hWnd, out pid);
                    // The last visible, non-minimized window of the process is kept.
                    if (pid == Process.Id && !WinAPI.IsIconic(hWnd)) Hwnd = hWnd;
                    return true;
                }, 0);
                return Hwnd != IntPtr.Zero;
            });
        }

        /// <summary>
        /// Hwnd is passed as the X window id.
        /// </summary>
        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11.so.6")]
        static extern int XGetGeometry(IntPtr display, IntPtr window, out IntPtr root, out int x, out int y,
            out uint width, out uint height, out uint border, out uint depth);

        /// <summary>
        /// Opened once for the whole process and never closed.
        /// </summary>
        static readonly IntPtr display = XOpenDisplay(IntPtr.Zero);

        /// <summary>
        /// The window's place and size on the screen.
        /// </summary>
        public System.Drawing.Rectangle Bounds
        {
            get
            {
                IntPtr root; int x, y; uint w, h, border, depth;
                XGetGeometry(display, Hwnd, out root, out x, out y, out w, out h, out border, out depth);
                return new System.Drawing.Rectangle(x, y, (int)w, (int)h);
            }
        }

        public void Dispose()
        {
            // Waits for the exit, so the window is gone before the next test starts.
            if (!Process.HasExited) Process.Kill();
            Process.WaitForExit();
        }
    }

    /// <summary>
    /// A joystick device file, fed with js_event records.
    /// </summary>
    sealed class Pad
    {
        public readonly string Dir;
        readonly string file;

        public Pad(string dir = null, string name = "js0")
        {
            Dir = dir ?? Path.Combine(Path.GetTempPath(), "pad-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            file = Path.Combine(Dir, name);
            // Starts empty; any existing file is truncated.
            File.WriteAllBytes(file, new byte[0]);
        }

        void Event(int type, int number, short value)
        {
            // An 8-byte Linux js_event record: a 4-byte time (0), a 2-byte value, a 1-byte type (1
            // button, 2 axis) and a 1-byte number.
            List<byte> ev = new List<byte>(BitConverter.GetBytes(0u));
            ev.AddRange(BitConverter.GetBytes(value));
            ev.Add((byte)type);
            ev.Add((byte)number);
            // Opened for appending with ReadWrite sharing, so the program can keep the file open
            // for reading.
            using (FileStream fs = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                fs.Write(ev.ToArray(), 0, 8);
        }

        public void Button(int number, bool down) { Event(1, number, (short)(down ? 1 : 0)); }

        public void Axis(int number, short value) { Event(2, number, value); }

        /// <summary>
        /// Press and release a button, giving the joystick's 100 ms poll time to see each.
        /// </summary>
        public void Tap(int number)
        {
            // Each pump of 250 ms exceeds the 100 ms poll, so neither the press nor the release is
            // missed.
            Button(number, true);
            Harness.Pump(250);
            Button(number, false);
            Harness.Pump(250);
        }
    }
}
