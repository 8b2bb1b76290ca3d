/*
 * Checks the joystick layer against a device directory made by Pad. One button press and release
 * arrive as ButtonPressDown then ButtonPressUp, in that order. A device keeps its ID across a
 * second enumeration, and a monitor leaves out a device entry it cannot open.
 */
using System.Collections.Generic;
using Xunit;

namespace FFXISwitchMon.Tests
{
    public class JoystickTests
    {
        [Fact]
        public void APressThenAReleaseRaiseButtonDownThenButtonUp()
        {
            Harness.Run(() =>
            {
            Pad pad = new Pad();
            // The variable is set before Joysticks enumerates, so the list is built from this
            // pad's directory.
            System.Environment.SetEnvironmentVariable("DIRECTINPUT_DEVICE_DIR", pad.Dir);
            Joy.Joystick joystick = new Joy.Joysticks()[0];
            List<string> seen = new List<string>();
            joystick.ButtonPressDown += (j, id) => seen.Add("down " + id);
            joystick.ButtonPressUp += (j, id) => seen.Add("up " + id);
            // Both handlers are attached before Acquire, so the first press cannot be missed.
            joystick.Acquire();

            pad.Button(3, true);
            Assert.True(Harness.Until(() => seen.Count == 1));
            pad.Button(3, false);
            Assert.True(Harness.Until(() => seen.Count == 2));
            Assert.Equal(new[] { "down 3", "up 3" }, seen);
            Assert.Equal(joystick.ID, new Joy.Joysticks()[0].ID);
            joystick.Unacquire();

            // A device that can't be opened is left out, and the program starts with the next one.
            Pad second = new Pad(name: "js1");
            // js0 is a link to a path that does not exist, placed in the same directory as js1.
            System.Diagnostics.Process.Start("ln", "-s /nonexistent " + System.IO.Path.Combine(second.Dir, "js0")).WaitForExit();
            fMonitor monitor = Harness.Monitor(second);
            Assert.Equal(1, monitor.Joysticks.Count);
            Assert.Equal("Joystick js1", monitor.ActiveJoystick.Name);
            });
        }
    }
}
