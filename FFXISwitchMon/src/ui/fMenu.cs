/*
 * Shows a borderless, topmost radial menu: the icons of the configured items sit on a circle, the
 * joystick's deflection picks the item whose sector the stick points into, and releasing the
 * button bound to OpenMenu runs that item's command on the parent form and closes the menu. The
 * constructor reads the item order, titles, colors, opacity, sensitivity, draw rate and sound from
 * the parent's Config. The timer, started on Load, calls DrawFrame, and each frame both reads the
 * stick and advances the selection animation. Dragging with the mouse moves the window, and its
 * position is written back to Config on closing.
 */
namespace FFXISwitchMon
{
    using System;
    using System.Drawing;
    using System.Media;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;

    using System.Collections.Generic;

    /// <summary>
    /// Label overlay menu.
    /// </summary>
    public class fMenu : System.Windows.Forms.Form
    {
        /// <summary>
        /// Overlay graphics object
        /// </summary>
        private Graphics gMenu;

        /// <summary>
        /// Graphics draw buffer manager
        /// </summary>
        private BufferedGraphicsContext buffermgr;

        /// <summary>
        /// Handle to the joystick for polling.
        /// </summary>
        private Joy.Joystick m_joy;

        /// <summary>
        /// Handle to the parent form for command callback.
        /// </summary>
        private fMonitor m_parent;

        /// <summary>
        /// Sound player object
        /// </summary>
        private SoundPlayer m_player;

        /// <summary>
        /// General drawing colors, pens, brushes, fonts
        /// </summary>
        private Pen ui_penBase;
        /// <summary>
        /// Selector pen draws the two short strokes that point at the current selection; the circle
        /// pen, 8 wide, draws the ring around the center text.
        /// </summary>
        private Pen ui_penSelector;
        private Pen ui_penSelectorCircle;
        /// <summary>
        /// Background brush clears every frame before drawing; text brush draws the selected item's
        /// title inside the ring.
        /// </summary>
        private Brush ui_backgroundColor;
        private Brush ui_textColor;
        private Font ui_font;

        /// <summary>
        /// Menu items loaded arrangement
        /// </summary>
        private MenuItem[] menuitems = new MenuItem[] {
            new MenuItem(0, "Next", ActionCommand.ActivateNext),
            new MenuItem(1, "Previous", ActionCommand.ActivatePrev),
            new MenuItem(2, "Zoom", ActionCommand.ToggleZoom),
            new MenuItem(3, "%magstate%\n%curset%", ActionCommand.ToggleMagnifiers),
            new MenuItem(4, "Next:\n%nextset%", ActionCommand.CycleSets)
        };
        /// <summary>
        /// Count of available menu items
        /// </summary>
        private int ui_itemcount;

        /// <summary>
        /// Menu item degrees field per icon
        /// </summary>
        private int ui_itemchunksize;

        /// <summary>
        /// X axel center location
        /// </summary>
        private int ui_centerX;

        /// <summary>
        /// Y axel center location
        /// </summary>
        private int ui_centerY;

        /// <summary>
        /// Deflection toward selection angle
        /// </summary>
        private int offsetangle = 270;

        /// <summary>
        /// Icon size calculated
        /// </summary>
        private int ui_iconsize;

        /// <summary>
        /// Active selection animation step counter.
        /// </summary>
        private int ui_animation_step;

        /// <summary>
        /// Projected time to start animation after settlement.
        /// </summary>
        private int ui_next_think;

        /// <summary>
        /// Prev menu item activated
        /// </summary>
        private int ui_last_selected;

        /// <summary>
        /// Active menu item selected
        /// </summary>
        private int ui_cur_selected;

        /// <summary>
        /// Joystick menu arrangement sensitivity
        /// </summary>
        private int ui_joysensitivity = 5000;

        /// <summary>
        /// Degrees/Radians conversion factors.
        /// </summary>
        private const double RADTODEG = 57.29577951308232;
        /// <summary>
        /// Degrees are multiplied by DEGTORAD before Math.Sin and Math.Cos, and radians by RADTODEG
        /// after Math.Atan.
        /// </summary>
        private const double DEGTORAD = 0.017453292519943295;

        /// <summary>
        /// Cursor offset from the window's top-left corner, captured on mouse down so that dragging
        /// keeps the grabbed point under the cursor.
        /// </summary>
        private int dragorginx = 0;
        private int dragorginy = 0;

