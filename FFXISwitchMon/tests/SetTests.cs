/*
 * Exercises magnifier sets: creating one through the input box, switching by menu or CycleSets,
 * and removing one. It also covers saving sets and magnifier states to the registry and restoring
 * them in a new monitor, discarding bad saved states, and saving on exit. NewSet registers the
 * input-box answer before clicking miNewMagSet, because the dialog opens during that click.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FFXISwitchMon.Tests
{
    public class SetTests
    {
        /// <summary>
        /// Returns null when the menu has no entry with that text; the removal check relies on
        /// this.
        /// </summary>
        static ToolStripItem Item(fMonitor monitor, string menu, string set)
        {
            return Harness.Field<ToolStripMenuItem>(monitor, menu).DropDownItems.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == set);
        }

        static void NewSet(fMonitor monitor, string name)
        {
            Harness.Answer("fInputBox", form =>
            {
                form.Controls["tText"].Text = name;
                ((Button)form.Controls["bOK"]).PerformClick();
            });
            Harness.Click(monitor, "miNewMagSet");
        }

        [Fact]
        public void NewChangeCycleAndRemoveSets()
        {
            Harness.Run(() =>
            {
                fMonitor monitor = Harness.Monitor(new Pad());
                Harness.Click(monitor, "miMagnifier");
                MagData first = monitor.MagManager.ActiveSet.Windows.Values.Single();

                NewSet(monitor, "Raid");
                Assert.Equal("Raid", monitor.MagManager.ActiveSet.Name);
                // The Default set's magnifier is hidden while Raid is active but keeps Visible
                // true, so it shows again when Default is chosen. The active set's entry carries
                // an image.
                Assert.False(first.window.Visible);
                Assert.True(first.Visible);
                Assert.Null(Item(monitor, "miChangeMagSet", "Default").Image);
                Assert.NotNull(Item(monitor, "miChangeMagSet", "Raid").Image);

                Item(monitor, "miChangeMagSet", "Default").PerformClick();
                Assert.Equal("Default", monitor.MagManager.ActiveSet.Name);
                Assert.True(first.window.Visible);

                // With two sets, CycleSets alternates between them.
                monitor.ExecuteCommand(ActionCommand.CycleSets);
                Assert.Equal("Raid", monitor.MagManager.ActiveSet.Name);
                monitor.ExecuteCommand(ActionCommand.CycleSets);
                Assert.Equal("Default", monitor.MagManager.ActiveSet.Name);

                Harness.Answer("MessageBoxForm", DialogResult.Yes);
                Item(monitor, "miRemoveMagSet", "Raid").PerformClick();
                Assert.Equal(1, monitor.MagManager.SetCount);
                Assert.Null(Item(monitor, "miChangeMagSet", "Raid"));

                // Removing the last set is refused: an OK box is shown instead, refused() reports
                // that it was answered, and the count stays 1.
                var refused = Harness.Answer("MessageBoxForm", DialogResult.OK);
                Item(monitor, "miRemoveMagSet", "Default").PerformClick();
                Assert.True(refused());
                Assert.Equal(1, monitor.MagManager.SetCount);
            });
        }

        [Fact]
        public void SaveNowWritesSetsAndMagnifiersThatANewStartRestores()
        {
            Harness.Run(() =>
            {
                fMonitor monitor = Harness.Monitor(new Pad());
                Harness.Click(monitor, "miMagnifier");
                NewSet(monitor, "Raid");
                Harness.Click(monitor, "miMagnifier");
                MagData state = monitor.MagManager.ActiveSet.Windows.Values.Single();
                state.window.Left = 650;
                state.window.Top = 120;
                state.Zoom = 75;
                state.OffsetX = 30;
                state.OffsetY = 40;
                Harness.Click(state.window, "miAlwaysOnTop");

                var said = Harness.Answer("MessageBoxForm", DialogResult.OK);
                Harness.Click(monitor, "miSaveNow");
                Assert.True(said());

                // Harness.Monitor with true is how these tests start a second monitor on settings
                // already written.
                fMonitor again = Harness.Monitor(new Pad(), true);
                // Raid is still the active set after the restart, and its magnifier keeps its
                // position, zoom, offsets and always-on-top.
                Assert.Equal(2, again.MagManager.SetCount);
                // Key names come back as the registry keeps them: Mono's registry lowercases them.
                Assert.Equal("Raid", again.MagManager.ActiveSet.Name, true);
                MagData restored = again.MagManager.ActiveSet.Windows.Values.Single();
                Assert.Equal(new[] { 650, 120, 75, 30, 40 }, new[] { restored.Left, restored.Top, restored.Zoom, restored.OffsetX, restored.OffsetY });
                Assert.True(restored.AlwaysOnTop && restored.window.Visible);
                Assert.Equal(new System.Drawing.Point(650, 120), restored.window.Location);
                Assert.Single(again.MagManager.GetSet("Default").Windows);
            });
        }

        [Fact]
        public void StartDiscardsMagnifierStatesTooShortOrNotBytes()
        {
            Harness.Run(() =>
            {
                Microsoft.Win32.RegistryKey set = Harness.FreshSettings().CreateSubKey(@"sets\Default");
                // 32 bytes is too short and a string is not bytes, so both are dropped; the
                // 33-byte value is kept.
                set.SetValue("SHORT", new byte[32]);
                set.SetValue("TEXT", "not a state");
                byte[] state = new byte[33];
                // BitConverter writes 90 as four bytes at offsets 17 to 20.
                System.BitConverter.GetBytes(90).CopyTo(state, 17);      // zoom
                set.SetValue("GOOD", state);
                fMonitor monitor = Harness.Monitor(new Pad(), true);
                Assert.Equal(new[] { "GOOD" }, monitor.MagManager.ActiveSet.Windows.Keys);
                Assert.Equal(90, monitor.MagManager.ActiveSet.Windows["GOOD"].Zoom);
            });
        }

        [Fact]
        public void ExitSavesAndEndsTheMessageLoop()
        {
            Harness.Run(() =>
            {
                fMonitor monitor = Harness.Monitor(new Pad());
                Harness.Click(monitor, "miMagnifier");
                monitor.MagManager.ActiveSet.Windows.Values.Single().window.Left = 640;

                System.Windows.Forms.Timer exit = new System.Windows.Forms.Timer();
                exit.Interval = 50;
                // The timer disposes itself so miExit is clicked once; unless miExit ends the
                // message loop, Application.Run does not return.
                exit.Tick += (s, e) => { exit.Dispose(); Harness.Click(monitor, "miExit"); };
                exit.Start();
                Application.Run();      // the program's message loop, as in Program.Main

                // The restarted monitor sees Left 640, so exit saved the state.
                fMonitor again = Harness.Monitor(new Pad(), true);
                Assert.Equal(640, again.MagManager.ActiveSet.Windows.Values.Single().Left);
            });
        }
    }
}
