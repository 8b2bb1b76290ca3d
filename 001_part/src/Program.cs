/*
 * Entry point: fills two static lookup tables of display text keyed by ActionCommand, constructs
 * fMonitor and runs the Windows Forms message loop with no main form.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System;

namespace FFXISwitchMon
{
    public class FFXIWindow
    {
        public IntPtr hwnd;
        public string classname;
        public bool dirty;
        public bool unallowactivate;
    }

    static class Program
    {
        public static Dictionary<ActionCommand, string> ActionDescription;
        public static Dictionary<ActionCommand, string> DefaultMenuTitles;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ActionDescription = new Dictionary<ActionCommand, string>();

            ActionDescription[ActionCommand.ActivateNext] = "Switch Next";
            ActionDescription[ActionCommand.ActivatePrev] = "Switch Previous";
            ActionDescription[ActionCommand.ToggleZoom] = "Toggle Maximize/Normal";
            ActionDescription[ActionCommand.ToggleMagnifiers] = "Toggle Magnifiers";
            ActionDescription[ActionCommand.CycleSets] = "Cycle Magnifier Set";
            ActionDescription[ActionCommand.OpenMenu] = "Toggle Menu";

            DefaultMenuTitles = new Dictionary<ActionCommand, string>();
            DefaultMenuTitles[ActionCommand.ActivateNext] = "Next";
            DefaultMenuTitles[ActionCommand.ActivatePrev] = "Previous";
            DefaultMenuTitles[ActionCommand.ToggleZoom] = "Zoom";
            // Menu titles may hold placeholder tokens such as %magstate% and line breaks; OpenMenu
            // has a description but no default title.
            DefaultMenuTitles[ActionCommand.ToggleMagnifiers] = "%magstate%\n%curset%";
            DefaultMenuTitles[ActionCommand.CycleSets] = "Next:\n%nextset%";

            // The monitor is not stored here, and Application.Run without a form keeps the process
            // running until the message loop is told to exit.
            new fMonitor();
            Application.Run();
        }

    }
}
