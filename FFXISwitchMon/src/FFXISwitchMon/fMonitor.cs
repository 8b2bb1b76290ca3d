/*
 * Tracks the top-level game windows, moves focus between them, and maps joystick buttons to those
 * actions from a tray-resident form. The constructor loads options, builds the button-to-action
 * table, enumerates windows once, picks and acquires a joystick, and fills the magnifier-set
 * submenus. EnumFFXIWindows marks every tracked window dirty, lets the Win32 enumeration callback
 * clear or add matching windows, then drops entries still dirty and raises events. The activation
 * methods re-enumerate first when gather mode is 2, then step currentindex past windows flagged
 * unallowactivate and force the chosen one to the foreground. Saving options rebuilds the bindings
 * and the polling-timer state from config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;

namespace FFXISwitchMon
{
  /// <summary>
  /// Carries the affected window for WindowAdded, WindowRemoved and WindowChanged.
  /// </summary>
  public delegate void windowevent(FFXIWindow window);
  public delegate void genericevent();

  public partial class fMonitor : Form
  {
    /// <summary>
    /// A top-level window must match one of these two class names and also belong to a process
    /// whose executable name matches one of the three names below.
    /// </summary>
    private const string classmatch       = "FFXiClass";
    private const string classmatch14     = "FFXIVGAME";
    private const string polname          = "pol.exe";
    private const string ff14name         = "ffxiv.exe";
    private const string ff14nameDX11     = "ffxiv_dx11.exe";
    private const string config_key       = @"SOFTWARE\FFOSwitchMon";
    public  const string appversion       = "1.0.0";

    /// <summary>
    /// WindowAdded fires from the enumeration callback for each newly seen window, WindowRemoved
    /// for each entry still dirty after a pass, and WindowChanged after next/previous activation.
    /// </summary>
    public event windowevent  WindowAdded;
    public event windowevent  WindowRemoved;
    public event windowevent  WindowChanged;
    public event genericevent OptionsUpdated;

    #region Private fields
    /// <summary>
    /// List order is the cycling order; new windows are appended. When nothing is found it holds
    /// three FAKEWND placeholders that point at the desktop window.
    /// </summary>
    private List<FFXIWindow> FFXIWindows;
    /// <summary>
    /// Button ID to action. All unbound actions share the default key -1, so later assignments
    /// overwrite earlier ones: with every default, key -1 ends up mapped to CycleSets.
    /// </summary>
    private Dictionary<int, ActionCommand> bindlist;
    private Joy.Joysticks joys;
    private Joy.Joystick joystick;
    private Options config;
    private fOptions opt;
    private MagSets MagSetManager;
    private System.Windows.Forms.Timer tGather;
    /// <summary>
    /// 1 polls on tGather, 2 re-enumerates before each activation, and any other value leaves only
    /// the manual Refresh menu item.
    /// </summary>
    private int m_gather_mode;
    /// <summary>
    /// Can point past the end after windows are removed, so every reader checks it against the list
    /// count.
    /// </summary>
    private int currentindex    = 0;

    #endregion
    #region Constructor
    public fMonitor()
    {
      // Initialize the list of DirectX joysticks
      joys = new Joy.Joysticks();

      // Initialize the components and such
      InitializeComponent();

      // Initialize the configuration stuff
      Dictionary<string, object> defaultoptions = new Dictionary<string, object>();
      // Both the stored default and the GetValue fallback below use 2, so a fresh config
      // re-enumerates on every activation.
      defaultoptions["gathermode"] = 2;
      config = new Options(config_key, defaultoptions);

      // Fill the button hook dictionary
      bindlist = new Dictionary<int, ActionCommand>();
      bindlist[config.GetValue<int>("buttonflipnext", -1)] = ActionCommand.ActivateNext;         // Flip Next
      bindlist[config.GetValue<int>("buttonflipprev", -1)] = ActionCommand.ActivatePrev;         // Flip Previous
      bindlist[config.GetValue<int>("buttonmaxtoggle", -1)] = ActionCommand.ToggleZoom;          // Toggle Zoom
      bindlist[config.GetValue<int>("buttonmagtoggle", -1)] = ActionCommand.ToggleMagnifiers;    // Toggle Magnifier
      bindlist[config.GetValue<int>("buttoncycleset", -1)]  = ActionCommand.CycleSets;           // Cycle Magnifier Sets
      // Unlike the other actions, the menu has a real default button, 5, so it works without
      // configuration.
      bindlist[config.GetValue<int>("buttonopenmenu", 5)]   = ActionCommand.OpenMenu;            // Open Game Menu

      // Determine the gather method
      m_gather_mode = config.GetValue<int>("gathermode", 2);

      // Create the empty list
      FFXIWindows = new List<FFXIWindow>();

      // Fill one time
      EnumFFXIWindows();

      // Initialize the joystick references
      if (joys.Count > 0)
      {
        // Reuses the device chosen last time when it is still attached; if none is found, the null
        // check below falls back to the first device.
        if (config["lastjoy"] != null)
        {
          // A stored value that is not in GUID format makes the Guid constructor throw, and
          // nothing here catches it.
          Guid newguid = new Guid((string)config["lastjoy"]);
          joystick = joys.FindJoystick(newguid);
        }

        if(joystick == null)
        {
          // Falls back to the first device and saves its ID right away, so the next start picks
          // the same one.
          joystick = joys[0];
          config["lastjoy"] = joystick.ID;
          config.Save();
        }

        // Every press goes through joystick_ButtonPressDown, which looks the button up in
        // bindlist.
        joystick.ButtonPressDown += new Joy.ButtonPressCallback(joystick_ButtonPressDown);
        joystick.Acquire();
      }
      else
      {
        // With no device, no button events arrive, and the open-menu action passes this null on to
        // fMenu.
        joystick = null;
      }
    
      // Initialize the magnifier manager
      MagSetManager = new MagSets(this, config);
      // Each set gets one entry under Change and one under Remove; both carry the MagSet in Tag so
      // the click handlers can recover it from sender.
      foreach (KeyValuePair<string, MagSet> keypair in MagSetManager)
      {
        ToolStripItem newitem = miChangeMagSet.DropDownItems.Add(keypair.Value.Name);
        newitem.Click += new EventHandler(miChangeMagSet_SubItem_Click);
        newitem.Tag = keypair.Value;

        newitem = miRemoveMagSet.DropDownItems.Add(keypair.Value.Name);
        newitem.Click += new EventHandler(miRemoveMagSet_SubItem_Click);
        newitem.Tag = keypair.Value;
      }

      // Called directly so the active set shows its arrow before the change events are hooked.
      MagSetManager_SetChanged(MagSetManager.ActiveSet);

      // Hook the events before its too late.
      MagSetManager.SetCreated += new MagnifierSetCallback(MagSetManager_SetCreated);
      MagSetManager.SetRemoved += new MagnifierSetCallback(MagSetManager_SetRemoved);
      MagSetManager.SetChanged += new MagnifierSetCallback(MagSetManager_SetChanged);

      // Set up the refresh timer
      tGather = new System.Windows.Forms.Timer();
      tGather.Tick += new EventHandler(tGather_Tick);
      tGather.Interval = config.GetValue<int>("gatherinterval", 1000);
      // The timer runs only in gather mode 1; the interval defaults to 1000 ms.
      tGather.Enabled = (m_gather_mode == 1);

      // Connect internal program events.
      OptionsUpdated += new genericevent(fMonitor_OptionsUpdated);
    }

    #endregion
    #region Public interface - Properties & Events
    public Joy.Joysticks   Joysticks
    {
      get
      {
        return joys;
      }
    }

    public Options         Config
    {
      get
      {
        return config;
      }
    }

    /// <summary>
    /// Returns the live list, so callers see entries added and removed in place.
    /// </summary>
    public List<FFXIWindow> WindowList
    {
      get
      {
        return FFXIWindows;
      }
    }

    public Joy.Joystick    ActiveJoystick
    {
      get
      {
        return joystick;
      }
      // Moves the button handler and acquisition from the old device to the new one. Removing with
      // a fresh delegate works because delegates compare equal by target and method.
      set
      {
        if (value != joystick)
        {
          joystick.Unacquire();
          joystick.ButtonPressDown -= new Joy.ButtonPressCallback(joystick_ButtonPressDown);
          joystick = value;
          joystick.ButtonPressDown += new Joy.ButtonPressCallback(joystick_ButtonPressDown);
          joystick.Acquire();
        }
      }
    }

    public Dictionary<int, ActionCommand> BindList
    {
      get
      {
        return bindlist;
      }
    }

    public MagSets MagManager
    {
      get
      {
        return MagSetManager;
      }
    }
    
    #endregion
    #region Window Helper Methods
    /// <summary>
    /// Plain refresh; it may activate the next window if the selected one vanished.
    /// </summary>
    private void EnumFFXIWindows()
    {
      EnumFFXIWindows(false);
    }
    /// <summary>
    /// NoActivateNext is true when called from the activation methods. Otherwise, in gather mode 2,
    /// ActiveNextWindow would call back into this method, which could call ActiveNextWindow again.
    /// </summary>
    private void EnumFFXIWindows(bool NoActivateNext)
    {
      // Store the currently selected window
      FFXIWindow oldWindow = CurrentWindow;
      // The old window and index are kept so the selection can follow that window when removals
      // shift the list.
      int oldIndex = currentindex;

      // Placeholders are never marked dirty, so the sweep below does not remove them.
      foreach (FFXIWindow window in FFXIWindows)
      {
        window.dirty = true;

        // Exception clause so the title bar doesn't vanish.  
        if(window.classname == "FAKEWND")
          window.dirty = false;
      }

      // Perform the Windows API win enumeration
      WinAPI.EnumWindows(EnumWindowCallBack, 0);

      // Find all entries marked as dirty and removed them
      for (int i = (FFXIWindows.Count - 1); i >= 0; i--)
      {
        // Walks backwards so removing an entry does not shift entries not yet visited.
        FFXIWindow window  = FFXIWindows[i];
        if (window.dirty == true)
        {
          FFXIWindows.Remove(window);

          if (WindowRemoved != null)
            WindowRemoved(window);
        }
      }

      if (FFXIWindows.Count <= 0)
      {
        // Three entries with the desktop handle keep the list non-empty when no game window
        // exists.
        IntPtr deskhwnd = WinAPI.GetDesktopWindow();
        // create 3 dummy windows for titlebar cosmetic
        for (int i = 0; i < 3; i++)
        {
          FFXIWindow window = new FFXIWindow();
          window.hwnd = deskhwnd;
          window.classname = "FAKEWND";
          FFXIWindows.Add(window);
        }
      }

      // If we have any windows at all... 
      if (FFXIWindows.Count > 0)
      {
        //  Try to locate the original window... to do so, we must first find out
        //  where the current window is in our new list.
        int newIndex = FFXIWindows.IndexOf(oldWindow);

        //  Check to see if we FOUND the window.
        //  If so AND it moved from its old position, follow it to its new position.
        if (newIndex >= 0 && oldIndex != newIndex)
        {
          // Example: the selected window was at index 2 and the window at index 0 closed, so it is
          // now at 1 and currentindex follows it to 1.
          currentindex = newIndex;
        }
        //  Check to see if the window DISAPPEARED.
        else if (newIndex < 0 && !NoActivateNext)
        {
          // The selected window is gone, or none was selected, as on the first fill; the next
          // activatable window is chosen.
          ActiveNextWindow();
        }
      }
    }

    // Callback for EmuWindows
    private bool EnumWindowCallBack(IntPtr hWnd, int lParam)
    {
      // Always returns true so enumeration continues, even when one window throws.
      try
      {
        // Check class matching
        if (WinAPI.GetParent(hWnd) <= 0)
        {
          // Only windows without a parent are checked; the class name is read into a 256-character
          // buffer and compared exactly.
          StringBuilder className = new StringBuilder(256);
          WinAPI.GetClassName(hWnd, className, 256);
          if (classmatch.Equals(className.ToString()) | classmatch14.Equals(className.ToString()))
          {
            // check process name
            uint processId;
            WinAPI.GetWindowThreadProcessId(hWnd, out processId);
            IntPtr hProcess = WinAPI.OpenProcess(0x0400 | 0x0010, // Query Information | Read memory
                0, processId);

            // A zero handle means the process could not be opened, and the window is skipped.
            if ((int)hProcess > 0)
            {
              // Asks for just one module handle; the first module is the process's own executable,
              // whose base name is then compared.
              uint[] name = new uint[1];
              uint cbNeeded = 0;
              if (WinAPI.EnumProcessModules(hProcess, name, sizeof(uint), out cbNeeded))
              {
                StringBuilder processName = new StringBuilder(256);
                if (WinAPI.GetModuleBaseName(hProcess, (IntPtr)name[0], processName, 256) > 0)
                {
                  // Exact, case-sensitive comparison with the three accepted executable names.
                  if (processName.ToString() == polname | 
                      processName.ToString() == ff14name |
                      processName.ToString() == ff14nameDX11)
                  {
                    // Do we already have this window?  If so... make it clean again.  Like it's never been dirty.
                    foreach (FFXIWindow window in FFXIWindows)
                    {
                      // Already tracked: clear the mark and close the process handle before the
                      // early return.
                      if (window.hwnd == hWnd)
                      {
                        window.dirty = false;
                        WinAPI.CloseHandle(hProcess);
                        return true;
                      }
                    }

                    // Otherwise, create a new window and append it.
                    FFXIWindow newwindow = new FFXIWindow();
                    newwindow.hwnd = hWnd;
                    newwindow.classname = className.ToString();
                    // Appended at the end, so cycling follows discovery order.
                    FFXIWindows.Add(newwindow);

                    if (WindowAdded != null)
                      WindowAdded(newwindow);
                  }
                }
              }

              // Close the process handle
              WinAPI.CloseHandle(hProcess);
            }
          }
        }
      }
      catch (Exception e)
      {
        Trace.WriteLine("EnumWindowCallBack Error: " + e.Message);
      }
      // Process the next window
      return true;
    }

    /// <summary>
    /// Matches by window handle, not by object reference.
    /// </summary>
    private bool WindowExists(List<FFXIWindow> array, FFXIWindow item)
    {
      foreach (FFXIWindow window in array)
      {
        if (window.hwnd == item.hwnd)
          return true;
      }
      return false;
    }

    /// <summary>
    /// Does nothing when hWnd is already the foreground window. Otherwise, when the foreground
    /// window belongs to another thread, it joins that thread's input so BringWindowToTop is
    /// allowed. On the same thread it calls SetForegroundWindow. In both cases the window is then
    /// shown, restoring it if minimized.
    /// </summary>
    private void ForceForegroundWindow(IntPtr hWnd)
    {
      uint temp;

      //  Get the currently selected window
      IntPtr fweHWND = WinAPI.GetForegroundWindow();

      //  If the focused window and the select window mismatch, 
      //  then we need to work to get this window focused since
      //  normally Windows does not like switching to another process
      //  window as the foreground window.
      if (fweHWND != hWnd)
      {
        //  Get the thread id of focused window
        uint fweThID = WinAPI.GetWindowThreadProcessId(fweHWND, out temp);
        //  Get the thread id of our thread
        uint currentThID = WinAPI.GetCurrentThreadId();
        //  If both ids are NOT the same thread
        if (fweThID != currentThID)
        {
          //  Attach our thread to the focused 
          //  window thread so that their input is shared.
          WinAPI.AttachThreadInput(fweThID, currentThID, true);

          //  Try to force the window to the top and focus
          WinAPI.BringWindowToTop(hWnd);

          if (WinAPI.IsIconic(hWnd))
          {
            WinAPI.ShowWindow(hWnd, WinAPI.ShowWindowFlags.SW_SHOWNORMAL);
          }
          else
          {
            WinAPI.ShowWindow(hWnd, WinAPI.ShowWindowFlags.SW_SHOW);
          }

          //  Detach the thread input
          WinAPI.AttachThreadInput(fweThID, currentThID, false);
        }
        else // If we're on the same thread...  We don't have a problem.
        {
          WinAPI.SetForegroundWindow(hWnd);
        }

        if (WinAPI.IsIconic(hWnd))
        {
          WinAPI.ShowWindow(hWnd, WinAPI.ShowWindowFlags.SW_SHOWNORMAL);
        }
        else
        {
          WinAPI.ShowWindow(hWnd, WinAPI.ShowWindowFlags.SW_SHOW);
        }
      }
    }
    #endregion
    #region Actions
    /// <summary>
    /// Null when the list is empty or currentindex is past the end.
    /// </summary>
    public FFXIWindow CurrentWindow
    {
      get
      {
        if (FFXIWindows.Count > 0 && currentindex < FFXIWindows.Count) 
          return FFXIWindows[currentindex];
        else 
          return null;
      }
    }

    /// <summary>
    /// Tries up to Count+1 positions, so the current window can be chosen again if it is the only
    /// allowed one. Example: 3 windows, currentindex 2, index 0 not allowed: tries 0 (skipped),
    /// then picks 1. If none is allowed, nothing changes.
    /// </summary>
    internal void ActiveNextWindow()
    {
      Trace.WriteLine("ACTION: Activate Next");
      if (m_gather_mode == 2)
      {
        EnumFFXIWindows(true);
      }
      
      int tried = 0;
      int projected = currentindex;
      if (FFXIWindows.Count > 0)
      {
        while (tried <= FFXIWindows.Count)
        {
          projected += 1;
          if (projected >= FFXIWindows.Count)
            projected = 0;

          FFXIWindow window = FFXIWindows[projected];
          if (!window.unallowactivate)
          {
            currentindex = projected;
            ForceForegroundWindow(window.hwnd);

            if (WindowChanged != null)
              WindowChanged(window);
            return;
          }
          
          ++tried;
        }
      }
    }

    /// <summary>
    /// projected is read before re-enumeration, and any out-of-range value wraps to the last entry.
    /// Example: currentindex 5 and the list shrank to 3, so projected 4 becomes 2.
    /// </summary>
    internal void ActivePreviousWindow()
    {
      Trace.WriteLine("ACTION: Activate Previous");
      int tried = 0;
      int projected = currentindex;
      if (m_gather_mode == 2)
      {
        EnumFFXIWindows(true);
      }
      
      if (FFXIWindows.Count > 0)
      {
        while (tried <= FFXIWindows.Count)
        {
          projected -= 1;
          if (projected < 0 || projected >= FFXIWindows.Count)
            projected = FFXIWindows.Count - 1;

          FFXIWindow window = FFXIWindows[projected];
          if (!window.unallowactivate)
          {
            currentindex = projected;
            ForceForegroundWindow(window.hwnd);

            if (WindowChanged != null)
              WindowChanged(window);
            return;
          }
          ++tried;
        }
      }
    }

    /// <summary>
    /// Refocuses the selected window without raising WindowChanged; a stale index falls back to
    /// ActiveNextWindow.
    /// </summary>
    internal void ActivateCurrentWindow()
    {
      Trace.WriteLine("ACTION: Activate Current");
      if (m_gather_mode == 2)
      {
        EnumFFXIWindows(true);
      }
      
      if (FFXIWindows.Count > 0 && currentindex < FFXIWindows.Count)
      {
        FFXIWindow window = FFXIWindows[currentindex];
        ForceForegroundWindow(window.hwnd);
      }
      else
      {
        ActiveNextWindow();
      }
    }

    /// <summary>
    /// Does not re-enumerate. A maximized or minimized window is restored; otherwise it is
    /// maximized.
    /// </summary>
    internal void ToggleZoom()
    {
      Trace.WriteLine("ACTION: Toggle Zoom");
      if (FFXIWindows.Count > 0)
      {
        if (currentindex >= FFXIWindows.Count)
          ActiveNextWindow();

        IntPtr hWnd = FFXIWindows[currentindex].hwnd;
        if (WinAPI.IsZoomed(hWnd) || WinAPI.IsIconic(hWnd))
        {
          WinAPI.ShowWindow(hWnd, WinAPI.ShowWindowFlags.SW_RESTORE);
        }
        else
        {
          WinAPI.ShowWindow(hWnd, WinAPI.ShowWindowFlags.SW_SHOWMAXIMIZED);
        }
      }
    }

    /// <summary>
    /// After opening the magnifiers, the game window is reactivated so focus returns to it.
    /// </summary>
    internal void ToggleMagnifiers()
    {
      Trace.WriteLine("ACTION: Toggle Magnifiers");
      if(MagSetManager.AnyOpen())
      {
        MagSetManager.CloseAll();
      }
      else
      {
        MagSetManager.OpenAll();
        ActivateCurrentWindow();
      }
    }

    internal void CycleMagSet()
    {
      Trace.WriteLine("ACTION: Cycle Mag Set");
      MagSetManager.ActivateNextSet();
    }

    /// <summary>
    /// Commands not listed are ignored. OpenMenu builds a new fMenu on every press and passes it
    /// the current joystick.
    /// </summary>
    public void ExecuteCommand(ActionCommand Command)
    {
      switch(Command)
      {
        case ActionCommand.ActivateNext:
          ActiveNextWindow();
          break;

        case ActionCommand.ActivatePrev:
          ActivePreviousWindow();
          break;

        case ActionCommand.ToggleMagnifiers:
          ToggleMagnifiers();
          break;

        case ActionCommand.ToggleZoom:
          ToggleZoom();
          break;

        case ActionCommand.CycleSets:
          CycleMagSet();
          break;

        case ActionCommand.OpenMenu:
          fMenu popupmenu = new fMenu(this, joystick);
          popupmenu.Show();
          break;
      }
    }
    #endregion
    #region Events
    /// <summary>
    /// Clear first so buttons removed in the options stop triggering actions; the gather mode and
    /// timer are then re-read, as in the constructor.
    /// </summary>
    private void fMonitor_OptionsUpdated()
    {
      // Fill the button hook dictionary
      bindlist.Clear();
      bindlist[config.GetValue<int>("buttonflipnext", -1)]  = ActionCommand.ActivateNext;       // Flip Next
      bindlist[config.GetValue<int>("buttonflipprev", -1)]  = ActionCommand.ActivatePrev;       // Flip Previous
      bindlist[config.GetValue<int>("buttonmaxtoggle", -1)] = ActionCommand.ToggleZoom;         // Toggle Zoom
      bindlist[config.GetValue<int>("buttonmagtoggle", -1)] = ActionCommand.ToggleMagnifiers;   // Toggle Magnifier
      bindlist[config.GetValue<int>("buttoncycleset", -1)]  = ActionCommand.CycleSets;          // Cycle Magnifier Sets
      bindlist[config.GetValue<int>("buttonopenmenu", 5)]   = ActionCommand.OpenMenu;           // Open Game Menu

      // Determine the gather method
      m_gather_mode = config.GetValue<int>("gathermode", 2);
      tGather.Enabled = (m_gather_mode == 1);
      tGather.Interval = config.GetValue<int>("gatherinterval", 1000);

    }
    /// <summary>
    /// Buttons without a binding are ignored.
    /// </summary>
    private void joystick_ButtonPressDown(Joy.Joystick Joystick, int ID)
    {
      if (bindlist.ContainsKey(ID))
        ExecuteCommand(bindlist[ID]);
    }
    /// <summary>
    /// The arrow marks the active set. The Change menu matches Tag by reference, the Remove menu by
    /// set name; a null set leaves the images unchanged.
    /// </summary>
    private void MagSetManager_SetChanged(MagSet set)
    {
      if (set != null)
      {
        foreach (ToolStripItem item in miChangeMagSet.DropDownItems)
        {
          if (item.Tag == set)
          {
            item.Image = Properties.Resources.RightArrow;
            item.ImageTransparentColor = System.Drawing.Color.Fuchsia;
          }
          else
          {
            item.Image = null;
          }
        }

        foreach (ToolStripItem item in miRemoveMagSet.DropDownItems)
        {
          if (((MagSet)item.Tag).Name == set.Name)
          {
            item.Image = Properties.Resources.RightArrow;
            item.ImageTransparentColor = System.Drawing.Color.Fuchsia;
          }
          else
          {
            item.Image = null;
          }
        }
      }
    }
    /// <summary>
    /// Removes the one matching entry from each submenu and unhooks its handler. The break stops
    /// enumerating a collection that was just changed.
    /// </summary>
    private void MagSetManager_SetRemoved(MagSet set)
    {
      foreach (ToolStripItem item in miChangeMagSet.DropDownItems)
      {
        if (item.Tag == set)
        {
          item.Click -= miChangeMagSet_SubItem_Click;
          miChangeMagSet.DropDownItems.Remove(item);
          break;
        }
      }

      foreach (ToolStripItem item in miRemoveMagSet.DropDownItems)
      {
        if (item.Tag == set)
        {
          item.Click -= miRemoveMagSet_SubItem_Click;
          miRemoveMagSet.DropDownItems.Remove(item);
          break;
        }
      }
    }
    /// <summary>
    /// Adds the same pair of entries the constructor creates for existing sets.
    /// </summary>
    private void MagSetManager_SetCreated(MagSet set)
    {
      ToolStripItem newitem = miChangeMagSet.DropDownItems.Add(set.Name);
      newitem.Click += new EventHandler(miChangeMagSet_SubItem_Click);
      newitem.Tag = set;

      newitem = miRemoveMagSet.DropDownItems.Add(set.Name);
      newitem.Click += new EventHandler(miRemoveMagSet_SubItem_Click);
      newitem.Tag = set;
    }

    /// <summary>
    /// Opens only when no live dialog exists. The modal dialog raises OptionsUpdated only on OK and
    /// is disposed afterward, so the next click builds a fresh one.
    /// </summary>
    private void miOptions_Click(object sender, EventArgs e)
    {
      if (opt == null || opt.IsDisposed || (!opt.IsDisposed && !opt.Created))
      {
        opt = new fOptions(this);
        if (opt.ShowDialog(this) == DialogResult.OK)
          if (OptionsUpdated != null)
            OptionsUpdated();
        opt.Dispose();
      }
    }

    private void miRefresh_Click(object sender, EventArgs e)
    {
      EnumFFXIWindows();
    }

    /// <summary>
    /// Saves sets and config and unhooks the set events, then disposes the tray icon so it leaves
    /// the tray before the application exits.
    /// </summary>
    private void miExit_Click(object sender, EventArgs e)
    {
      MagSetManager.Save();
      config.Save();

      MagSetManager.SetCreated -= new MagnifierSetCallback(MagSetManager_SetCreated);
      MagSetManager.SetRemoved -= new MagnifierSetCallback(MagSetManager_SetRemoved);
      MagSetManager.SetChanged -= new MagnifierSetCallback(MagSetManager_SetChanged);

      tStatus.Dispose();
      // goodbye!
      Application.Exit();
    }

    private void miMagnifier_Click(object sender, EventArgs e)
    {
      MagSetManager.OpenNext();
    }

    private void miMagnifierOpenAll_Click(object sender, EventArgs e)
    {
      MagSetManager.OpenAll();
    }

    private void miMagnifierCloseAll_Click(object sender, EventArgs e)
    {
      MagSetManager.CloseAll();
    }
              
    /// <summary>
    /// A left double-click on the tray icon opens the same options dialog.
    /// </summary>
    private void tStatus_MouseDoubleClick(object sender, MouseEventArgs e)
    {
      if (e.Button == System.Windows.Forms.MouseButtons.Left)
      {
        miOptions_Click(sender, e);
      }
    }
    #endregion
    #region Form & model Events
    /// <summary>
    /// Fires only in gather mode 1, and it may move to the next window if the selected one closed.
    /// </summary>
    private void tGather_Tick(object sender, EventArgs e)
    {
      EnumFFXIWindows();
    }

    private void miSaveNow_Click(object sender, EventArgs e)
    {
      MagSetManager.Save();
      config.Save();

      MessageBox.Show("Configuration has been successfully written.", "Switch Monitor", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
    }
    /// <summary>
    /// The new set is created from the entered name and made active at once.
    /// </summary>
    private void miNewMagSet_Click(object sender, EventArgs e)
    {
      string setname;
      if (fInputBox.GetTextResult(out setname) == DialogResult.OK)
      {
        MagSet set = MagSetManager.CreateSet(setname);
        MagSetManager.ChangeSet(set);
      }
    }
    private void miChangeMagSet_SubItem_Click(object sender, EventArgs e)
    {
      try
      {
        ToolStripItem item = (ToolStripItem)sender;
        MagSet set = (MagSet)item.Tag;

        MagSetManager.ChangeSet(set);
      }
      catch (Exception ex)
      {
        Trace.WriteLine("Error changing set: " + ex.Message);
      }
    }
    private void miRemoveMagSet_SubItem_Click(object sender, EventArgs e)
    {
      try
      {
        // At least one set must remain, and the confirmation box defaults to No.
        if (MagSetManager.SetCount > 1)
        {
          ToolStripItem item = (ToolStripItem)sender;
          MagSet set = (MagSet)item.Tag;

          if (MessageBox.Show("Do you really wish to permanently remove the set '" + set.Name + "'?", "Switch Monitor", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
          {
            MagSetManager.RemoveSet(set);
          }
        }
        else
        {
          MessageBox.Show("There is only one set available and cannot be removed. Create a new set first if you wish to remove it.", "Switch Monitor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("Error removing set: " + ex.Message);
      }
    }
    #endregion
  }
}
