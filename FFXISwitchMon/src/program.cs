/*
 * Entry point. It fills two static tables that map each ActionCommand to a description and a
 * default menu title, and writes trace banners. It then builds an fMonitor without keeping a
 * reference and starts a message loop with no main form, which keeps running until the application
 * is told to exit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace FFXISwitchMon
{
    public enum ActionCommand
    {
        ActivateNext = 0,
        ActivatePrev = 1,
        ToggleZoom = 2,
        ToggleMagnifiers = 3,
        CycleSets = 4,
        /// <summary>
        /// OpenMenu has no explicit value and so takes 5, one after CycleSets.
        /// </summary>
        OpenMenu
    }

    static class Program
    {
        public static Dictionary<ActionCommand, String> ActionDescription;
        public static Dictionary<ActionCommand, String> DefaultMenuTitles;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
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
            // OpenMenu receives a description but no entry in this table.
            DefaultMenuTitles = new Dictionary<ActionCommand, String>();
            DefaultMenuTitles[ActionCommand.ActivateNext] = "Next";
            DefaultMenuTitles[ActionCommand.ActivatePrev] = "Previous";
            DefaultMenuTitles[ActionCommand.ToggleZoom] = "Zoom";
            DefaultMenuTitles[ActionCommand.ToggleMagnifiers] = "%magstate%\n%curset%";
            DefaultMenuTitles[ActionCommand.CycleSets] = "Next:\n%nextset%";

            System.Diagnostics.Trace.WriteLine( "----------------------------\nDebug Mode Enabled.\n----------------------------" );

            System.Diagnostics.Trace.WriteLine( "WARNING: Fake game window generation ENABLED!" );
            new fMonitor();

            Application.Run();
        }
    }
}
