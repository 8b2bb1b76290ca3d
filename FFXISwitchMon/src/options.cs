using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Win32;

// Class that encapsulates the global registry storage key for this application.

namespace FFXISwitchMon
{
    /// <summary>
    /// Caches the values of one registry key under HKEY_CURRENT_USER in a dictionary. Reads go to
    /// the cache; the registry changes only through Save and Remove.
    /// </summary>
    public class Options
    {
        #region Constructors
        /// <summary>
        /// Create a new storage object.  Use this to specify the path to the new key object.
        /// </summary>
        /// <param name="BaseKey">Path to new key, starting at HKEY_CURRENT_USER.</param>
        public Options( String BaseKey ) : this( BaseKey, null ) { }

        /// <summary>
        /// Create a new storage object, with the initial values specified.
        /// </summary>
        /// <param name="BaseKey"></param>
        /// <param name="DefaultValues"></param>
        public Options( String BaseKey, Dictionary<String, Object> DefaultValues )
        {
            try
            {
                // Opened writable so Save and Remove can change values. A missing key is created.
                m_config = Registry.CurrentUser.OpenSubKey( BaseKey, true );
                if ( m_config == null )
                    m_config = Registry.CurrentUser.CreateSubKey( BaseKey );
                if ( DefaultValues != null )
                {
                    // The caller's dictionary is stored, not copied. Load and the indexer write
                    // into it, so one dictionary passed to two instances is shared by both.
                    m_confighash = DefaultValues;
                }
                else
                {
                    m_confighash = new Dictionary<string, object>();
                }
                // Registry values overwrite defaults of the same name. Defaults with no stored
                // value are kept.
                Load();
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( "INIT: error opening registry key: " + ex.Message );
            }
        }

        public Options( RegistryKey BaseKey ) : this( BaseKey, null ) { }
        public Options( RegistryKey BaseKey, Dictionary<String, Object> DefaultValues )
        {
            m_config = BaseKey;
            if ( m_config != null )
            {
                if ( DefaultValues != null )
                {
                    m_confighash = DefaultValues;
                }
                else
                {
                    m_confighash = new Dictionary<string, object>();

                }
                Load();
            }
        }
        #endregion

        public Options OpenSubKey( String name )
        {
            return OpenSubKey( name, false );
        }

        /// <summary>
        /// With nocreate false, a missing subkey is created; with true, null is returned instead.
        /// Null is also returned when opening fails. The result holds its own key handle, which the
        /// caller releases with Close.
        /// </summary>
        public Options OpenSubKey( String name, Boolean nocreate )
        {
            try
            {
                RegistryKey newsubkey = m_config.OpenSubKey( name, true );
                if ( newsubkey == null && !nocreate )
                    newsubkey = m_config.CreateSubKey( name );
                return newsubkey == null ? null : new Options( newsubkey );
            }
            catch ( Exception ex )
            {
                Trace.WriteLine( "GetSubKey Error: " + ex.Message );
            }
            return null;
        }

        /// <summary>
        /// Release the registry key.  Use this when done with a key opened by OpenSubKey.
        /// </summary>
        public void Close()
        {
            m_config.Close();
        }

        public void RemoveSubKey( String name )
        {
            m_config.DeleteSubKey( name );
        }

        public String[] GetSubKeyNames()
        {
            return m_config.GetSubKeyNames();
        }

        public int SubKeyCount
        {
            get { return m_config.SubKeyCount; }
        }

        public Dictionary<string,object>.Enumerator GetEnumerator()
        {
            return m_confighash.GetEnumerator();
        }

        private RegistryKey m_config;
        private Dictionary<String, Object> m_confighash;

        /// <summary>
        /// Load stored registry data.
        /// </summary>
        public void Load()
        {
            if ( m_config.ValueCount > 0 )
            {
                foreach ( String vname in m_config.GetValueNames() )
                {
                    m_confighash[vname] = m_config.GetValue( vname );
                }
            }
        }

        /// <summary>
        /// Write modified data.  This only writes full data.  If you update only if registry key values, they won't be saved.
        /// </summary>
        public void Save()
        {
            // Every cached entry is written, including untouched defaults, so defaults become
            // stored values after the first Save.
            if ( m_confighash.Count > 0 )
            {
                foreach ( KeyValuePair<String, Object> kvp in m_confighash )
                {
                    m_config.SetValue( kvp.Key, kvp.Value );
                }
            }
        }

        /// <summary>
        /// Check if a registry key exists.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Boolean Exists( String name )
        {
            return m_confighash.ContainsKey( name );
        }

        /// <summary>
        /// Remove a registry key from the registry.
        /// </summary>
        /// <param name="name"></param>
        public void Remove( String name )
        {
            try
            {
                // The cache entry goes first, so the name disappears even when the registry has no
                // such value and DeleteValue throws.
                m_confighash.Remove( name );
                m_config.DeleteValue( name );
            }
            catch { }
        }

        /// <summary>
        /// Hash of currently opened registry key values.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Object this[String index]
        {
            get
            {
                try
                {
                    if ( m_confighash.ContainsKey( index ) )
                        return m_confighash[index];
                }
                catch { }
                return null;
            }
            set
            {
                // Changes only the cache; nothing reaches the registry until Save.
                m_confighash[index] = value;
            }
        }

        /// <summary>
        /// Get value and cast it as a specific type.  Do not use this to retrieve strings, bools, or ints, because those values are known to the system already.
        /// </summary>
        /// <typeparam name="TType">Type to convert the returned value as.</typeparam>
        /// <param name="index"></param>
        /// <returns></returns>
        public TType GetValue<TType>( String index )
        {
            try
            {
                // A registry DWORD comes back boxed as int, so this cast is an unboxing that needs
                // the exact type. Asking for long on a DWORD throws and yields default.
                if ( m_confighash.ContainsKey( index ) )
                    return (TType)this[index];
                return default(TType);
            }
            catch ( NullReferenceException )
            {
                // Unboxing a stored null to a value type throws NullReferenceException; that case
                // counts as unset.
                return default(TType);
            }
            catch ( InvalidCastException )
            {
                Trace.WriteLine( "WARNING: Invalid Cast for option key '" + index + "'" );
                return default(TType);
            }
        }

        /// <summary>
        /// Retrieve value, and specify a default if this registry key ain't set.
        /// </summary>
        /// <typeparam name="TType"></typeparam>
        /// <param name="index"></param>
        /// <param name="defaultvalue"></param>
        /// <returns></returns>
        public TType GetValue<TType>( String index, TType defaultvalue )
        {
            try
            {
                // A missing name or a wrong type gives defaultvalue. A stored null gives
                // defaultvalue only for value types; reference types get null.
                if ( m_confighash.ContainsKey( index ) )
                    return (TType)m_confighash[index];
                return defaultvalue;
            }
            catch ( NullReferenceException )
            {
                return defaultvalue;
            }
            catch ( InvalidCastException )
            {
                Trace.WriteLine( "WARNING: Invalid Cast for option key '" + index + "'" );
                return defaultvalue;
            }
        }
    }
}
