/*
 * Wraps DirectInput game controllers so button changes arrive as events. Joysticks enumerates
 * attached game-control devices once, in its constructor, and builds one Joystick per device, all
 * bound to the handle of a hidden Form. A device whose setup throws is left out of the list. Each
 * Joystick stays idle until Acquire, which takes a snapshot of the button bytes and starts a Forms
 * timer. Each tick calls Poll, which compares fresh button bytes with the snapshot and raises
 * ButtonPressDown or ButtonPressUp for each button that changed.
 */
using Microsoft.DirectX.DirectInput;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Joy
{
	public delegate void ButtonPressCallback( Joystick Joystick, int ID );

	public class Joystick
	{
		private Device    m_joystick;
		private DeviceCaps m_caps;
		private Joysticks m_parent;
		private System.Windows.Forms.Timer m_timer;
		private byte[] m_state;
		private int m_buttoncount;
		private bool m_enabled;
		private IntPtr m_window;

		public event ButtonPressCallback ButtonPressDown;
		public event ButtonPressCallback ButtonPressUp;

		// Ctor
		internal Joystick(Joysticks Parent,DeviceInstance Instance, IntPtr hWnd )
		{
			try {
				m_parent  = Parent;
				m_window = hWnd;

				m_joystick = new Device(Instance.InstanceGuid);
				// NonExclusive plus Background lets the device be read while the window is not in
				// the foreground and while other programs also use it.
				m_joystick.SetCooperativeLevel(hWnd, CooperativeLevelFlags.NonExclusive | CooperativeLevelFlags.Background);
				m_joystick.SetDataFormat(DeviceDataFormat.Joystick);			
				m_caps = m_joystick.Caps;
				m_buttoncount = m_caps.NumberButtons;
				m_enabled =  false;

				m_timer = new System.Windows.Forms.Timer();
				m_timer.Enabled = false;
				m_timer.Interval = 100;
				m_timer.Tick +=new EventHandler(m_timer_Tick);
			}
			catch ( Exception oe ) {
				Trace.WriteLine( "Joystick(): " + oe.Message );
				// Rethrown after tracing so EnumJoysticks can drop this device and keep going.
				throw;
			}
		}

		// Expose device caps
		public int NumberButtons {
			get { return m_caps.NumberButtons; }
		}

		// Pass on the device caps
		public DeviceCaps Caps {
			get {
				return m_joystick.Caps;
			}
		}

		// Device Instance Name
		public string Name {
			get { return m_joystick.DeviceInformation.InstanceName; }
		}
		// DeviceID
		public Guid ID{
			get { return m_joystick.DeviceInformation.InstanceGuid; }
		}

		public int PollInterval {
			get { return m_timer.Interval; }
			set { m_timer.Interval = value; }
		}

		public bool Enabled {
			get { return m_enabled; }
		}

		public JoystickState State {
			get { return m_joystick.CurrentJoystickState; }
		}

		// Override ToString to return the device instance name
		public override string ToString(){
			return Name;		  
		}

		// Start polling with stored interval
		public void Acquire(){
			Acquire(m_timer.Interval);
		}

		// Start polling
		public void Acquire( int PollInterval )
		{
			// A second Acquire while already polling is ignored, so it cannot change the interval;
			// set PollInterval for that.
			if( m_enabled == false ) {
				m_enabled = true;
				m_timer.Interval = PollInterval;
				m_joystick.Acquire();
				// The first snapshot means buttons already held at acquisition are not reported as
				// new presses.
				m_state = m_joystick.CurrentJoystickState.GetButtons();
				m_timer.Enabled = true;
			}
		}

		// Stop polling
		public void Unacquire() {
			if( m_enabled ) { 
				m_enabled =  false;
				m_timer.Enabled = false;
				m_joystick.Unacquire();
			}
		}

		// Poll the device
		public void Poll(){
			try {
				int bc = 0;
				bool stch;
											
				m_joystick.Poll();
				byte [] cs = m_joystick.CurrentJoystickState.GetButtons();

				stch = false;
				// m_buttoncount is taken from the caps at construction, so only that many buttons
				// are compared.
				while( bc < m_buttoncount ) {
					if( m_state[bc] != cs[bc] ) {
						// A byte of 128 or more means pressed. A changed button that was pressed
						// is therefore a release: an old value of 128 and a new value of 0 raise
						// ButtonPressUp(this, bc).
						if( m_state[bc] >= 128 ) {
							if( ButtonPressUp != null ) ButtonPressUp( this, bc );
						}
						else {
							if( ButtonPressDown != null ) ButtonPressDown( this, bc );
						}
						stch = true;
					}
					bc++;
				}
				// The snapshot is replaced only when some button changed.
				if( stch == true ) m_state = cs;
			}
			catch( Exception oe ) {
				// Failures are only traced, and the timer keeps calling Poll on later ticks.
				Trace.WriteLine( "Poll Exception: " + oe.Message );
			}
		}

		private void m_timer_Tick(object sender, EventArgs e)
		{
			Poll(); 
		}

	}


	public class Joysticks 
	{
		private System.Windows.Forms.Form m_form;
		private List<Joystick> m_joysticks;

		public Joysticks()
		{
			// This form is never shown in this code; it supplies the window handle each Joystick
			// binds to.
			m_form = new System.Windows.Forms.Form();
			m_joysticks = new List<Joystick>();
			EnumJoysticks();
		}

		// Access by index
		public Joystick this[int index] 
		{
			get { 
				try {
					return m_joysticks[index];
				}
				catch ( Exception ) {
					// An out-of-range index yields null instead of an exception.
					return null;
				}
			}
		}

		// Get number of joysticks
		public int Count 
		{
			get { return m_joysticks.Count; }
		}

		// Return joystick enumerator
		public List<Joystick>.Enumerator GetEnumerator() 
		{
			return m_joysticks.GetEnumerator();
		}

		/// <summary>
		/// Linear search by instance GUID; returns null when no device matches.
		/// </summary>
		public Joystick FindJoystick( Guid ID )
		{
			foreach( Joystick j in m_joysticks ) {
				if( j.ID == ID ) {
					return j;
				}
			}
			return null;
		}

		// Enumerate Joysticks
		private void EnumJoysticks()
		{
			try {
				DeviceList dl = Manager.GetDevices(DeviceClass.GameControl, EnumDevicesFlags.AttachedOnly);
				foreach( DeviceInstance di in dl ) {
					try {
						Joystick joy = new Joystick( this, di, m_form.Handle );
						m_joysticks.Add(joy);
					}
					catch ( Exception ) {
						// Joystick() has traced why; the device is left out, the others still count
					}
				}
			}
			catch ( Exception oe ) {
				Trace.WriteLine( "EnumJoysticks: " + oe.Message );
			}
		}
	}
}
