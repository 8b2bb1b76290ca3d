/*
 * Holds every magnifier set found as a sub-key of the "sets" config key and tracks which one is
 * active. Construction builds a MagSet per sub-key, then activates the set named by the LastSet
 * value, else the first one enumerated, else a new "Default" set. ChangeSet deactivates the other
 * sets before activating the target, so their forms close first. The open, close and remove calls
 * forward to the active set, and the next and previous methods step through the dictionary's
 * enumeration order, wrapping at either end.
 */
using System.Collections.Generic;
using System;

namespace FFXISwitchMon
{
    public class MagSets
    {
        internal fMonitor m_monitor;
        internal Options m_config;
        internal Dictionary<string, MagSet> m_sets;
        internal MagSet m_active;
        public event MagnifierSetCallback SetChanged;
        public event MagnifierSetCallback SetCreated;
        public event MagnifierSetCallback SetRemoved;

        public MagSets(fMonitor parent, Options config)
        {
            m_monitor = parent;
            m_config = config.OpenSubKey("sets");
            m_sets = new Dictionary<string, MagSet>();
            // The defaulted GetValue yields null when LastSet is absent or is not a string.
            string lastset = (string)m_config.GetValue<string>("LastSet", null);

            //'build the sets
            foreach (string setname in m_config.GetSubKeyNames())
                m_sets.Add(setname, new MagSet(setname, m_config, this));


            if (m_sets.Count > 0)
            {
                if (lastset != null && m_sets.ContainsKey(lastset))
                    ChangeSet(lastset);
                else
                {
                    // With at least one set present the first MoveNext succeeds and the first
                    // enumerated set is activated; any exception from this step is swallowed.
                    try
                    {
                        Dictionary<string, MagSet>.Enumerator enumer = m_sets.GetEnumerator();
                        enumer.MoveNext();
                        ChangeSet(enumer.Current.Value);
                    }
                    catch (Exception) { }
                }

            }
            else
            {
                // Building the MagSet also creates its registry sub-key through
                // Options.OpenSubKey, so the set is found again as a sub-key next time.
                MagSet defaultset = new MagSet("Default", m_config, this);
                m_sets.Add("Default", defaultset);
                ChangeSet(defaultset);
            }

        }

        public MagSet ActiveSet
        {
            get
            {
                return m_active;
            }
        }

        public int SetCount
        {
            get
            {
                return m_sets.Count;
            }
        }

        public Dictionary<string, MagSet>.Enumerator GetEnumerator()
        {
            return m_sets.GetEnumerator();
        }

        /// <summary>
        /// For a name already present the existing set is returned and SetCreated is not raised; a
        /// new set is not activated.
        /// </summary>
        public MagSet CreateSet(string name)
        {
            if (!m_sets.ContainsKey(name))
            {
                MagSet newset = new MagSet(name, m_config, this);
                m_sets.Add(name, newset);

                if (SetCreated != null)
                    SetCreated(newset);

                return newset;
            }
            else
                return m_sets[name];

        }

        public void ChangeSet(string name)
        {
            if (m_sets.ContainsKey(name))
                ChangeSet(GetSet(name));
        }

        /// <summary>
        /// Ignored for a set outside this collection or one already active; m_active is updated
        /// before SetChanged fires.
        /// </summary>
        public void ChangeSet(MagSet set)
        {
            if (m_sets.ContainsValue(set) && set != m_active)
            {
                foreach (KeyValuePair<string, MagSet> pair in m_sets)
                {
                    if (pair.Value != set)
                        pair.Value.isActive = false;
                }

                m_active = set;
                set.isActive = true;

                if (SetChanged != null)
                    SetChanged(set);

            }
        }

        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public MagSet GetSet(string name)
        {
            try
            {
                return m_sets[name];
            }
            catch (KeyNotFoundException) { }

            return null;

        }

        /// <summary>
        /// Returns false when this is the last set or its name is unknown, so at least one set
        /// remains; the CloseAll call closes forms only if the set is active.
        /// </summary>
        public bool RemoveSet(MagSet set)
        {
            if (m_sets.Count > 1 && m_sets.ContainsKey(set.Name))
            {
                set.CloseAll();

                m_sets.Remove(set.Name);
                // Deletes the set's registry sub-key at once rather than at Save.
                m_config.RemoveSubKey(set.Name);

                if (SetRemoved != null)
                    SetRemoved(set);

                // m_active still points at the removed set here, so ChangeSet accepts the first
                // remaining set as a change.
                if (set == m_active)
                {
                    try
                    {
                        Dictionary<string, MagSet>.Enumerator enumer = m_sets.GetEnumerator();
                        enumer.MoveNext();
                        ChangeSet(enumer.Current.Value);
                    }
                    catch (Exception) { }
                }

                return true;

            }

            return false;

        }

