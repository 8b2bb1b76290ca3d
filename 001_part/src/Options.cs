/*
 * Wraps a writable registry key under the current user's hive together with an in-memory
 * dictionary of its values. Values are read into the dictionary when the object is built, and the
 * indexer reads and writes only the dictionary. Nothing reaches the registry until Save, except
 * through Remove and RemoveSubKey, which change it at once. Sub-keys are wrapped as further
 * Options objects.
 */
using Microsoft.Win32;
using System.Collections.Generic;
using System;

namespace FFXISwitchMon
{
    public class Options
    {
        RegistryKey m_config;
        Dictionary<string, object> m_confighash;

        public Options(string BaseKey) : this(BaseKey, null)
        {
        }

        /// <summary>
        /// The defaults dictionary becomes the cache itself rather than a copy, and registry values
        /// with the same names replace its entries; if opening or creating the key throws, the
        /// exception is swallowed and the fields stay unset.
        /// </summary>
        public Options(string BaseKey, Dictionary<string, object> DefaultValues)
        {
            try
            {
                m_config = Registry.CurrentUser.OpenSubKey(BaseKey, true);

                if (m_config == null)
                    m_config = Registry.CurrentUser.CreateSubKey(BaseKey);

                if (DefaultValues != null)
                    m_confighash = DefaultValues;
                else
                    m_confighash = new Dictionary<string, object>();

                Load();

            }
            catch
            {
            }

        }

        public Options(RegistryKey BaseKey) : this(BaseKey, null)
        {
        }

        public Options(RegistryKey BaseKey, Dictionary<string, object> DefaultValues)
        {

            m_config = BaseKey;

            // A null key leaves the cache unset as well.
            if (m_config != null)
            {
                if (DefaultValues != null)
                    m_confighash = DefaultValues;
                else
                    m_confighash = new Dictionary<string, object>();

                Load();

            }

        }

        public Options OpenSubKey(string name)
        {
            return OpenSubKey(name, false);
        }

        /// <summary>
        /// With nocreate false a missing sub-key is created in the registry immediately; any
        /// exception, or a missing key with nocreate true, yields null.
        /// </summary>
        public Options OpenSubKey(string name, bool nocreate)
        {
            try
            {

                RegistryKey newkey = m_config.OpenSubKey(name, true);

                if (newkey == null && !nocreate)
                    newkey = m_config.CreateSubKey(name);

                return newkey == null ? null : new Options(newkey);

            }
            catch { }

            return null;

        }

        public void RemoveSubKey(string name)
        {
            m_config.DeleteSubKey(name);
        }

        public string[] GetSubKeyNames()
        {
            return m_config.GetSubKeyNames();
        }

        public int SubKeyCount
        {
            get
            {
                return m_config.SubKeyCount;
            }
        }

        public Dictionary<string, object>.Enumerator GetEnumerator()
        {
            return m_confighash.GetEnumerator();
        }

        public void Load()
        {
            if (m_config.ValueCount > 0)
            {
                foreach (string valuename in m_config.GetValueNames())
                    m_confighash[valuename] = m_config.GetValue(valuename);
            }
        }

        /// <summary>
        /// Writes every cached value, not only changed ones; RegistryKey.SetValue picks the
        /// registry kind from the .NET type, so byte arrays are stored as binary and strings as
        /// strings.
        /// </summary>
        public void Save()
        {
            if (m_confighash.Count > 0)
            {
                foreach (KeyValuePair<string, object> pair in m_confighash)
                    m_config.SetValue(pair.Key, pair.Value);
            }
        }

        public bool Exists(string name)
        {
            return m_confighash.ContainsKey(name);
        }

        /// <summary>
        /// Deleting a registry value that does not exist throws, and the catch turns that into a
        /// no-op once the cache entry is gone.
        /// </summary>
        public void Remove(string name)
        {
            try
            {
                m_confighash.Remove(name);
                m_config.DeleteValue(name);
            }
            catch { }
        }

        public object this[string index]
        {
            get
            {
                try
                {
                    if (m_confighash.ContainsKey(index))
                        return m_confighash[index];
                }
                catch { }

                return null;
            }
            set
            {
                m_confighash[index] = value;

            }

        }

        /// <summary>
        /// A missing name or a stored value of another type gives default(TType); a DWORD comes
        /// back as a boxed int, so GetValue&lt;long&gt; on it returns 0, because unboxing needs the
        /// exact type.
        /// </summary>
        public TType GetValue<TType>(string index)
        {
            try
            {
                if (m_confighash.ContainsKey(index))
                    return (TType)this[index];

                return default(TType);
            }
            catch (NullReferenceException) { return default(TType); }
            catch (InvalidCastException) { return default(TType); }
        }

        public TType GetValue<TType>(string index, TType defaultvalue)
        {
            try
            {
                if (m_confighash.ContainsKey(index))
                    return (TType)m_confighash[index];
                else
                    return defaultvalue;
            }
            catch (NullReferenceException) { return defaultvalue; }
            catch (InvalidCastException) { return defaultvalue; }
        }


    }

}