        /// <summary>
        /// True between mouse down and mouse up; only then does MouseMove move the window.
        /// </summary>
        private bool m_dragmode = false;

        /// <summary>
        /// Set from the menusound setting; when false, running an item plays no click sound.
        /// </summary>
        private bool m_playsound = false;

        /// <summary>
        /// Menu item image storage.
        /// </summary>
        private Image[] imagelist;

        /// <summary>
        /// Source of the icons; the constructor copies them into imagelist, which DrawFrame indexes
        /// by each item's IconIndex.
        /// </summary>
        private System.Windows.Forms.ImageList liIcons;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Redraw timer, enabled in fMenu_Load, with its interval replaced by menudrawrate in the
        /// constructor.
        /// </summary>
        private System.Windows.Forms.Timer tDraw;

        /// <summary>
        /// MenuItem class.
        /// </summary>
        private class MenuItem
        {
            /// <summary>
            /// Icon image index.
            /// </summary>
            private int m_iconindex;

            /// <summary>
            /// Menu text.
            /// </summary>
            private string m_menutext;

            /// <summary>
            /// Action command.
            /// </summary>
            private ActionCommand m_action;

            /// <summary>
            /// Constructor.
            /// </summary>
            public MenuItem(int IconIndex, string MenuText, ActionCommand Command)
            {
                // IconIndex selects the drawn image and need not match the item's position in
                // menuitems.
                m_iconindex = IconIndex;
                m_menutext  = MenuText;
                m_action    = Command;
            }
            
            /// <summary>
            /// Icon image index.
            /// </summary>
            public int IconIndex
            {
                get { return m_iconindex; }
                set { m_iconindex = value; }
            }

            /// <summary>
            /// Menu text.
            /// </summary>
            public string MenuText
            {
                get { return m_menutext; }
                set { m_menutext = value; }
            }

            /// <summary>
            /// Command to execute.
            /// </summary>
            public ActionCommand Command
            {
                get { return m_action; }
                set { m_action = value; }
            }
        };

