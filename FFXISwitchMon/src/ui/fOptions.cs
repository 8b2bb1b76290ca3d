/*
 * Edits the parent fMonitor's settings in a modal dialog. The constructor copies the joystick,
 * button bindings, gather mode, intervals and skip flags into controls, and bOK_Click writes them
 * back through m_parent.Config and saves. Controls are built in code and stacked row by row with a
 * running top offset, with one spinner per ActionCommand kept in m_buttons. Cancel has no handler,
 * so nothing is written back.
 */
namespace FFXISwitchMon
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    /// <summary>
    /// Options dialog: joystick, button bindings, game window gathering, magnifier redraw rate and windows to skip.
    /// </summary>
    public class fOptions : System.Windows.Forms.Form
    {
        /// <summary>
        /// Registry value holding the button of each command.
        /// </summary>
        private static readonly Dictionary<ActionCommand, string> buttonkeys = new Dictionary<ActionCommand, string>
        {
            { ActionCommand.ActivateNext, "buttonflipnext" },
            { ActionCommand.ActivatePrev, "buttonflipprev" },
            { ActionCommand.ToggleZoom, "buttonmaxtoggle" },
            { ActionCommand.ToggleMagnifiers, "buttonmagtoggle" },
            { ActionCommand.CycleSets, "buttoncycleset" },
            { ActionCommand.OpenMenu, "buttonopenmenu" }
        };

        /// <summary>
        /// Handle to the parent form whose configuration is edited.
        /// </summary>
        private fMonitor m_parent;

        /// <summary>
        /// Game windows as they were when the dialog opened.
        /// </summary>
        private List<FFXIWindow> m_windows;

        /// <summary>
        /// Filled in InitializeComponent. bOK_Click looks up each key in buttonkeys, so an
        /// ActionCommand member without an entry there makes saving throw KeyNotFoundException.
        /// </summary>
        private Dictionary<ActionCommand, NumericUpDown> m_buttons = new Dictionary<ActionCommand, NumericUpDown>();
        private System.Windows.Forms.ComboBox cJoystick;
        private System.Windows.Forms.RadioButton rGatherTimer;
        private System.Windows.Forms.RadioButton rGatherSwitch;
        private System.Windows.Forms.NumericUpDown nGatherInterval;
        private System.Windows.Forms.NumericUpDown nMagInterval;
        private System.Windows.Forms.CheckedListBox clWindows;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;

        /// <summary>
        /// Constructor.
        /// </summary>
        public fOptions(fMonitor parent)
        {
            m_parent = parent;
            // The copied list fixes the order of clWindows items, so index n in bOK_Click still
            // names the same window. The entries are the parent's own window objects, so setting
            // their flags changes the parent's windows.
            m_windows = new List<FFXIWindow>(parent.WindowList);
            InitializeComponent();

            foreach (Joy.Joystick joy in m_parent.Joysticks)
                this.cJoystick.Items.Add(joy);
            this.cJoystick.SelectedItem = m_parent.ActiveJoystick;

            foreach (KeyValuePair<ActionCommand, NumericUpDown> item in m_buttons)
            {
                // -1 means unbound. If several bindings map to one command, the last non-negative
                // one enumerated wins.
                item.Value.Value = -1;
                foreach (KeyValuePair<int, ActionCommand> bind in m_parent.BindList)
                    if (bind.Value == item.Key && bind.Key >= 0)
                        item.Value.Value = bind.Key;
            }

            // Only 1 selects timer gathering. Any other stored value, including the default 2,
            // selects gathering at each switch.
            this.rGatherTimer.Checked = m_parent.Config.GetValue<int>("gathermode", 2) == 1;
            this.rGatherSwitch.Checked = !this.rGatherTimer.Checked;
            // A stored value outside a spinner's Minimum..Maximum makes the Value setter throw
            // ArgumentOutOfRangeException, so the dialog fails to open.
            this.nGatherInterval.Value = m_parent.Config.GetValue<int>("gatherinterval", 1000);
            this.nMagInterval.Value = m_parent.Config.GetValue<int>("maginterval", 30);

            foreach (FFXIWindow window in m_windows)
                this.clWindows.Items.Add(window.classname + " (0x" + window.hwnd.ToString("X") + ")", window.unallowactivate);
        }

        /// <summary>
        /// OK: write the choices into the parent's configuration and save it.
        /// </summary>
        private void bOK_Click(object sender, EventArgs e)
        {
            Options config = m_parent.Config;
            foreach (KeyValuePair<ActionCommand, NumericUpDown> item in m_buttons)
                config[buttonkeys[item.Key]] = (int)item.Value.Value;

            // Uses the same codes the constructor reads: 1 for timer and 2 for each switch.
            config["gathermode"] = this.rGatherTimer.Checked ? 1 : 2;
            config["gatherinterval"] = (int)this.nGatherInterval.Value;
            config["maginterval"] = (int)this.nMagInterval.Value;

            Joy.Joystick joy = this.cJoystick.SelectedItem as Joy.Joystick;
            // With nothing selected, for example when there is no joystick, the active joystick
            // and lastjoy keep their old values.
            if (joy != null)
            {
                m_parent.ActiveJoystick = joy;
                config["lastjoy"] = joy.ID.ToString();
            }

            for (int n = 0; n < m_windows.Count; n++)
                m_windows[n].unallowactivate = this.clWindows.GetItemChecked(n);

            config.Save();
        }

        /// <summary>
        /// Add a label and a control on one row.
        /// </summary>
        private void AddRow(string text, Control control, ref int top)
        {
            // The label sits at x 12, 3 px lower to line up with the control's text, and the
            // control sits at x 286. Each call moves top down 27 px, for example 12, then 39, then
            // 66.
            Label label = new Label();
            label.Text = text;
            label.Location = new System.Drawing.Point(12, top + 3);
            label.Size = new System.Drawing.Size(270, 20);
            control.Location = new System.Drawing.Point(286, top);
            this.Controls.Add(label);
            this.Controls.Add(control);
            top += 27;
        }

        /// <summary>
        /// Form height follows the rows. With the six commands buttonkeys names, top goes 12, 39,
        /// 201, 255, 282, 304, 376, so ClientSize height is 376 + 35 = 411.
        /// Program.ActionDescription needs an entry for every command.
        /// </summary>
        private void InitializeComponent()
        {
            int top = 12;
            this.SuspendLayout();
            // 
            // cJoystick
            // 
            this.cJoystick = new System.Windows.Forms.ComboBox();
            this.cJoystick.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cJoystick.Name = "cJoystick";
            this.cJoystick.Size = new System.Drawing.Size(200, 21);
            AddRow("Joystick:", this.cJoystick, ref top);
            // 
            // Buttons, one per command (-1 = no button)
            // 
            foreach (ActionCommand command in Enum.GetValues(typeof(ActionCommand)))
            {
                NumericUpDown button = new NumericUpDown();
                button.Minimum = -1;
                button.Maximum = 127;
                button.Name = "nButton" + command;
                button.Size = new System.Drawing.Size(60, 20);
                m_buttons[command] = button;
                AddRow(Program.ActionDescription[command] + " button (-1 = none):", button, ref top);
            }
            // 
            // rGatherTimer, nGatherInterval
            // 
            this.rGatherTimer = new System.Windows.Forms.RadioButton();
            this.rGatherTimer.Location = new System.Drawing.Point(12, top);
            this.rGatherTimer.Name = "rGatherTimer";
            this.rGatherTimer.Size = new System.Drawing.Size(270, 20);
            this.rGatherTimer.Text = "Look for game windows every (ms):";
            this.nGatherInterval = new System.Windows.Forms.NumericUpDown();
            this.nGatherInterval.Location = new System.Drawing.Point(286, top);
            this.nGatherInterval.Maximum = 600000;
            this.nGatherInterval.Minimum = 100;
            this.nGatherInterval.Name = "nGatherInterval";
            this.nGatherInterval.Size = new System.Drawing.Size(80, 20);
            this.Controls.Add(this.rGatherTimer);
            this.Controls.Add(this.nGatherInterval);
            top += 27;
            // 
            // rGatherSwitch
            // 
            this.rGatherSwitch = new System.Windows.Forms.RadioButton();
            this.rGatherSwitch.Location = new System.Drawing.Point(12, top);
            this.rGatherSwitch.Name = "rGatherSwitch";
            this.rGatherSwitch.Size = new System.Drawing.Size(300, 20);
            this.rGatherSwitch.Text = "Look for game windows at each switch";
            this.Controls.Add(this.rGatherSwitch);
            top += 27;
            // 
            // nMagInterval
            // 
            this.nMagInterval = new System.Windows.Forms.NumericUpDown();
            this.nMagInterval.Maximum = 10000;
            this.nMagInterval.Minimum = 1;
            this.nMagInterval.Name = "nMagInterval";
            this.nMagInterval.Size = new System.Drawing.Size(80, 20);
            AddRow("Magnifier redraw every (ms):", this.nMagInterval, ref top);
            // 
            // clWindows
            // 
            Label windows = new Label();
            windows.Location = new System.Drawing.Point(12, top);
            windows.Size = new System.Drawing.Size(300, 20);
            windows.Text = "Skip when switching:";
            this.Controls.Add(windows);
            top += 22;
            this.clWindows = new System.Windows.Forms.CheckedListBox();
            this.clWindows.CheckOnClick = true;
            this.clWindows.Location = new System.Drawing.Point(12, top);
            this.clWindows.Name = "clWindows";
            this.clWindows.Size = new System.Drawing.Size(474, 64);
            this.Controls.Add(this.clWindows);
            top += 72;
            // 
            // bOK
            // 
            this.bOK = new System.Windows.Forms.Button();
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point(330, top);
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size(75, 23);
            this.bOK.Text = "OK";
            this.bOK.Click += new System.EventHandler(this.bOK_Click);
            this.Controls.Add(this.bOK);
            // 
            // bCancel
            // 
            this.bCancel = new System.Windows.Forms.Button();
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point(411, top);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.Text = "Cancel";
            this.Controls.Add(this.bCancel);
            // 
            // fOptions
            // 
            this.AcceptButton = this.bOK;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(498, top + 35);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "fOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Switch Monitor Options";
            this.ResumeLayout(false);
        }
    }
}
