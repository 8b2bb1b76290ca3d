/*
 * Shows a live, zoomed copy of part of another window in a tool window that can have a border or
 * be borderless. A timer started on Load, Paint events and mouse panning or zooming all call
 * DrawFrame. DrawFrame StretchBlts a region of the source window's device context into an
 * off-screen buffer and renders it onto the form. The MagData object holds the state the handlers
 * keep writing back: position, size, zoom, pan offset, lock and border flags. The source follows
 * the parent's WindowChanged event unless Lock Source is checked, and falls back to the desktop
 * window when capture throws ArgumentException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace FFXISwitchMon
{
	public partial class fMagnifier : Form
	{
		private fMonitor	  m_parent;
		private MagData		  m_state;
		private int			  dragorginx;
		private int			  dragorginy;
		private int			  dragoffsetx;
		private int			  dragoffsety;
		private bool		  m_dragmode = false;
		private Timer		  tMain;
		private System.IntPtr hWndTarget;
		private Graphics	  gMagnifier;
		private Graphics	  gSource;
		private BufferedGraphicsContext buffermgr;
		private Size		  clientborder;
		private bool		  m_cancelmenu = false;
		private bool		  m_locksource = false;

		public fMagnifier( fMonitor parent, MagData statedata, IntPtr InitialHwnd )
		{
			InitializeComponent();
			m_parent = parent;
			m_state = statedata;
			// Measured while the designer border is still on. When borderless, the stored width
			// and height have this added back. Example: a bordered form 300 wide with a client
			// area 292 wide gives 8, so a borderless form 292 wide stores 300.
			clientborder = new Size( Bounds.Width - ClientRectangle.Width, Bounds.Height - ClientRectangle.Height );

			// Init Drawing Parameters
			buffermgr = new BufferedGraphicsContext();
			gMagnifier = Graphics.FromHwnd( Handle );
			SetSource( InitialHwnd );

			// Setup state options
			TopMost = statedata.AlwaysOnTop;
			miAlwaysOnTop.Checked = statedata.AlwaysOnTop;

			// Setup State
			if( statedata.Left >= 0  ) Left = statedata.Left;
			if( statedata.Top >= 0 ) Top = statedata.Top;

			if( statedata.Width >= 0 ) Width = statedata.Width;
			if( statedata.Height >= 0 ) Height = statedata.Height;

			SetBorderMode( !m_state.BorderLess );
			miPanMode.Checked = !statedata.Unlocked;

			dragoffsetx = 0;
			dragoffsety = 0;

			Move += new EventHandler( fMagnifier_Move );
			Resize += new EventHandler( fMagnifier_Resize );
			MouseDown += new MouseEventHandler( fMagnifier_MouseDown );
			MouseUp += new MouseEventHandler( fMagnifier_MouseUp );
			MouseMove += new MouseEventHandler( fMagnifier_MouseMove );
			MouseWheel += new MouseEventHandler( fMagnifier_MouseWheel );
			DoubleClick += new EventHandler( fMagnifier_DoubleClick );
			Paint += new PaintEventHandler( fMagnifier_Paint );
			FormClosed += new FormClosedEventHandler( fMagnifier_FormClosed );
			FormClosing += new FormClosingEventHandler( fMagnifier_FormClosing );

			mOptions.Opening += new CancelEventHandler( mOptions_Opening );

			// OptionsUpdated is hooked here but WindowChanged only on Load; both are unhooked in
			// FormClosed.
			m_parent.OptionsUpdated += new genericevent( m_parent_OptionsUpdated );
			
			tMain = new Timer();
			// Frame period in milliseconds, read from config with 30 as the default and re-read on
			// OptionsUpdated.
			tMain.Interval = m_parent.Config.GetValue<int>( "maginterval", 30 );
			tMain.Tick += new EventHandler( tMain_Tick );
			tMain.Enabled = false;

		}

		private void m_parent_OptionsUpdated()
		{
			tMain.Interval = m_parent.Config.GetValue<int>( "maginterval", 30 );
		}

		private void m_parent_WindowChanged( FFXIWindow window )
		{
			SetSource( window.hwnd );
		}

		#region Easy Form Drawing Stuff
		/// <summary>
		/// DrawFrame fills the whole client area itself, so skipping the background avoids a flash
		/// of background color between frames.
		/// </summary>
		protected override void OnPaintBackground( PaintEventArgs e )
		{
			// Dummy out background painting to prevent flickering
		}

		private void fMagnifier_Paint( object sender, PaintEventArgs e )
		{
			DrawFrame();
		}
		#endregion

		#region State Update Functions
		private void fMagnifier_Resize( object sender, EventArgs e )
		{
			if( FormBorderStyle == FormBorderStyle.None ) {
				m_state.Width = this.Width + clientborder.Width;
				m_state.Height = this.Height + clientborder.Height;
			}
			else {
				m_state.Width = this.Width;
				m_state.Height = this.Height;
			}
		}

		private void fMagnifier_Move( object sender, EventArgs e )
		{
			m_state.Left = this.Left;
			m_state.Top = this.Top;
		}
		#endregion

		#region Form State Tracking Functions
		private void fMagnifier_Load( object sender, EventArgs e )
		{
			m_parent.WindowChanged += new windowevent( m_parent_WindowChanged );
			tMain.Enabled = true;
		}

		private void fMagnifier_FormClosing( object sender, FormClosingEventArgs e )
		{
			// Closing records the window as hidden in the state and stops and disposes the frame
			// timer.
			m_state.Visible = false;
			tMain.Enabled = false;
			tMain.Dispose();
		}

		private void fMagnifier_FormClosed( object sender, FormClosedEventArgs e )
		{
			m_parent.WindowChanged -= new windowevent( m_parent_WindowChanged );
			m_parent.OptionsUpdated -= new genericevent( m_parent_OptionsUpdated );
			gMagnifier.Dispose();
			if( gSource != null ) gSource.Dispose();
			buffermgr.Dispose();
		}
		#endregion

		#region Form Timers and Proc Hacks
		private void tMain_Tick( object sender, EventArgs e )
		{
			DrawFrame();
		}

		protected override void WndProc( ref Message m )
		{
			// While locked, system move and size commands and every non-client left click are
			// swallowed, so the title bar and border can't move or resize the form.
			if( !m_state.Unlocked ) {
				if( m.Msg == WinAPI.WM_SYSCOMMAND && m.WParam.ToInt32() == WinAPI.SC_MOVE ) return;
				if( m.Msg == WinAPI.WM_SYSCOMMAND && m.WParam.ToInt32() == WinAPI.SC_SIZE ) return;
				if( m.Msg == WinAPI.WM_NCLBUTTONDOWN ) return;
			}

			base.WndProc( ref m );
		}
		#endregion

		#region Zoom Panning Mouse Handling
		private void fMagnifier_MouseDown( object sender, MouseEventArgs e )
		{
			if( m_state.Unlocked ) {
				switch( e.Button ) {
					case MouseButtons.Left:
						dragorginx = e.X;
						dragorginy = e.Y;
						break;
					// The right-button origin is the cursor's offset from the window's outer
					// corner. With a border, RectangleToClient(Bounds) gives a negative X and Y,
					// and subtracting them adds the border width.
					case MouseButtons.Right:
						Point offset = new Point( 0, 0 );
						if( FormBorderStyle != FormBorderStyle.None ) {
							Rectangle border = RectangleToClient( Bounds );
							offset.X = border.X;
							offset.Y = border.Y;
						}
						dragorginx = e.X - offset.X;
						dragorginy = e.Y - offset.Y;
						break;
				}
			}
			// Drag mode is set for any button even when locked; MouseMove also checks Unlocked
			// before acting.
			m_cancelmenu = false;
			m_dragmode = true;
		}

		private void fMagnifier_MouseUp( object sender, MouseEventArgs e )
		{
			if( m_state.Unlocked ) {
				switch( e.Button ) {
					case MouseButtons.Left:
						// The pan offset is committed only on release. During a drag, dragoffset
						// is added on top of it without being stored.
						m_state.OffsetX = m_state.OffsetX + dragoffsetx;
						m_state.OffsetY = m_state.OffsetY + dragoffsety;
						dragoffsetx = 0;
						dragoffsety = 0;
						break;
				}
			}
			m_dragmode = false;
		}

		private void fMagnifier_MouseMove( object sender, MouseEventArgs e )
		{
			if( m_dragmode && m_state.Unlocked ) {
				switch( e.Button ) {
					case MouseButtons.Left:
						// The cursor movement in form pixels is added unscaled to the source
						// origin that DrawFrame captures from.
						dragoffsetx = e.X - dragorginx;
						dragoffsety = e.Y - dragorginy;
						DrawFrame();
						break;
					case MouseButtons.Right:
						int newx = Cursor.Position.X - dragorginx;
						int newy = Cursor.Position.Y - dragorginy;
						if( newx != Left || newy != Top ) {
							// An actual right-drag sets this flag so the context menu that would
							// open on release is cancelled in mOptions_Opening.
							m_cancelmenu = true;
							Left = newx;
							Top = newy;
						}
						break;
				}
			}
		}

		private void fMagnifier_MouseWheel( object sender, MouseEventArgs e )
		{
			if( m_state.Unlocked ) {
				bool isup = e.Delta > 0;
				// One wheel notch is 120 units. A Delta of -240 gives mult 2, so Zoom drops by 2
				// and is floored at 1; scrolling up has no limit here.
				int mult = System.Math.Abs( e.Delta ) / 120;

				if( isup ) {
					m_state.Zoom = m_state.Zoom + mult;
				}
				else {
					m_state.Zoom = m_state.Zoom - mult;
					if( m_state.Zoom <= 0 ) m_state.Zoom = 1;
				}

				DrawFrame();
			}
		}

		private void fMagnifier_DoubleClick( object sender, EventArgs e )
		{
			if( m_state.Unlocked ) {
				// Passes true when the form is currently borderless, so each double-click toggles
				// the border.
				SetBorderMode( FormBorderStyle == FormBorderStyle.None );
			}
		}
		#endregion

		private void miAlwaysOnTop_Click( object sender, EventArgs e )
		{
			if( sender is ToolStripMenuItem ) {
				ToolStripMenuItem mi = (ToolStripMenuItem)sender;
				TopMost = mi.Checked;
				m_state.AlwaysOnTop = mi.Checked;
			}
		}

		private void miKillMag_Click( object sender, EventArgs e )
		{
			if( MessageBox.Show( "This action will permanently remove the state information for this magnification window.\n\n Do you really wish to do this?",
						"Confirm Action", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 ) == DialogResult.Yes ) {
				m_state.KillWindow();
			}
		}

		private void miLockSource_Click( object sender, EventArgs e )
		{
			if( sender is ToolStripMenuItem ) {
				ToolStripMenuItem mi = (ToolStripMenuItem)sender;
				m_locksource = mi.Checked;
				// m_locksource must already be cleared at this point, because SetSource ignores
				// every call while the source is locked.
				if( !mi.Checked && m_parent.CurrentWindow != null ) {
					SetSource( m_parent.CurrentWindow.hwnd );
				}
			}
		}

		private void miPanMode_Click( object sender, EventArgs e )
		{
			if( sender is ToolStripMenuItem ) {
				ToolStripMenuItem mi = (ToolStripMenuItem)sender;
				// A checked Lock Window item means locked, so Unlocked stores the inverse.
				m_state.Unlocked = !mi.Checked;
			}
		}

		private void miCloseMag_Click( object sender, EventArgs e )
		{
			Close();
		}

		private void mOptions_Opening( object sender, CancelEventArgs e )
		{
			if( m_cancelmenu ) {
				e.Cancel = true;
				m_cancelmenu = false;
			}
		}

		#region Internal Helpers
		/// <summary>
		/// Keeps the stored size as the bordered outer size in both modes.
		/// </summary>
		private void SetBorderMode( bool border )
		{
			m_state.BorderLess = !border;
			if( border ) {
				FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
				m_state.Width = this.Width;
				m_state.Height = this.Height;
			}
			else {
				FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
				m_state.Width = this.Width + clientborder.Width;
				m_state.Height = this.Height + clientborder.Height;
			}
		}

		private void DrawFrame()
		{
			if( !IsDisposed ) {
				try {
					Rectangle srect = RectangleToScreen( ClientRectangle );

					// Zoom is the percentage of the client size taken from the source. With a
					// client area 200 wide and Zoom 50, 100 source pixels stretch to 200, which is
					// a twofold magnification; Zoom 100 gives 1:1.
					int captwidth = srect.Width * m_state.Zoom / 100;
					int captheight = srect.Height * m_state.Zoom / 100;

					// A fresh buffer is allocated for every frame and disposed after rendering.
					BufferedGraphics grafx = buffermgr.Allocate( gMagnifier, ClientRectangle );
					grafx.Graphics.FillRectangle( Brushes.SlateGray, ClientRectangle );

					try {
						if( gSource != null ) {
							WinAPI.StretchBlt(grafx.Graphics.GetHdc(),
										0, 0, srect.Width, srect.Height,
										gSource.GetHdc(),
										m_state.OffsetX + dragoffsetx,
										m_state.OffsetY + dragoffsety,
										captwidth, captheight,
										WinAPI.RasterOperation.SRCCOPY);

							grafx.Graphics.ReleaseHdc();
							gSource.ReleaseHdc();

							// While dragging, the capture rectangle is drawn in blue on the source
							// window itself.
							if( m_dragmode ) {
								Rectangle cap = new Rectangle( m_state.OffsetX + dragoffsetx, m_state.OffsetY + dragoffsety,
																captwidth, captheight );
								gSource.DrawRectangle( Pens.Blue, cap );
							}
						}
					}
					catch( ArgumentException ae ) {
						// An ArgumentException is treated as the source being gone. If Lock Source
						// is on, SetSource does nothing, gSource stays null and later frames show
						// only the gray fill.
						grafx.Graphics.ReleaseHdc();
						gSource.Dispose();
						gSource = null;
						SetSource( WinAPI.GetDesktopWindow() );
						Trace.WriteLine( "DrawFrame: ArgumentException during capture, assuming source was removed. (" + ae.Message + ")" );
					}
					catch( Exception e ) {
						Trace.WriteLine( "DrawFrame: Unknown Exception occurred during capture: " + e.Message );
					}

					grafx.Render( gMagnifier );
					grafx.Dispose();

				}
				catch( Exception e ) {
					Trace.WriteLine( "DrawFrame: " + e.Message );
				}
			}
		}

		/// <summary>
		/// Ignored while the source is locked. Passing the current non-zero handle again is a
		/// no-op, and IntPtr.Zero selects the desktop window. The previous Graphics is disposed
		/// before it is replaced.
		/// </summary>
		public void SetSource( IntPtr hWnd )
		{
			if( !m_locksource ) {
				if( hWnd != System.IntPtr.Zero && hWndTarget == hWnd ) return;
				if( gSource != null ) gSource.Dispose();

				if( hWnd != System.IntPtr.Zero ) {
					hWndTarget = hWnd;
					gSource = Graphics.FromHwnd( hWnd );
				}
				else {
					hWndTarget = WinAPI.GetDesktopWindow();
					gSource = Graphics.FromHwnd( hWndTarget );
				}
			}
		}
		#endregion
	}
}
