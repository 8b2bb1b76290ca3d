// Stand-in for Managed DirectX's Microsoft.DirectX.DirectInput (Windows only, served by no registry).
// It reads Linux's joystick interface: the js* files of /dev/input, or of the folder named by
// DIRECTINPUT_DEVICE_DIR, as 8-byte js_event records. On Windows the real assembly takes its place.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Microsoft.DirectX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }

    public enum EnumDevicesFlags { AttachedOnly = 1 }

    [Flags]
    public enum CooperativeLevelFlags { Exclusive = 1, NonExclusive = 2, Foreground = 4, Background = 8 }

    public enum DeviceDataFormat { Joystick }

    public struct DeviceInstance
    {
        public Guid InstanceGuid;
        public string InstanceName;
    }

    public class DeviceList : List<DeviceInstance> { }

    public struct DeviceCaps
    {
        public int NumberButtons;
    }

    public struct JoystickState
    {
        internal int[] axes;
        internal byte[] buttons;

        public int X { get { return axes[0]; } }
        public int Y { get { return axes[1]; } }

        public byte[] GetButtons() { return (byte[])buttons.Clone(); }
    }

    public static class Manager
    {
        internal static readonly Dictionary<Guid, string> Paths = new Dictionary<Guid, string>();

        /// <summary>
        /// Both arguments are ignored in this stub, so every js* file in the folder is listed
        /// whatever class or flags are passed, unlike DirectInput, which filters the devices it
        /// enumerates by class and flags.
        /// </summary>
        public static DeviceList GetDevices(DeviceClass deviceClass, EnumDevicesFlags flags)
        {
            string dir = Environment.GetEnvironmentVariable("DIRECTINPUT_DEVICE_DIR") ?? "/dev/input";
            DeviceList list = new DeviceList();
            if (!Directory.Exists(dir)) return list;
            string[] files = Directory.GetFiles(dir, "js*");
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string path in files)
            {
                DeviceInstance di = new DeviceInstance();
                // The same path always gives the same instance GUID.
                using (MD5 md5 = MD5.Create())
                    di.InstanceGuid = new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(path)));
                di.InstanceName = "Joystick " + Path.GetFileName(path);
                lock (Paths) Paths[di.InstanceGuid] = path;
                list.Add(di);
            }
            return list;
        }
    }

    public class Device
    {
        private const int ButtonCount = 32;   // DIJOYSTATE's count of buttons
        private const int AxisRest = 32767;

        private readonly DeviceInstance m_instance;
        private readonly int[] m_axes = new int[8];
        private readonly byte[] m_buttons = new byte[ButtonCount];

        public Device(Guid instanceGuid)
        {
            string path;
            lock (Manager.Paths)
                if (!Manager.Paths.TryGetValue(instanceGuid, out path))
                    throw new ArgumentException("No such device: " + instanceGuid);
            m_instance.InstanceGuid = instanceGuid;
            m_instance.InstanceName = "Joystick " + Path.GetFileName(path);
            for (int i = 0; i < m_axes.Length; i++) m_axes[i] = AxisRest;

            FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            Thread reader = new Thread(() => Read(stream));
            reader.IsBackground = true;
            reader.Start();
        }

        // Reads js_event records: u32 time, s16 value, u8 type (1 button, 2 axis, 0x80 init), u8 number.
        private void Read(FileStream stream)
        {
            byte[] ev = new byte[8];
            int have = 0;
            while (true)
            {
                int n = stream.Read(ev, have, 8 - have);
                if (n <= 0) { Thread.Sleep(5); continue; }
                have += n;
                if (have < 8) continue;
                have = 0;
                short value = BitConverter.ToInt16(ev, 4);
                int type = ev[6] & ~0x80;
                int number = ev[7];
                lock (m_buttons)
                {
                    if (type == 1 && number < ButtonCount)
                        m_buttons[number] = (byte)(value != 0 ? 0x80 : 0);
                    else if (type == 2 && number < m_axes.Length)
                        m_axes[number] = Math.Max(0, value + AxisRest);
                }
            }
        }

        /// <summary>
        /// Does nothing in this stub, while DirectInput sets how the device is shared with other
        /// applications, bound to the given window.
        /// </summary>
        public void SetCooperativeLevel(IntPtr hWnd, CooperativeLevelFlags flags) { }

        public void SetDataFormat(DeviceDataFormat format) { }

        public DeviceCaps Caps
        {
            // A fixed 32 in this stub, whatever the joystick has, where DirectInput reports the
            // device's own count of buttons.
            get { DeviceCaps caps = new DeviceCaps(); caps.NumberButtons = ButtonCount; return caps; }
        }

        public DeviceInstance DeviceInformation { get { return m_instance; } }

        // The reader runs from the moment the device is opened; acquiring and polling have nothing left to do.
        public void Acquire() { }

        public void Unacquire() { }

        public void Poll() { }

        public JoystickState CurrentJoystickState
        {
            get
            {
                JoystickState state = new JoystickState();
                lock (m_buttons)
                {
                    state.axes = (int[])m_axes.Clone();
                    state.buttons = (byte[])m_buttons.Clone();
                }
                return state;
            }
        }
    }
}
