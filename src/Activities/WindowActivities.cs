namespace BelveNex.Plugins.Dissection.Activities.Window
{
    // The window activities; each runtime names the one it executes.
    public class BamCloseActivity { }
    /// <summary>
    /// As with the browser activities, the classes are empty, so only their names and namespace
    /// matter.
    /// </summary>
    public class BamFocusActivity { }
    public class BamHideActivity { }
    public class BamMaximizeActivity { }
    public class BamMinimizeActivity { }
    public class BamMoveActivity { }
    public class BamResizeActivity { }
    public class BamRestoreActivity { }
    public class BamUnhideActivity { }
    public class BamWaitActivity { }
    public class BamWindowExistsActivity { }
    public class LoopWindowsActivity { }
    public class WindowListActivity { }
}
