/*
 * Plain holder for a window handle, its class name and two flags.
 */
using System;

namespace FFXISwitchMon
{
    public class FFXIWindow
    {
        public IntPtr hwnd;
        public String classname;
        public bool dirty;
        public bool unallowactivate;
    }
}