        /// <summary>
        /// Constructor.
        /// </summary>
        public fMenu(fMonitor parent, Joy.Joystick joystick)
        {
            // Must run first: liIcons and tDraw, used below, are created there.
            InitializeComponent();

            m_parent = parent;
            m_joy = joystick;

            // Copies the icons once so each frame draws from a plain array.
            imagelist = new Image[liIcons.Images.Count];

            for (int idx = 0; idx < liIcons.Images.Count; idx++)
            {
                imagelist[idx] = liIcons.Images[idx];
            }

            // Prepare the items
            var options = m_parent.Config.OpenSubKey("menu");
            // An empty or missing order keeps the five default items above; otherwise the order
            // replaces them entirely.
            string orderString = options.GetValue<string>("order");

            if ((orderString != null) && (orderString != ""))
            {
                // Titles for every ActionCommand except OpenMenu, read from the action:<name>
                // settings with Program.DefaultMenuTitles as default; a command whose lookup
                // throws gets no title.
                Dictionary<ActionCommand, string> titles = new Dictionary<ActionCommand, string>();

                foreach (var name in Enum.GetNames(typeof(ActionCommand)))
                {
                    ActionCommand command = (ActionCommand)Enum.Parse(typeof(ActionCommand), name);
                    // OpenMenu is the button that opens and confirms the menu, so it is never
                    // offered as an item.
                    if (command == ActionCommand.OpenMenu) continue;

                    try
                    {
                        titles[command] = options.GetValue<string>("action:" + name, Program.DefaultMenuTitles[command]);
                    }
                    catch
                    { }
                }

                // Each |-separated number is both the icon index and the ActionCommand value; for
                // example "2|0|1" yields three items with icons 2, 0 and 1 and the commands whose
                // values are 2, 0 and 1.
                string[] orderStringArray = orderString.Split('|');

                menuitems = new MenuItem[orderStringArray.Length];

                for (int n = 0; n < orderStringArray.Length; n++)
                {
                    // An exception for one entry, such as a non-numeric value or a command without
                    // a title, is caught so the remaining entries are still built.
                    try
                    {
                        int nValue = int.Parse(orderStringArray[n]);
                        ActionCommand nCommand = (ActionCommand)nValue;
                        // DrawFrame indexes imagelist with this value, so it has to be below the
                        // image count.
                        menuitems[n] = new MenuItem(nValue, titles[nCommand], nCommand);
                    }
                    catch
                    { }
                }
            }
            // Closes the menu subkey; the remaining settings are read from Config itself.
            options.Close();

            // Placeholder values are computed once here, so titles show the state at the moment
            // the menu opens and do not change while it stays open.
            bool magOpen = m_parent.MagManager.AnyOpen();
            string curSetName = m_parent.MagManager.ActiveSet.Name;
            // Shown when FindNextSet returns null.
            string nextSetName = "(none)";

            var nextSet = m_parent.MagManager.FindNextSet();
            if (nextSet != null) nextSetName = nextSet.Name;

            for (int n = 0; n <= menuitems.GetUpperBound(0); n++)
            {
                // %magstate% becomes Hide when any magnifier is open and Show otherwise.
                menuitems[n].MenuText = Regex.Replace(menuitems[n].MenuText, "%magstate%", magOpen ? "Hide" : "Show");
                menuitems[n].MenuText = Regex.Replace(menuitems[n].MenuText, "%curset%"  , curSetName);
                menuitems[n].MenuText = Regex.Replace(menuitems[n].MenuText, "%nextset%" , nextSetName);
            }

            // Restore the position and opacity
            this.Top = m_parent.Config.GetValue<int>("menutop", 0);
            // StartPosition is Manual, so these coordinates, saved in fMenu_FormClosing, decide
            // where the menu appears; both default to 0.
            this.Left = m_parent.Config.GetValue<int>("menuleft", 0);
            // Any menusound value above 0 turns the click sound on; the default is 1.
            m_playsound = m_parent.Config.GetValue<int>("menusound", 1) > 0 ? true : false;           

            try
            {
                // Stored as a percentage and clamped to 0.1..1.0: 80 gives 0.8, 5 gives 0.1 and
                // 250 gives 1.0; if reading fails, the 0.8 fallback below applies.
                double opacity = m_parent.Config.GetValue<int>("menuopacity", 80) / 100.0;
                if (opacity < 0.1) opacity = 0.1;
                if (opacity > 1.0) opacity = 1.0;
                this.Opacity = opacity;
            }
            catch
            {
                this.Opacity = 0.8;
            }

            // Minimum stick deflection, in joystick axis units, that counts as a selection;
            // clamped to 1..30000.
            ui_joysensitivity = m_parent.Config.GetValue<int>("menusensitivity", 5000);
            if (ui_joysensitivity < 1) ui_joysensitivity = 1;
            if (ui_joysensitivity > 30000) ui_joysensitivity = 30000;

            // Milliseconds between timer redraws; default 10.
            tDraw.Interval = m_parent.Config.GetValue<int>("menudrawrate", 10);

            // Prepare drawing objects
            ui_font = new Font("Arial", 12.0f, FontStyle.Bold);
            // Colors are stored as ARGB integers; the background color is used both for the form
            // and for clearing each frame.
            ui_backgroundColor = new SolidBrush(Color.FromArgb(m_parent.Config.GetValue<int>("menucolorbg", Color.SlateGray.ToArgb())));
            this.BackColor = Color.FromArgb(m_parent.Config.GetValue<int>("menucolorbg", Color.SlateGray.ToArgb()));
            ui_textColor = new SolidBrush(Color.FromArgb(m_parent.Config.GetValue<int>("menucolortext", Color.Black.ToArgb())));
            ui_penBase = new Pen(Color.FromArgb(m_parent.Config.GetValue<int>("menucolorbase", Color.White.ToArgb())));
            ui_penSelector = new Pen(Color.FromArgb(m_parent.Config.GetValue<int>("menucolorselector", Color.White.ToArgb())), 2);
            // The ring reuses the menucolorbase color at width 8.
            ui_penSelectorCircle = new Pen(Color.FromArgb(m_parent.Config.GetValue<int>("menucolorbase", Color.White.ToArgb())), 8);

            // Setup initial values.
            ui_iconsize = liIcons.ImageSize.Width > liIcons.ImageSize.Height ? liIcons.ImageSize.Width : liIcons.ImageSize.Height;
            // Each item gets an equal integer sector: 5 items give 72 degrees, 7 items give 51
            // degrees, leaving 3 degrees that the modulo in DrawFrame folds into item 0.
            ui_itemcount = menuitems.GetUpperBound(0) + 1;
            ui_itemchunksize = 360 / ui_itemcount;
            // With the 300x300 client size this is (150, 150); fMenu_Resize keeps it current.
            ui_centerX = this.ClientRectangle.Width / 2;
            ui_centerY = this.ClientRectangle.Height / 2;

            ui_animation_step = 0;
            ui_next_think = 0;
            // -1 means no item, so the first selection animates only the incoming item.
            ui_last_selected = -1;
            ui_cur_selected = -1;

            // Get the graphics manager for the window.
            buffermgr = new BufferedGraphicsContext();
            // Reading Handle forces the window handle to exist; every frame's buffer is rendered
            // onto this Graphics.
            gMenu = Graphics.FromHwnd(this.Handle);

            // Attempt to resolve sound player [for menu click]
            try
            {
                // A failure here leaves the menu working without sound; the path comes from
                // menueventclicksound.
                m_player = new SoundPlayer();
                m_player.SoundLocation = m_parent.Config.GetValue<string>("menueventclicksound", "audio\\menufeedback.wav");
            }
            catch
            { }

            // Set up event handlers.
            this.Resize += new EventHandler(fMenu_Resize);
            this.FormClosing += new FormClosingEventHandler(fMenu_FormClosing);
            this.FormClosed += new FormClosedEventHandler(fMenu_FormClosed);

            this.MouseDown += new MouseEventHandler(fMenu_MouseDown);
            this.MouseUp += new MouseEventHandler(fMenu_MouseUp);
            this.MouseMove += new MouseEventHandler(fMenu_MouseMove);

            // Ties menu confirmation to the joystick's button releases; fMenu_FormClosed removes
            // this handler.
            m_joy.ButtonPressUp += new Joy.ButtonPressCallback(m_joy_ButtonPressUp);
        }

