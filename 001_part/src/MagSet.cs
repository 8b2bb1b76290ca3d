/*
 * Manages one named group of magnifier windows, each stored as a binary value under the set's own
 * config sub-key and keyed by an eight-letter ID. The constructor turns every value long enough to
 * be a state buffer into a MagData entry, and SaveSet writes back the changed ones. The isActive
 * setter, driven by MagSets.ChangeSet, opens or closes all the group's forms at once, while
 * OpenAll, CloseAll and OpenNext act only while the set is active. Removals and new windows are
 * announced through StateRemoved and StateCreated.
 */
using System.Collections.Generic;
using System;

namespace FFXISwitchMon
{
    public class MagSet
    {
        internal Dictionary<string, MagData> m_windows;
        internal string m_name;
        internal Options m_config;
        internal MagSets m_parent;
        internal fMonitor m_monitor;
        /// <summary>
        /// Read by MagData's constructor, through isActive, to decide whether a new form is shown
        /// straight away.
        /// </summary>
        internal bool m_active;
        public event MagnifierStateCallback StateCreated;
        public event MagnifierStateCallback StateRemoved;

        public MagSet(string name, Options config, MagSets parent)
        {
            m_config = config.OpenSubKey(name);//'this returns an empty config if it does not exist
            m_name = name;
            m_windows = new Dictionary<string, MagData>();
            m_parent = parent;
            m_monitor = parent.m_monitor;

            // During construction m_active is still false, so the CloseAll inside LoadSet returns
            // at once and each MagData created stays hidden.
            LoadSet();
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public Dictionary<string, MagData> Windows
        {
            get
            {
                return m_windows;
            }
        }

        public bool isActive
        {
            get
            {
                return m_active;
            }
            // Writing this runs ChangeActiveState even when the value is unchanged.
            internal set
            {
                m_active = value;
                ChangeActiveState(m_active);
            }
        }


        public void SaveSet()
        {
            // Only entries with dirty set are copied into the config cache; Options.Save then
            // writes every cached value, changed or not.
            foreach (KeyValuePair<string, MagData> pair in m_windows)
            {
                if (pair.Value.isDirty)
                    m_config[pair.Value.ID] = pair.Value.StateData;
            }

            //'flush config changes
            m_config.Save();
        }

        internal void LoadSet()
        {
            //'close all magnifying glasses
            CloseAll();

            //'clear the memory
            m_windows.Clear();

            //'load the magnifying glasses
            foreach (KeyValuePair<string, object> pair in m_config)
            {
                // Values of any other type, and byte arrays shorter than the 33-byte state layout,
                // are skipped.
                if (pair.Value is byte[])
                {
                    byte[] databuffer = (byte[])pair.Value;

                    if (databuffer.GetLength(0) >= 33)
                    {
                        //'all this had better exist
                        MagData cwindow = new MagData(this, pair.Key, databuffer);
                        m_windows.Add(pair.Key, cwindow);
                    }
                }
            }
        }

        public Dictionary<string, MagData>.Enumerator GetEnumerator()
        {
            return m_windows.GetEnumerator();
        }

        private void ChangeActiveState(bool active)
        {
            IntPtr hwnd = m_parent.m_monitor.CurrentWindow == null ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;

            if (m_windows.Count > 0)
            {
                foreach (KeyValuePair<string, MagData> pair in m_windows)
                {
                    // Locking blocks MagData setters while forms are shown or closed, so the
                    // stored state, Visible included, stays as it was; a window closed here
                    // reopens when the set becomes active again, unlike after CloseAll, which
                    // clears Visible.
                    pair.Value.StateLocked = true;

                    if (active)
                    {
                        if (pair.Value.Visible)
                        {
                            // A missing or disposed form is replaced with a new one tied to the
                            // monitor's current window before it is shown.
                            if (pair.Value.window == null || pair.Value.window.IsDisposed)
                                pair.Value.window = new fMagnifier(m_parent.m_monitor, pair.Value, hwnd);

                            // A form already created is only made visible, while one never created
                            // is shown with Show.
                            if (pair.Value.window.Created)
                            {
                                if (!pair.Value.window.Visible)
                                    pair.Value.window.Visible = true;
                            }
                            else
                                pair.Value.window.Show();
                        }
                    }
                    else
                    {
                        if (pair.Value.window != null && !pair.Value.window.IsDisposed && pair.Value.window.Created)
                            pair.Value.window.Close();
                    }

                    pair.Value.StateLocked = false;
                    m_active = active;

                }

            }

        }

        public void Activate()
        {
            m_parent.ChangeSet(this);
        }

        /// <summary>
        /// Does nothing for an item not in this set; otherwise closes its form, drops it from the
        /// dictionary and deletes its value from both the config cache and the registry before
        /// raising StateRemoved.
        /// </summary>
        public void Remove(MagData item)
        {
            if (m_windows.ContainsValue(item))
            {
                //'close the user form if it's open
                if (item.window != null && !item.window.IsDisposed && item.window.Created)
                    item.window.Close();

                //'remove item from internal list
                m_windows.Remove(item.ID);
                m_config.Remove(item.ID);

                if (StateRemoved != null)
                    StateRemoved(item);
            }
        }

        /// <summary>
        /// True as soon as one entry has a live, created and visible form; false for an empty set.
        /// </summary>
        public bool AnyOpen()
        {
            if (m_windows.Count > 0)
            {
                foreach (KeyValuePair<string, MagData> pair in m_windows)
                {
                    if (pair.Value.window != null && !pair.Value.window.IsDisposed
                        && pair.Value.window.Created && pair.Value.window.Visible)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shows every window, rebuilding disposed forms, and sets Visible on each one it reveals
        /// so the choice is saved; windows already visible are left untouched.
        /// </summary>
        public void OpenAll()
        {
            if (!m_active)
                return;

            IntPtr hwnd = m_parent.m_monitor.CurrentWindow == null ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;

            if (m_windows.Count > 0)
            {
                foreach (KeyValuePair<string, MagData> pair in m_windows)
                {
                    if (pair.Value.window == null || pair.Value.window.IsDisposed)
                        pair.Value.window = new fMagnifier(m_parent.m_monitor, pair.Value, hwnd);

                    if (pair.Value.window.Created)
                    {
                        if (!pair.Value.window.Visible)
                        {
                            pair.Value.window.Visible = true;
                            pair.Value.Visible = true;
                        }
                    }
                    else
                    {
                        pair.Value.window.Show();
                        pair.Value.Visible = true;
                    }

                }
            }

        }

        /// <summary>
        /// Does nothing while inactive; otherwise closes each created form and clears its Visible
        /// flag, so a later ChangeActiveState will not reopen it.
        /// </summary>
        public void CloseAll()
        {
            if (!m_active)
                return;

            foreach (KeyValuePair<string, MagData> pair in m_windows)
            {
                if (pair.Value.window != null && !pair.Value.window.IsDisposed && pair.Value.window.Created)
                {
                    pair.Value.window.Close();
                    pair.Value.Visible = false;
                }
            }
        }

        private string CreateID()
        {
            //'will attempt 10 tries at creating an unused ID, 
            //'if 10 tries fail, returns nothing

            for (int tryCount = 0; tryCount < 10; tryCount++)
            {
                System.Text.StringBuilder newID = new System.Text.StringBuilder();
                Random rndgen = new Random();

                for (int charCount = 0; charCount < 8; charCount++)
                {
                    // NextDouble lies in [0, 1), so 26 * r + 65 floored falls in 65..90, the
                    // letters A to Z; r = 0.5 gives 78, the letter N.
                    newID.Append(Convert.ToChar(Convert.ToInt32(Math.Floor(26 * rndgen.NextDouble() + 65))));
                }

                //'test to see if this ID is not taken already
                if (!m_windows.ContainsKey(newID.ToString()))
                    return newID.ToString();
            }

            return null;
        }

        public void OpenNext()
        {
            //'Opens an unused magnifier and if it cannot, creates one

            if (!m_active)
                return;

            IntPtr hwnd = m_parent.m_monitor.CurrentWindow == null ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;

            if (m_windows.Count > 0)
            {
                // The scan stops at the first entry whose form is hidden or never created, shows
                // it and marks it Visible; forms of disposed entries passed along the way are
                // rebuilt.
                foreach (KeyValuePair<string, MagData> pair in m_windows)
                {
                    if (pair.Value.window == null || pair.Value.window.IsDisposed)
                        pair.Value.window = new fMagnifier(m_parent.m_monitor, pair.Value, hwnd);

                    if (pair.Value.window.Created)
                    {
                        if (!pair.Value.window.Visible)
                        {
                            pair.Value.window.Visible = true;
                            pair.Value.Visible = true;
                            return;
                        }
                    }
                    else
                    {
                        pair.Value.window.Show();
                        pair.Value.Visible = true;
                        return;
                    }

                }

            }


            //'no free window exists, create one

            string newID = CreateID();
            // The MagData constructor shows the new form itself because the set is active here;
            // the entry is added under its generated ID before StateCreated is raised.
            MagData newWindow = new MagData(this, newID);
            m_windows.Add(newID, newWindow);

            if (StateCreated != null)
                StateCreated(newWindow);

        }

    }

}
