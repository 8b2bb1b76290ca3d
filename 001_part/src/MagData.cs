/*
 * Keeps the saved state of one magnifier window (position, size, zoom, offsets and four on/off
 * flags) and owns the fMagnifier form that shows it. State comes either from a 33-byte buffer read
 * by MagSet.LoadSet or from built-in defaults. StateData writes the same layout back for
 * MagSet.SaveSet. Every public setter is ignored while locked is true and otherwise sets dirty,
 * which is how SaveSet picks the entries to persist. KillWindow hands removal to the owning
 * MagSet.
 */
using System;

namespace FFXISwitchMon
{
    public class MagData
    {
        internal MagSet m_parent;
        public fMagnifier window;
        private int m_left;
        private int m_top;
        private int m_width;
        private int m_height;
        private int m_zoom;
        private int m_offsetx;
        private int m_offsety;
        private WindowFlags m_flags;
        /// <summary>
        /// Key of this window in the owning set's dictionary and the name of its value in the set's
        /// config.
        /// </summary>
        private string m_ID;
        internal bool dirty;
        internal bool locked;
        /// <summary>
        /// Format version written into byte 0 of StateData; the loading constructor reads a
        /// buffer's fields only when its byte 0 is at most this value.
        /// </summary>
        const byte DATAVERSION = 0;
        /// <summary>
        /// Bit values stored as one Int32 in the state buffer and combined with OR; a new window
        /// starts with 0x1 | 0x8 = 0x9.
        /// </summary>
        private enum WindowFlags
        {
            WindowVisible = 0x1,
            WindowOnTop = 0x2,
            WindowBorderLess = 0x4,
            WindowUnlocked = 0x8
        }

        public MagData(MagSet parent, string ID) : this(parent, ID, null)
        {
        }

        /// <summary>
        /// A non-null statedata must hold at least 33 bytes or BitConverter throws, which is why
        /// MagSet.LoadSet checks the length before calling this.
        /// </summary>
        public MagData(MagSet parent, string ID, byte[] statedata)
        {
            m_parent = parent;
            m_ID = ID;
            //'save launching hWnd
            IntPtr hwnd = m_parent.m_monitor.CurrentWindow == null ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;

            if (statedata != null)
            {
                //'make sure we have the correct version
                if (statedata[0] <= DATAVERSION)
                {
                    // After the version byte come eight host-order Int32 values at offsets 1, 5,
                    // 9, 13, 17, 21, 25 and 29, matching StateData; a buffer with a newer version
                    // skips this block, leaving every field 0, so no Visible bit is set and the
                    // form is not shown.
                    m_left = BitConverter.ToInt32(statedata, 1);
                    m_top = BitConverter.ToInt32(statedata, 5);
                    m_width = BitConverter.ToInt32(statedata, 9);
                    m_height = BitConverter.ToInt32(statedata, 13);
                    m_zoom = BitConverter.ToInt32(statedata, 17);
                    m_offsetx = BitConverter.ToInt32(statedata, 21);
                    m_offsety = BitConverter.ToInt32(statedata, 25);
                    m_flags = (WindowFlags)BitConverter.ToInt32(statedata, 29);
                }

                window = new fMagnifier(m_parent.m_monitor, this, hwnd);

                // The form is created either way but shown only when the stored Visible bit is set
                // and the owning set is the active one.
                if ((m_flags & WindowFlags.WindowVisible) > 0 && m_parent.isActive)
                    window.Show();
            }
            else
            {
                m_left = -1;
                m_top = -1;
                m_width = -1;
                m_height = -1;
                m_zoom = 50;
                m_offsetx = 0;
                m_offsety = 0;
                // These assignments go to the fields directly, bypassing the setters, so dirty
                // stays false after construction; new windows start visible and so open at once
                // when the set is active.
                m_flags = WindowFlags.WindowVisible | WindowFlags.WindowUnlocked;

                window = new fMagnifier(m_parent.m_monitor, this, hwnd);

                if (m_parent.isActive)
                    window.Show();
            }

        }

        public int Left
        {
            get
            {
                return m_left;
            }
            set
            {
                // Writes made while locked are dropped silently; a successful write marks the
                // state for the next SaveSet.
                if (!locked)
                {
                    m_left = value;
                    dirty = true;
                }
            }
        }

        public int Top
        {
            get
            {
                return m_top;
            }
            set
            {
                if (!locked)
                {
                    m_top = value;
                    dirty = true;
                }
            }
        }

