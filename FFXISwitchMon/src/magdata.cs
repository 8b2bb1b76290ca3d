/*
 * Keeps the magnifier windows in named sets that persist through the Options registry wrapper.
 * MagData holds one magnifier's position, size, zoom, offset and flag bits, packed into a 33-byte
 * blob. MagSet owns the MagData entries stored as byte values under one subkey. It rebuilds them
 * on load and writes back the dirty ones on save. MagSets owns every set under the "sets" subkey
 * and keeps exactly one active: switching closes the other sets' forms and shows the target's
 * visible magnifiers. MagData reaches the monitor through its parent set, so a set's m_monitor
 * must be assigned before any MagData is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace FFXISwitchMon
{
    /// <summary>
    /// Signature of MagSet's StateCreated and StateRemoved events; the handler receives the
    /// magnifier that was added or removed.
    /// </summary>
    public delegate void MagnifierStateCallback( MagData state );
    /// <summary>
    /// Signature of MagSets' SetChanged, SetCreated and SetRemoved events; the handler receives the
    /// affected set.
    /// </summary>
    public delegate void MagnifierSetCallback( MagSet set );

    /// <summary>
    /// State of one magnifier. Every public setter drops the write while locked is true; otherwise
    /// it stores the value and marks the entry dirty, even when the value is unchanged.
    /// </summary>
    public class MagData
    {
        /// <summary>
        /// Bit flags stored as one Int32 at offset 29 of the state blob; the Boolean properties
        /// read and write single bits.
        /// </summary>
        [Flags]
        enum WindowFlags
        {
            WindowVisible = 0x1,
            WindowOnTop = 0x2,
            WindowBorderLess = 0x4,
            WindowUnlocked = 0x8,
        }
        /// <summary>
        /// Written as byte 0 of every blob. The loader reads the fields only when the stored
        /// version is at most this value, so with 0 only version-0 data is used.
        /// </summary>
        const byte DATAVERSION = 0x00;

        /// <summary>
        /// Owning set; the constructor dereferences m_parent.m_monitor, so this must never be null.
        /// </summary>
        internal MagSet m_parent;
        /// <summary>
        /// Form that displays this magnifier. It may be null or disposed, and MagSet's show paths
        /// build a new one in that case.
        /// </summary>
        public fMagnifier window;

        /// <summary>
        /// Position and size stay -1 for a magnifier created without stored data.
        /// </summary>
        private Int32 m_left;
        private Int32 m_top;
        private Int32 m_width;
        private Int32 m_height;
        /// <summary>
        /// Starts at 50 for a magnifier created without stored data.
        /// </summary>
        private Int32 m_zoom;
        private Int32 m_offsetx;
        private Int32 m_offsety;
        private WindowFlags m_flags;

        private string m_ID;
        
        /// <summary>
        /// Passing null blob data selects the default-values branch of the main constructor.
        /// </summary>
        public MagData(MagSet parent, string ID) : this(parent, ID, null)
        {}

        /// <summary>
        /// Reads the layout that StateData writes: byte 0 is the version, followed by eight Int32
        /// fields at offsets 1, 5, 9, 13, 17, 21, 25 and 29, 33 bytes in all. A form is built in
        /// both branches. It is shown only when the set is active and, for stored data, the visible
        /// bit is set.
        /// </summary>
        public MagData(MagSet parent, string ID, byte[] statedata)
        {
            dirty = false;
            locked = false;
            m_parent = parent;
            m_ID = ID;
            // Handle of the monitor's current window, or IntPtr.Zero when it has none; handed to
            // the new form.
            IntPtr activewindow = ( m_parent.m_monitor.CurrentWindow == null ) ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;
            if ( statedata != null )
            {
                // An empty array would throw here; LoadSet only passes arrays of at least 33
                // bytes.
                byte dataversion = statedata[0];
                /* Ignore the rest of the data if the version is different. */
                if ( dataversion <= DATAVERSION )
                {
                    // Fields are assigned directly rather than through the setters, so loading
                    // never marks the magnifier dirty. A blob with a newer version skips this
                    // block, leaving every field at 0, including the flags, so its form is built
                    // but never shown.
                    m_left = BitConverter.ToInt32( statedata, 1 );
                    m_top = BitConverter.ToInt32( statedata, 5 );
                    m_width = BitConverter.ToInt32( statedata, 9 );
                    m_height = BitConverter.ToInt32( statedata, 13 );
                    m_zoom = BitConverter.ToInt32( statedata, 17 );
                    m_offsetx = BitConverter.ToInt32( statedata, 21 );
                    m_offsety = BitConverter.ToInt32( statedata, 25 );
                    m_flags = (WindowFlags)BitConverter.ToInt32( statedata, 29 );
                }
                window = new fMagnifier( m_parent.m_monitor, this, activewindow );
                if ( ( m_flags & WindowFlags.WindowVisible ) > 0 && m_parent.isActive )
                    window.Show();
            }
            else
            {
                // A brand-new magnifier is visible and unlocked and is shown at once if its set is
                // active.
                m_left = -1;
                m_top = -1;
                m_width = -1;
                m_height = -1;
                m_zoom = 50;
                m_offsetx = 0;
                m_offsety = 0;
                m_flags = WindowFlags.WindowVisible | WindowFlags.WindowUnlocked;
                window = new fMagnifier( m_parent.m_monitor, this, activewindow );
                if ( m_parent.isActive )
                    window.Show();
            }
        }
        /// <summary>
        /// Set by every accepted property write. SaveSet copies the blob into the registry cache
        /// only while this is true.
        /// </summary>
        internal Boolean dirty;
        /// <summary>
        /// While true, all public setters ignore writes. ChangeActiveState holds it true while it
        /// shows or closes each form.
        /// </summary>
        internal Boolean locked;

        /// <summary>
        /// Like the other numeric properties, writes are ignored while locked.
        /// </summary>
        public Int32 Left
        {
            get { return m_left; }
            set { if ( !locked ) { m_left = value; dirty = true; } }
        }

        public Int32 Top
        {
            get { return m_top; }
            set { if ( !locked ) { m_top = value; dirty = true; } }
        }

        public Int32 Height
        {
            get { return m_height; }
            set { if ( !locked ) { m_height = value; dirty = true; } }
        }
        public Int32 Width
        {
            get { return m_width; }
            set { if ( !locked ) { m_width = value; dirty = true; } }
        }

        public Int32 Zoom
        {
            get { return m_zoom; }
            set { if ( !locked ) { m_zoom = value; dirty = true; } }
        }

        public Int32 OffsetX
        {
            get { return m_offsetx; }
            set { if ( !locked ) { m_offsetx = value; dirty = true; } }
        }
        public Int32 OffsetY
        {
            get { return m_offsety; }
            set { if ( !locked ) { m_offsety = value; dirty = true; } }
        }

        /// <summary>
        /// The setter first sets the bit and then subtracts it when value is false. The subtraction
        /// is exact because the bit is known to be set: flags 0x9 becomes 0xB after the OR, and
        /// subtracting 0x2 gives 0x9 again.
        /// </summary>
        public Boolean AlwaysOnTop
        {
            get { return ( m_flags & WindowFlags.WindowOnTop ) > 0; }
            set
            {
                if ( !locked )
                {
                    m_flags |= WindowFlags.WindowOnTop;
                    if ( !value ) m_flags -= WindowFlags.WindowOnTop;
                    dirty = true;
                }
            }
        }

        /// <summary>
        /// Same set-then-subtract pattern as AlwaysOnTop, on the borderless bit.
        /// </summary>
        public Boolean BorderLess
        {
            get { return ( m_flags & WindowFlags.WindowBorderLess ) > 0; }
            set
            {
                if ( !locked )
                {
                    m_flags |= WindowFlags.WindowBorderLess;
                    if ( !value ) m_flags -= WindowFlags.WindowBorderLess;
                    dirty = true;
                }
            }
        }

        /// <summary>
        /// Same set-then-subtract pattern, on the unlocked bit; unrelated to the locked field.
        /// </summary>
        public Boolean Unlocked
        {
            get { return ( m_flags & WindowFlags.WindowUnlocked ) > 0; }
            set
            {
                if ( !locked )
                {
                    m_flags |= WindowFlags.WindowUnlocked;
                    if ( !value ) m_flags -= WindowFlags.WindowUnlocked;
                    dirty = true;
                }
            }
        }

        /// <summary>
        /// Only the stored flag is changed here; the form itself is shown or closed by MagSet.
        /// </summary>
        public Boolean Visible
        {
            get { return ( m_flags & WindowFlags.WindowVisible ) > 0; }
            set
            {
                if ( !locked )
                {
                    m_flags |= WindowFlags.WindowVisible;
                    if ( !value ) m_flags -= WindowFlags.WindowVisible;
                    dirty = true;
                }
            }
        }

        #region Internal Functions/Properties
        /// <summary>
        /// Both the dictionary key in MagSet and the registry value name the blob is stored under.
        /// </summary>
        internal string ID
        {
            get { return m_ID; }
        }

        internal Boolean isDirty
        {
            get { return dirty; }
        }

        /// <summary>
        /// Inverse of the constructor's read: 1 version byte plus eight 4-byte fields gives 33
        /// bytes, which is the minimum size LoadSet accepts.
        /// </summary>
        internal Byte[] StateData
        {
            get
            {
                Byte[] ret = new Byte[33];
                ret[0] = DATAVERSION;
                BitConverter.GetBytes( m_left ).CopyTo( ret, 1 );
                BitConverter.GetBytes( m_top ).CopyTo( ret, 5 );
                BitConverter.GetBytes( m_width ).CopyTo( ret, 9 );
                BitConverter.GetBytes( m_height ).CopyTo( ret, 13 );
                BitConverter.GetBytes( m_zoom ).CopyTo( ret, 17 );
                BitConverter.GetBytes( m_offsetx ).CopyTo( ret, 21 );
                BitConverter.GetBytes( m_offsety ).CopyTo( ret, 25 );
                // Flags are widened to Int32 so they take the same four bytes the constructor
                // reads back from offset 29.
                BitConverter.GetBytes( (Int32)m_flags ).CopyTo( ret, 29 );

                return ret;
            }
        }

        /// <summary>
        /// Raw access to the lock flag used by MagSet, bypassing the lock check itself.
        /// </summary>
        internal Boolean StateLocked
        {
            get { return locked; }
            set { locked = value; }
        }
        #endregion

        /// <summary>
        /// Close and remove this window.
        /// </summary>
        public void KillWindow()
        {
            // MagSet.Remove closes the form, drops the entry and its stored value, and raises
            // StateRemoved; it does nothing if this entry is no longer in the set.
            m_parent.Remove( this );
        }
    } // class MagData

    /// <summary>
    /// Set of magnifier windows.
    /// </summary>
    public class MagSet
    {
        #region Internal members
        /// <summary>
        /// Keyed by MagData.ID, which is also the registry value name of each blob.
        /// </summary>
        internal Dictionary<string, MagData> m_windows;
        internal String m_name;
        /// <summary>
        /// Options view of the subkey named after this set, under the "sets" key.
        /// </summary>
        internal Options m_config;
        internal MagSets m_parent;
        internal fMonitor m_monitor;
        /// <summary>
        /// Gates OpenAll, CloseAll and OpenNext, and decides whether a new MagData shows its form
        /// on construction.
        /// </summary>
        internal Boolean m_active;
        #endregion

        /// <summary>
        /// Raised by OpenNext only when it has to build a new magnifier; StateRemoved is raised by
        /// Remove.
        /// </summary>
        public event MagnifierStateCallback StateCreated;
        public event MagnifierStateCallback StateRemoved;
        
        /// <summary>
        /// Create a new set of magnifiers.
        /// </summary>
        /// <param name="name">Name of the magnifier set</param>
        /// <param name="config">Where are the settings?</param>
        public MagSet( String name, Options config, MagSets parent )
        {
            // The one-argument OpenSubKey creates the subkey when it does not yet exist.
            m_config = config.OpenSubKey( name );
            m_name = name;
            m_windows = new Dictionary<string, MagData>();
            m_parent = parent;
            // Must be assigned before LoadSet, because each MagData constructor reads
            // m_parent.m_monitor.
            m_monitor = parent.m_monitor;
            LoadSet();
        }
        /// <summary>
        /// Name of the magnifier set
        /// </summary>
        public String Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Dictionary of magnifier data, keyed by an 8-char ID string.
        /// </summary>
        public Dictionary<string, MagData> Windows
        {
            get { return m_windows; }
        }

        /// <summary>
        /// Whether or not to display the windows.
        /// </summary>
        public Boolean isActive
        {
            // The setter stores the flag and then opens or closes the forms to match it.
            get { return m_active; }
            internal set
            {
                m_active = value;
                ChangeActiveState( m_active );
            }
        }

        /// <summary>
        /// Save dirty magnifiers to the registry.
        /// </summary>
        public void SaveSet()
        {
            // Only dirty entries overwrite their cached blob. Options.Save then writes every
            // cached value, clean ones included.
            foreach ( KeyValuePair<string, MagData> kvp in m_windows )
            {
                if ( kvp.Value.isDirty )
                    m_config[kvp.Value.ID] = kvp.Value.StateData;
            }
            m_config.Save();
        }

        /// <summary>
        /// Rebuilds the set from the cached registry values. Each byte array of 33 bytes or more
        /// becomes a MagData under its value name, and any bytes past 33 are ignored. A 20-byte
        /// value, or any value that is not a byte array, is only traced and skipped. CloseAll does
        /// nothing on an inactive set, such as during construction.
        /// </summary>
        internal void LoadSet()
        {
            CloseAll();
            m_windows.Clear();
            foreach ( KeyValuePair<string, object> kvp in m_config )
            {
                if ( kvp.Value is byte[] )
                {
                    var data = (byte[])kvp.Value;
                    if ( data.GetLength( 0 ) >= 33 )
                    {
                        MagData wdata = new MagData( this, kvp.Key, data );
                        m_windows.Add( kvp.Key, wdata );
                    }
                    else
                    {
                        System.Diagnostics.Trace.WriteLine( "Window data for '" + kvp.Key + "' discarded due to insufficient size." );
                    }
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine( "Window data for '" + kvp.Key + "' discarded due to invalid format." );
                }
            }
        }

        /// <summary>
        /// Lets a caller foreach over the set directly, yielding ID/MagData pairs.
        /// </summary>
        public Dictionary<string, MagData>.Enumerator GetEnumerator()
        {
            return m_windows.GetEnumerator();
        }

        /// <summary>
        /// Each magnifier is locked while its form is handled. On activation, only entries whose
        /// visible flag is set are shown; on deactivation every created form is closed, and the
        /// flags stay as stored. m_active is also written inside the loop, so with no magnifiers
        /// only the isActive setter's own assignment applies.
        /// </summary>
        private void ChangeActiveState( Boolean active )
        {
            IntPtr activewindow = ( m_parent.m_monitor.CurrentWindow == null ) ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;
            if ( m_windows.Count > 0 )
            {
                foreach ( KeyValuePair<string, MagData> kvp in m_windows )
                {
                    kvp.Value.StateLocked = true;
                    if ( active )
                    {
                        if ( kvp.Value.Visible )
                        {
                            // A closed modeless form is disposed, so a set that was deactivated
                            // earlier needs new forms here.
                            if ( kvp.Value.window == null || kvp.Value.window.IsDisposed )
                                kvp.Value.window = new fMagnifier( m_parent.m_monitor, kvp.Value, activewindow );
                            // A form that already has a handle is just made visible; otherwise
                            // Show creates and displays it.
                            if ( kvp.Value.window.Created )
                            {
                                if ( !kvp.Value.window.Visible )
                                    kvp.Value.window.Visible = true;
                            }
                            else kvp.Value.window.Show();
                        }
                    }
                    else
                    {
                        // Closes only forms that exist, are not disposed and have been created.
                        if ( kvp.Value.window != null && !kvp.Value.window.IsDisposed && kvp.Value.window.Created )
                            kvp.Value.window.Close();
                    }
                    kvp.Value.StateLocked = false;
                    m_active = active;
                }
            }
        }

        /// <summary>
        /// Switch magnifiers to this magnifier set.
        /// </summary>
        public void Activate()
        {
            // Going through MagSets deactivates the other sets and raises SetChanged; it does
            // nothing if this set is already active.
            m_parent.ChangeSet( this );
        }

        /// <summary>
        /// Close and remove a magnifier from the set.
        /// </summary>
        /// <param name="item"></param>
        public void Remove( MagData item )
        {
            // Ignores items from other sets. For a member it closes the form, removes the
            // dictionary entry, and has Options drop both the cached value and the registry value,
            // then raises StateRemoved.
            if ( m_windows.ContainsValue( item ) )
            {
                if ( item.window != null && !item.window.IsDisposed && item.window.Created )
                    item.window.Close();
                m_windows.Remove( item.ID );
                m_config.Remove( item.ID );
                if ( StateRemoved != null ) StateRemoved( item );
            }
        }

        /// <summary>
        /// Are any of the magnifiers showing?
        /// </summary>
        /// <returns>True if showing.</returns>
        public bool AnyOpen()
        {
            // Returns true on the first magnifier whose form exists, is not disposed, has been
            // created and is visible.
            if ( m_windows.Count > 0 )
            {
                foreach ( KeyValuePair<string, MagData> kvp in m_windows )
                {
                    if ( kvp.Value.window != null && !kvp.Value.window.IsDisposed && kvp.Value.window.Created && kvp.Value.window.Visible )
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Show hidden magnifiers.
        /// </summary>
        public void OpenAll()
        {
            // Does nothing on an inactive set. Unlike activation, it shows every magnifier
            // whatever its stored flag, and sets Visible to true, which marks it dirty.
            if ( !m_active ) return;

            IntPtr activewindow = ( m_parent.m_monitor.CurrentWindow == null ) ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;
            if ( m_windows.Count > 0 )
            {
                foreach ( KeyValuePair<string, MagData> kvp in m_windows )
                {
                    if ( kvp.Value.window == null || kvp.Value.window.IsDisposed )
                        kvp.Value.window = new fMagnifier( m_parent.m_monitor, kvp.Value, activewindow );
                    if ( kvp.Value.window.Created )
                    {
                        if ( !kvp.Value.window.Visible )
                        {
                            kvp.Value.window.Visible = true;
                            kvp.Value.Visible = true;
                        }
                    }
                    else
                    {
                        kvp.Value.window.Show();
                        kvp.Value.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Hide the magnifiers.
        /// </summary>
        public void CloseAll()
        {
            // Does nothing on an inactive set. Clearing Visible means a later activation of this
            // set will not reopen these magnifiers.
            if ( !m_active ) return;

            foreach ( KeyValuePair<string, MagData> kvp in m_windows )
            {
                if ( kvp.Value.window != null && !kvp.Value.window.IsDisposed && kvp.Value.window.Created )
                {
                    kvp.Value.window.Close();
                    kvp.Value.Visible = false;
                }
            }
        }

        /// <summary>
        /// Pick a random ID which does not exist yet.
        /// </summary>
        /// <returns></returns>
        private string CreateID()
        {
            // Makes up to 10 attempts at an unused ID of 8 uppercase letters, with a new Random
            // built on each attempt. Each character is floor(26 × NextDouble + 65), which lies in
            // 65–90, 'A' to 'Z'; for example 0.5 gives 78, 'N'. Returns null if all 10 attempts
            // collide.
            int t = 0;
            while ( t < 10 )
            {
                StringBuilder sb = new StringBuilder();
                System.Random r = new System.Random();
                for ( int index = 0; index < 8; index++ )
                {
                    sb.Append( Convert.ToChar( Convert.ToInt32( Math.Floor( 26.0 * r.NextDouble() + 65 ) ) ) );
                }
                if ( !m_windows.ContainsKey( sb.ToString() ) )
                    return sb.ToString();
                t++;
            }
            return null;
        }

        /// <summary>
        /// Show/create a new magnifier.  This is probably for demonstration purposes only.  Don't use this.
        /// </summary>
        public void OpenNext()
        {
            // Does nothing on an inactive set. It first shows the first magnifier, in enumeration
            // order, whose form is hidden or not yet created, and then stops. Only when every form
            // is already showing does it build a new MagData, which shows itself because the set
            // is active, and raise StateCreated.
            if ( !m_active ) return;

            IntPtr activewindow = ( m_parent.m_monitor.CurrentWindow == null ) ? IntPtr.Zero : m_parent.m_monitor.CurrentWindow.hwnd;
            if ( m_windows.Count > 0 )
            {
                foreach ( KeyValuePair<string, MagData> kvp in m_windows )
                {
                    if ( kvp.Value.window == null || kvp.Value.window.IsDisposed )
                        kvp.Value.window = new fMagnifier( m_parent.m_monitor, kvp.Value, activewindow );
                    if ( kvp.Value.window.Created )
                    {
                        if ( !kvp.Value.window.Visible )
                        {
                            kvp.Value.window.Visible = true;
                            kvp.Value.Visible = true;
                            return;
                        }
                    }
                    else
                    {
                        kvp.Value.window.Show();
                        kvp.Value.Visible = true;
                        return;
                    }
                }
            }
            // The new entry is added under the same ID that MagData keeps, so the dictionary key
            // and ID agree.
            string id = CreateID();
            MagData magdata = new MagData( this, id );
            m_windows.Add( id, magdata );
            if ( StateCreated != null )
            {
                StateCreated( magdata );
            }
        }
    } // class MagSet


    /// <summary>
    /// Stores lists of MagSet objects, and which one is active.  
    /// </summary>
    public class MagSets
    {
        #region Internal members
        /// <summary>
        /// Monitor class object we're a child of.
        /// </summary>
        internal fMonitor m_monitor;
        /// <summary>
        /// Our windows.ini file, basically.
        /// </summary>
        internal Options m_config;
        /// <summary>
        /// These are the sets..
        /// </summary>
        internal Dictionary<string, MagSet> m_sets;
        /// <summary>
        /// Currently active magnifiers..
        /// </summary>
        internal MagSet m_active;
        #endregion

        #region Events
        /// <summary>
        /// SetChanged comes from ChangeSet, SetCreated from CreateSet and SetRemoved from
        /// RemoveSet.
        /// </summary>
        public event MagnifierSetCallback SetChanged;
        public event MagnifierSetCallback SetCreated;
        public event MagnifierSetCallback SetRemoved;
        #endregion

        #region Constructors
        /// <summary>
        /// Read in the MagSet collection.
        /// </summary>
        public MagSets( fMonitor parent, Options config )
        {
            // Every subkey of "sets" becomes one MagSet. The constructor then activates the set
            // named by LastSet, or else the first one enumerated, or creates and activates
            // "Default" when there are none.
            m_monitor = parent;
            m_config = config.OpenSubKey( "sets" );
            m_sets = new Dictionary<string, MagSet>( StringComparer.OrdinalIgnoreCase ); // registry key names ignore case
            // Name of the set that was active when Save last ran, or null if never saved.
            String last_default = m_config.GetValue<String>( "LastSet", null );
            foreach ( String name in m_config.GetSubKeyNames() )
            {
                // Each set loads its magnifiers while inactive, so no forms are shown yet.
                m_sets.Add( name, new MagSet( name, m_config, this ) );
            }
            if ( m_sets.Count > 0 )
            {
                // The lookup ignores case because of the dictionary's comparer.
                if ( last_default != null && m_sets.ContainsKey( last_default ) )
                {
                    ChangeSet( last_default );
                }
                else
                {
                    try { // if there's no last set.. just use the first one!
                        System.Collections.Generic.Dictionary<string, MagSet>.Enumerator enumerator = m_sets.GetEnumerator();
                        enumerator.MoveNext();
                        ChangeSet( enumerator.Current.Value );
                    }
                    catch ( Exception ) { }
                }
            }
            else
            {
                // Building the set creates its registry subkey, so "Default" is found as a subkey
                // on the next run.
                MagSet newset = new MagSet( "Default", m_config, this );
                m_sets.Add( "Default", newset );
                ChangeSet( newset );
            }
        }
        #endregion
         
        public MagSet ActiveSet
        {
            get { return m_active; }
        }

        public int SetCount
        {
            get { return m_sets.Count; }
        }

        public Dictionary<string,MagSet>.Enumerator GetEnumerator()
        {
            return m_sets.GetEnumerator();
        }
        
        /// <summary>
        /// Create (if needed) a new MagSet.
        /// </summary>
        /// <param name="name">Name of the MagSet</param>
        /// <returns></returns>
        public MagSet CreateSet( String name )
        {
            // An existing set is matched case-insensitively and returned without raising
            // SetCreated. A new set is not activated.
            if ( !m_sets.ContainsKey( name ) )
            {
                MagSet newset = new MagSet( name, m_config, this );
                m_sets.Add( name, newset );
                if ( SetCreated != null ) SetCreated( newset );
                return newset;
            }
            else return m_sets[name];
        }

        /// <summary>
        /// Activate a specific magnifier set.
        /// </summary>
        /// <param name="name">Magnifier set name.</param>
        public void ChangeSet( String name )
        {
            // Unknown names are silently ignored.
            if ( m_sets.ContainsKey( name ) ) { ChangeSet( GetSet( name ) ); }
        }

        /// <summary>
        /// Activate a specific magnifier set.
        /// </summary>
        /// <param name="set">Magnifier set object.</param>
        public void ChangeSet( MagSet set )
        {
            // Ignores sets not in this collection and the set that is already active. The other
            // sets are deactivated first, closing their forms, before the target is activated, so
            // only its magnifiers remain on screen.
            if ( m_sets.ContainsValue( set ) && set != m_active )
            {
                foreach ( KeyValuePair<string, MagSet> kvp in m_sets )
                {
                    if ( kvp.Value != set ) kvp.Value.isActive = false;
                }
                m_active = set;
                set.isActive = true;
                if ( SetChanged != null ) SetChanged( set );
            }
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown name.
        /// </summary>
        public MagSet GetSet( String name )
        {
            try
            {
                return m_sets[name];
            }
            catch ( KeyNotFoundException )
            {
                return null;
            }
        }

        /// <summary>
        /// Remove a magnifier set.  Can't remove last set, Default.
        /// </summary>
        /// <param name="set">Magnifier set to remove.</param>
        public Boolean RemoveSet( MagSet set )
        {
            // Refuses when only one set remains or the name is unknown. Otherwise it closes the
            // set's forms if it is active, drops the entry and its registry subkey, and raises
            // SetRemoved. It then switches to the first remaining set if the removed set was
            // active.
            if ( m_sets.Count > 1 && m_sets.ContainsKey( set.Name ) )
            {
                set.CloseAll();
                m_sets.Remove( set.Name );
                m_config.RemoveSubKey( set.Name );
                if ( SetRemoved != null ) SetRemoved( set );
                if ( m_active == set )
                {
                    try
                    { // If we removed the active set, just switch to the first set available.
                        System.Collections.Generic.Dictionary<string, MagSet>.Enumerator enumerator = m_sets.GetEnumerator();
                        enumerator.MoveNext();
                        ChangeSet( enumerator.Current.Value );
                    }
                    catch ( Exception ) { }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove a specific magnifier from the currently active set.
        /// </summary>
        /// <param name="item">Name of magnifier in the active set.</param>
        public void Remove( MagData item )
        {
            // Forwards to the active set, whose membership check ignores magnifiers of other sets.
            if ( m_active != null ) m_active.Remove( item );
        }

        /// <summary>
        /// Whether any of the magnifiers in the currently active set are open.
        /// </summary>
        /// <returns></returns>
        public bool AnyOpen()
        {
            if ( m_active != null )
                return m_active.AnyOpen();
            return false;
        }

        /// <summary>
        /// Show all closed magnifiers in the active set.
        /// </summary>
        public void OpenAll()
        {
            if ( m_active != null ) m_active.OpenAll();
        }

        /// <summary>
        /// Hide all open magnifiers in the active set.
        /// </summary>
        public void CloseAll()
        {
            if ( m_active != null ) m_active.CloseAll();
        }

        /// <summary>
        /// Show next/new magnifier.  May not be useful to use except for testing purposes.
        /// </summary>
        public void OpenNext()
        {
            if ( m_active != null ) m_active.OpenNext();
        }

        /// <summary>
        /// Write modified magnifiers to the registry.
        /// </summary>
        public void Save()
        {
            // LastSet goes into the cache first, so the following Save writes it along with the
            // other values of the "sets" key.
            if ( m_active != null ) m_config["LastSet"] = m_active.Name;
            m_config.Save();
            foreach ( KeyValuePair<string, MagSet> kvp in m_sets )
            {
                kvp.Value.SaveSet();
            }
        }


        /// <summary>
        /// Walks the sets in enumeration order. After its last element, a Dictionary enumerator's
        /// Current is the default pair, whose Value is null, and that ends the walk. With sets A,
        /// B, C: active B returns C, active C wraps to A, and no active set returns A. With one set
        /// already active it returns null.
        /// </summary>
        public MagSet FindNextSet()
        {
            if ( m_sets.Count > 1 || m_active == null )
            {
                MagSet first;
                Dictionary<string, MagSet>.Enumerator iter = m_sets.GetEnumerator();
                iter.MoveNext();
                first = iter.Current.Value;
                if ( m_active == null )
                {
                    return first;
                }
                while ( iter.Current.Value != null )
                {
                    if ( iter.Current.Value == m_active )
                    {
                        iter.MoveNext();
                        if ( iter.Current.Value != null )
                        {
                            return iter.Current.Value;
                        }
                        else
                            return first;
                    }
                    iter.MoveNext();
                }
            }
            return null;
        }

        /// <summary>
        /// Move to the next set.
        /// </summary>
        public void ActivateNextSet()
        {
            // Same walk as FindNextSet, but it activates the result: active C among A, B, C
            // switches to A. Nothing happens with a single active set.
            if ( m_sets.Count > 1 || m_active == null )
            {
                MagSet first;
                Dictionary<string, MagSet>.Enumerator iter = m_sets.GetEnumerator();
                iter.MoveNext();
                first = iter.Current.Value;
                if ( m_active == null )
                {
                    ChangeSet( first );
                }
                else while ( iter.Current.Value != null )
                    {
                        if ( iter.Current.Value == m_active )
                        {
                            iter.MoveNext();
                            if ( iter.Current.Value != null )
                            {
                                ChangeSet( iter.Current.Value );
                                return;
                            }
                            else
                                ChangeSet( first );
                            return;
                        }
                        iter.MoveNext();
                    }
            }
        }

        /// <summary>
        /// Move to the previous set.
        /// </summary>
        public void ActivatePreviousSet()
        {
            // Keeps the last set seen before the active one. When the active set is first, it runs
            // on to the end and takes the final set: with A, B, C, active A switches to C and
            // active C switches to B.
            if ( m_sets.Count > 1 || m_active == null )
            {
                MagSet last;
                Dictionary<string, MagSet>.Enumerator iter = m_sets.GetEnumerator();
                last = null;
                iter.MoveNext();
                if ( m_active == null )
                {
                    ChangeSet( iter.Current.Value );
                }
                else while ( iter.Current.Value != null )
                    {
                        if ( iter.Current.Value == m_active )
                        {
                            if ( last != null )
                            {
                                ChangeSet( last );
                                return;
                            }
                            else // set was the first set.. go to the last one
                            {
                                while ( iter.Current.Value != null )
                                {
                                    last = iter.Current.Value;
                                    iter.MoveNext();
                                }
                                ChangeSet( last );
                                return;
                            }
                        }
                        last = iter.Current.Value;
                        iter.MoveNext();
                    }
            }
        }
    } // class MagSets
}