        /// <summary>
        /// Form closing event.
        /// </summary>
        private void fMenu_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Save the position of the window.
            m_parent.Config["menutop"] = this.Top;
            // Read back as menutop and menuleft by the constructor the next time the menu opens.
            m_parent.Config["menuleft"] = this.Left;
        }

        /// <summary>
        /// Mouse moved
        /// </summary>
        private void fMenu_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_dragmode)
            {
                // Screen cursor minus the grab offset gives the new top-left; grabbing at (40, 30)
                // and moving the cursor to (500, 400) puts the window at (460, 370).
                int x = Cursor.Position.X - dragorginx;
                int y = Cursor.Position.Y - dragorginy;
                // Skips setting Left and Top when the position is unchanged.
                if ((x != this.Left) || (y != this.Top))
                {
                    this.Left = x;
                    this.Top = y;
                }
            }
        }

        /// <summary>
        /// Button up event
        /// </summary>
        private void fMenu_MouseUp(object sender, MouseEventArgs e)
        {
            this.m_dragmode = false;
        }

        /// <summary>
        /// Button down event
        /// </summary>
        private void fMenu_MouseDown(object sender, MouseEventArgs e)
        {
            // Stays (0, 0) for the borderless window; with a border, RectangleToClient gives the
            // window's corner in client coordinates, whose negative X and Y turn the
            // client-relative click into one relative to the window's outer corner.
            Point clientOffset = new Point(0, 0);

            if (FormBorderStyle != System.Windows.Forms.FormBorderStyle.None)
            {
                var clientRect = this.RectangleToClient(Bounds);
                clientOffset.X = clientRect.X;
                clientOffset.Y = clientRect.Y;
            }

            this.dragorginx = e.X - clientOffset.X;
            this.dragorginy = e.Y - clientOffset.Y;
            this.m_dragmode = true;
        }

        /// <summary>
        /// Form closed event.
        /// </summary>
        private void fMenu_FormClosed(object sender, FormClosedEventArgs e)
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // handler added in the constructor and a closed menu no longer reacts to the joystick.
            m_joy.ButtonPressUp -= new Joy.ButtonPressCallback(m_joy_ButtonPressUp);
        }

        /// <summary>
        /// Element button up event
        /// </summary>
        private void m_joy_ButtonPressUp(Joy.Joystick Joystick, int ID)
        {
            // Only a release of the button bound to OpenMenu acts; other buttons are ignored here.
            if (m_parent.BindList.ContainsKey(ID))
            {
                if (m_parent.BindList[ID] == ActionCommand.OpenMenu)
                {
                    // Execute selected action
                    if (ui_cur_selected >= 0)
                    {
                        // Runs the item picked by the most recent frame; with the stick centered
                        // ui_cur_selected is -1 and the menu just closes.
                        m_parent.ExecuteCommand(menuitems[ui_cur_selected].Command);

                        try
                        {
                            // Playback errors are swallowed so that Close still runs.
                            if (m_playsound) m_player.Play();
                        }
                        catch
                        { }
                    }

                    Close();
                }
            }
        }

        /// <summary>
        /// Form resized event
        /// </summary>
        private void fMenu_Resize(object sender, EventArgs e)
        {
            // Update measurements.
            ui_centerX = this.ClientRectangle.Width / 2;
            ui_centerY = this.ClientRectangle.Height / 2;
        }

        /// <summary>
        /// Paint event.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Paints through the same buffered path as the timer, without base painting.
            DrawFrame();
        }

        /// <summary>
        /// Draw a frame.
        /// </summary>
        private void DrawFrame()
        {
            // The timer can fire while the form is being torn down; a disposed form is not drawn.
            if (!this.IsDisposed)
            {
                // The outer try covers buffer allocation and rendering; the inner one covers
                // drawing, so a drawing error is only logged and the partly drawn frame is still
                // rendered.
                try
                {
                    // Update display
                    BufferedGraphics bufferGfx = buffermgr.Allocate(gMenu, this.ClientRectangle);

                    // Set render mode to GFX+smoothing
                    bufferGfx.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

                    // Clear the window
                    using (Region clip = bufferGfx.Graphics.Clip)
                        bufferGfx.Graphics.FillRegion(ui_backgroundColor, clip);

                    // Attempt to draw all items
                    try
                    {
                        // Millisecond tick count that paces the animation steps.
                        int ticks = WinAPI.GetTickCount();

                        double hor = 0.0f;
                        double vert = 0.0f;

                        // Get up-to-date joystick info.
                        int joyX = 32767 - m_joy.State.X;
                        // Deflection is measured from 32767, so a raw reading of 32767 gives 0;
                        // with joyX = 3000 and joyY = 4000 the magnitude is 5000, which at the
                        // default sensitivity still selects nothing because the test is strictly
                        // greater.
                        int joyY = 32767 - m_joy.State.Y;

                        // If the user moved the stick far enough in ANY direction, arrange for 
                        // a menu item selection change.
                        int magnitude = (int)Math.Sqrt(Math.Pow(Math.Abs(joyX), 2) + Math.Pow(Math.Abs(joyY), 2));

                        // Determine currently selected menu item.
                        int curselection = -1;

                        // Each quadrant adds the arctangent of the axes' ratio to its base angle,
                        // so offsetangle covers 0..360; joyX = joyY = 10000 gives 180 + 45 = 225,
                        // and a zero axis divides to infinity, whose arctangent is 90, so joyX =
                        // 0, joyY = 10000 gives 270. The last angle stays in the field when the
                        // stick returns to center.
                        if (magnitude > ui_joysensitivity)
                        {
                            // Calculate offset angle
                            if ((joyX >= 0) && (joyY >= 0))
                            {
                                this.offsetangle = 180 + ((int)(Math.Atan(Math.Abs(joyY / (double)joyX)) * RADTODEG));
                            }
                            else if ((joyX < 0) && (joyY >= 0))
                            {
                                this.offsetangle = 270 + ((int)(Math.Atan(Math.Abs(joyX / (double)joyY)) * RADTODEG));
                            }
                            else if ((joyX < 0) && (joyY < 0))
                            {
                                this.offsetangle = ((int)(Math.Atan(Math.Abs(joyY / (double)joyX)) * RADTODEG));
                            }
                            else if ((joyX >= 0) && (joyY < 0))
                            {
                                this.offsetangle = 90 + ((int)(Math.Atan(Math.Abs(joyX / (double)joyY)) * RADTODEG));
                            }

                            // Compute effective angle offset 
                            int angletotest = this.offsetangle + 90 + (this.ui_itemchunksize / 2);
                            // Adding 90 matches the icon layout, which starts item 0 at -90
                            // degrees, and the half sector centers each sector on its icon; one
                            // subtraction suffices since the sum stays below 720. With 5 items and
                            // offsetangle 360: 360 + 90 + 36 = 486, minus 360 is 126, and 126 / 72
                            // = 1 selects item 1, whose icon sits at -18 degrees.
                            if (angletotest >= (360)) angletotest -= 360;

                            // Compute the index of the arc object that this angle falls into.
                            curselection = (angletotest / this.ui_itemchunksize) % this.ui_itemcount;
                        }

                        // Draw the selector “whole”
                        bufferGfx.Graphics.DrawEllipse(ui_penSelectorCircle, ui_centerX - 47, ui_centerY - 47, 94, 94);

                        // Is there a selection made?
                        if (curselection >= 0)
                        {
                            // Write the name of the activated item to the center of the menu
                            string drawstring = menuitems[curselection].MenuText;
                            // The title is measured within an 85x85 box and centered on the ring's
                            // middle, so multi-line titles wrap inside the ring.
                            SizeF measured = bufferGfx.Graphics.MeasureString(drawstring, ui_font, new SizeF(85, 85));
                            bufferGfx.Graphics.DrawString(drawstring, ui_font, ui_textColor, new RectangleF(ui_centerX - (measured.Width / 2), ui_centerY - (measured.Height / 2), 85, 85));

                            // Draw element-end selectors
                            Point p1 = new Point();
                            Point p2 = new Point();

                            // Each point below is rotated about the center by offsetangle, x' = (x
                            // - cx)cos - (y - cy)sin + cx and y' = (x - cx)sin + (y - cy)cos + cy,
                            // using the same cos-for-X, sin-for-Y convention as the icon layout,
                            // so the marker points into the selected sector.
                            hor = Math.Sin(this.offsetangle * DEGTORAD);
                            vert = Math.Cos(this.offsetangle * DEGTORAD);
                            int xVal = ui_centerX + 57;
                            int yVal = ui_centerY;

                            // Tip at radius 57; at offsetangle 0 this point is (cx + 57, cy) and
                            // the stroke runs to (cx + 52, cy - 10).
                            p1.X = (int)((((xVal)*vert) - ((yVal)*hor)) - ((ui_centerX)*vert) + ((ui_centerY)*hor) + (ui_centerX));
                            p1.Y = (int)((((xVal)*hor) + ((yVal)*vert)) - ((ui_centerX)*hor) - ((ui_centerY)*vert) + (ui_centerY));

                            xVal = ui_centerX + 52;
                            yVal = ui_centerY - 10;

                            p2.X = (int)((((xVal)*vert) - ((yVal)*hor)) - ((ui_centerX)*vert) + ((ui_centerY)*hor) + (ui_centerX));
                            p2.Y = (int)((((xVal)*hor) + ((yVal)*vert)) - ((ui_centerX)*hor) - ((ui_centerY)*vert) + (ui_centerY));

                            bufferGfx.Graphics.DrawLine(ui_penSelector, p1, p2);

                            // Second stroke from the same tip to (cx + 52, cy + 10) before
                            // rotation, forming a two-stroke arrowhead just outside the ring of
                            // radius 47.
                            xVal = ui_centerX + 57;
                            yVal = ui_centerY;

                            p1.X = (int)((((xVal)*vert) - ((yVal)*hor)) - ((ui_centerX)*vert) + ((ui_centerY)*hor) + (ui_centerX));
                            p1.Y = (int)((((xVal)*hor) + ((yVal)*vert)) - ((ui_centerX)*hor) - ((ui_centerY)*vert) + (ui_centerY));

                            xVal = ui_centerX + 52;
                            yVal = ui_centerY + 10;

                            p2.X = (int)((((xVal)*vert) - ((yVal)*hor)) - ((ui_centerX)*vert) + ((ui_centerY)*hor) + (ui_centerX));
                            p2.Y = (int)((((xVal)*hor) + ((yVal)*vert)) - ((ui_centerX)*hor) - ((ui_centerY)*vert) + (ui_centerY));

                            bufferGfx.Graphics.DrawLine(ui_penSelector, p1, p2);
                        }

                        // Did the user specify a new selection?
                        if (ui_cur_selected != curselection)
                        {
                            // A changed selection restarts the animation at once and remembers the
                            // outgoing item so it can slide back.
                            ui_next_think = 0;
                            ui_animation_step = 0;

                            ui_last_selected = ui_cur_selected;
                            ui_cur_selected = curselection;
                        }

                        // Is it time to update the animation?
                        if ((ticks >= ui_next_think) && (ui_animation_step < 20))
                        {
                            // At most one advance per frame, and only once the tick count reaches
                            // ui_next_think; since a change resets ui_next_think to 0, the change
                            // frame already draws step 4, and four more advances reach 20, where
                            // it stops.
                            ui_animation_step += 4;
                            ui_next_think = ticks + 1;
                        }

                        // Draw the icons, including position adjustment resulting from animation.
                        for (int n = 0; n < ui_itemcount; n++)
                        {
                            // Item n sits at n sectors minus 90 degrees, so item 0 is straight
                            // above the center (sin = -1 in screen coordinates) and the rest
                            // follow clockwise.
                            int angle = (this.ui_itemchunksize * n) - 90;
                            if (angle >= (360)) angle -= 360;

                            hor = Math.Sin(angle * DEGTORAD);
                            vert = Math.Cos(angle * DEGTORAD);

                            // Compute new position.
                            int curX = (int)((vert * 90) + ((this.Width / 2) - (ui_iconsize / 2)));
                            // Radius 90 from the form's middle, shifted by half of ui_iconsize,
                            // the larger image side, so the icon's center lands on the circle.
                            int curY = (int)((hor * 90) + ((this.Height / 2) - (ui_iconsize / 2)));

                            // Test for animation adjustment.
                            if (ui_last_selected == n)
                            {
                                // The outgoing item is drawn 20 minus the step further out, moving
                                // back in from 16 on the change frame to 0.
                                curX += (int)((Math.Abs(20 - ui_animation_step)) * vert);
                                curY += (int)((Math.Abs(20 - ui_animation_step)) * hor);
                            }

                            // Test for animation adjustment.
                            if (ui_cur_selected == n)
                            {
                                // The selected item moves outward along its own direction by the
                                // step, from 4 on the change frame up to 20.
                                curX += (int)((ui_animation_step) * vert);
                                curY += (int)((ui_animation_step) * hor);
                            }

                            // Draw the image
                            bufferGfx.Graphics.DrawImageUnscaled(imagelist[menuitems[n].IconIndex], curX, curY);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only logged, so one bad frame does not stop the timer.
                        System.Diagnostics.Trace.WriteLine("Menu DrawFrame: Exception thrown during render phase: " + ex.Message);
                    }

                    // Render to screen.
                    bufferGfx.Render(this.gMenu);
                    // A new buffer is allocated and released every frame.
                    bufferGfx.Dispose();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("Menu DrawFrame: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Form draw tick.
        /// </summary>
        private void tDraw_Tick(object sender, EventArgs e)
        {
            // Each tick redraws, which is also when the joystick is read and the selection
            // updated.
            DrawFrame();
        }

        /// <summary>
        /// Creates the icon list and draw timer and sets up the borderless, topmost, 300x300 form
        /// with manual positioning; the constructor overrides the timer interval and opacity
        /// afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(fMenu));
            this.liIcons = new System.Windows.Forms.ImageList(this.components);
            this.tDraw = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // liIcons
            // 
            this.liIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("liIcons.ImageStream")));
            this.liIcons.TransparentColor = System.Drawing.Color.Transparent;
            this.liIcons.Images.SetKeyName(0, "menu_nextwindow.png");
            this.liIcons.Images.SetKeyName(1, "menu_prevwindow.png");
            this.liIcons.Images.SetKeyName(2, "menu_zoom.png");
            this.liIcons.Images.SetKeyName(3, "menu_togglemag.png");
            this.liIcons.Images.SetKeyName(4, "menu_cyclemag.png");
            //
            // tDraw
            //
            this.tDraw.Interval = 10;
            this.tDraw.Tick += new System.EventHandler(this.tDraw_Tick);
            // 
            // fMenu
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(300, 300);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "fMenu";
            this.Opacity = 0.8;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "fMenu";
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Fuchsia;
            this.Load += new System.EventHandler(this.fMenu_Load);
            this.ResumeLayout(false);
        }

        private void fMenu_Load(object sender, EventArgs e)
        {
            // Drawing and joystick polling start only once the form has loaded.
            tDraw.Enabled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Releases the drawing objects, window graphics, buffer context and sound player
            // together with the components container, which holds liIcons and tDraw.
            if (disposing && (components != null))
            {
                components.Dispose();
                gMenu.Dispose();
                buffermgr.Dispose();
                ui_penBase.Dispose();
                ui_penSelector.Dispose();
                ui_penSelectorCircle.Dispose();
                ui_backgroundColor.Dispose();
                ui_textColor.Dispose();
                ui_font.Dispose();
                m_player.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