        public int Height
        {
            get
            {
                return m_height;
            }
            set
            {
                if (!locked)
                {
                    m_height = value;
                    dirty = true;
                }
            }
        }

        public int Width
        {
            get
            {
                return m_width;
            }
            set
            {
                if (!locked)
                {
                    m_width = value;
                    dirty = true;
                }
            }
        }

        public int Zoom
        {
            get
            {
                return m_zoom;
            }
            set
            {
                if (!locked)
                {
                    m_zoom = value;
                    dirty = true;
                }
            }
        }

        public int OffsetX
        {
            get
            {
                return m_offsetx;
            }
            set
            {
                if (!locked)
                {
                    m_offsetx = value;
                    dirty = true;
                }
            }
        }

        public int OffsetY
        {
            get
            {
                return m_offsety;
            }
            set
            {
                if (!locked)
                {
                    m_offsety = value;
                    dirty = true;
                }
            }
        }

        //'window specific flags
        public bool AlwaysOnTop
        {
            get
            {
                return (m_flags & WindowFlags.WindowOnTop) > 0;
            }
            set
            {
                if (!locked)
                {
                    // OR-ing the bit first guarantees it is set, so subtracting it clears exactly
                    // that bit and nothing else: with flags 0x9 and value false, 0x9 | 0x2 = 0xB,
                    // then 0xB - 0x2 = 0x9.
                    m_flags |= WindowFlags.WindowOnTop;
                    if (!value)
                        m_flags -= WindowFlags.WindowOnTop;

                    dirty = true;
                }
            }
        }
        public bool BorderLess
        {
            get
            {
                return (m_flags & WindowFlags.WindowBorderLess) > 0;
            }
            set
            {
                if (!locked)
                {
                    m_flags |= WindowFlags.WindowBorderLess;
                    if (!value)
                        m_flags -= WindowFlags.WindowBorderLess;

                    dirty = true;
                }
            }
        }
        public bool Unlocked
        {
            get
            {
                return (m_flags & WindowFlags.WindowUnlocked) > 0;
            }
            set
            {
                if (!locked)
                {
                    m_flags |= WindowFlags.WindowUnlocked;
                    if (!value)
                        m_flags -= WindowFlags.WindowUnlocked;

                    dirty = true;
                }
            }
        }
        public bool Visible
        {
            get
            {
                return (m_flags & WindowFlags.WindowVisible) > 0;
            }
            set
            {
                if (!locked)
                {
                    m_flags |= WindowFlags.WindowVisible;
                    if (!value)
                        m_flags -= WindowFlags.WindowVisible;

                    dirty = true;
                }
            }
        }


        internal string ID
        {
            get
            {
                return m_ID;
            }
        }

        internal bool isDirty
        {
            get
            {
                return dirty;
            }
        }

        /// <summary>
        /// Builds a fresh 33-byte buffer on each read in the layout the loading constructor
        /// expects, so a buffer saved here and passed back to that constructor restores the same
        /// fields.
        /// </summary>
        internal byte[] StateData
        {
            get
            {
                byte[] m_retdata = new byte[33];
                m_retdata[0] = DATAVERSION;
                BitConverter.GetBytes(m_left).CopyTo(m_retdata, 1);
                BitConverter.GetBytes(m_top).CopyTo(m_retdata, 5);
                BitConverter.GetBytes(m_width).CopyTo(m_retdata, 9);
                BitConverter.GetBytes(m_height).CopyTo(m_retdata, 13);
                BitConverter.GetBytes(m_zoom).CopyTo(m_retdata, 17);
                BitConverter.GetBytes(m_offsetx).CopyTo(m_retdata, 21);
                BitConverter.GetBytes(m_offsety).CopyTo(m_retdata, 25);
                BitConverter.GetBytes((int)m_flags).CopyTo(m_retdata, 29);

                return m_retdata;
            }
        }

        /// <summary>
        /// MagSet.ChangeActiveState sets this to true while it shows or closes forms and back to
        /// false afterwards; while true, every property setter above leaves the state unchanged.
        /// </summary>
        internal bool StateLocked
        {
            get
            {
                return locked;
            }
            set
            {
                locked = value;
            }
        }


        /// <summary>
        /// Closes the form and removes this entry from the set and its config through
        /// MagSet.Remove, which does nothing if the set no longer holds this object.
        /// </summary>
        public void KillWindow()
        {
            m_parent.Remove(this);
        }
    }


}