        public void Remove(MagData item)
        {
            if (m_active != null)
                m_active.Remove(item);
        }

        public bool AnyOpen()
        {
            return m_active != null ? m_active.AnyOpen() : false;
        }

        public void OpenAll()
        {
            if (m_active != null)
                m_active.OpenAll();
        }

        public void CloseAll()
        {
            if (m_active != null)
                m_active.CloseAll();
        }

        public void OpenNext()
        {
            if (m_active != null)
                m_active.OpenNext();
        }

        /// <summary>
        /// LastSet goes into the cache before Save so the active name reaches the registry; each
        /// set then writes its own changed windows.
        /// </summary>
        public void Save()
        {
            if (m_active != null)
                m_config["LastSet"] = m_active.Name;

            m_config.Save();

            foreach (KeyValuePair<string, MagSet> pair in m_sets)
                pair.Value.SaveSet();
        }

        /// <summary>
        /// Returns the set after the active one, wrapping to the first: with A, B, C and B active
        /// it gives C, with C active it gives A; with one set that is already active it returns
        /// null.
        /// </summary>
        public MagSet FindNextSet()
        {

            MagSet activateSet;

            if (m_sets.Count > 1 || m_active == null)
            {
                Dictionary<string, MagSet>.Enumerator enumer = m_sets.GetEnumerator();
                enumer.MoveNext();
                activateSet = enumer.Current.Value;

                if (m_active != null)
                {

                    // Once the generic Dictionary enumerator runs past the end, Current is the
                    // default pair whose Value is null, which ends this loop and triggers the wrap
                    // to the first set.
                    while (enumer.Current.Value != null)
                    {
                        if (enumer.Current.Value == m_active)
                        {
                            //'activate next one
                            enumer.MoveNext();
                            return (enumer.Current.Value == null) ? activateSet : enumer.Current.Value;
                        }

                        enumer.MoveNext();
                    }

                }
                else
                    return activateSet;
            }

            return null;

        }

        /// <summary>
        /// Walks the sets the same way as FindNextSet but switches to the set found; with no active
        /// set it activates the first one, and with a single active set it does nothing.
        /// </summary>
        public void ActivateNextSet()
        {
            MagSet activateSet;

            if (m_sets.Count > 1 || m_active == null)
            {
                Dictionary<string, MagSet>.Enumerator enumer = m_sets.GetEnumerator();
                enumer.MoveNext();
                activateSet = enumer.Current.Value;

                if (m_active != null)
                {

                    while (enumer.Current.Value != null)
                    {
                        if (enumer.Current.Value == m_active)
                        {
                            //'activate next one
                            enumer.MoveNext();
                            ChangeSet(enumer.Current.Value == null ? activateSet : enumer.Current.Value);
                            return;
                        }

                        enumer.MoveNext();
                    }

                }
                else
                    ChangeSet(activateSet);
            }
        }

        /// <summary>
        /// Remembers the set seen just before the active one; if the active set is first, nothing
        /// has been seen yet, so it walks on to the end and takes the last set: with A, B, C, A
        /// active selects C and B active selects A.
        /// </summary>
        public void ActivatePreviousSet()
        {
            MagSet activateSet;

            if (m_sets.Count > 1 || m_active == null)
            {
                Dictionary<string, MagSet>.Enumerator enumer = m_sets.GetEnumerator();
                activateSet = null;
                enumer.MoveNext();

                if (m_active != null)
                {

                    while (enumer.Current.Value != null)
                    {
                        if (enumer.Current.Value == m_active)
                        {
                            if (activateSet != null)
                                ChangeSet(activateSet);
                            else
                            {
                                //'get the last one
                                while (enumer.Current.Value != null)
                                {
                                    activateSet = enumer.Current.Value;
                                    enumer.MoveNext();
                                }

                                ChangeSet(activateSet);
                            }

                            return;
                        }

                        activateSet = enumer.Current.Value;
                        enumer.MoveNext();
                    }

                }
                else
                    ChangeSet(enumer.Current.Value);

            }

        }

    }

}
