namespace BelveNex.Plugins.Dissection.Activities.Interactivity
{
    // The activities of the steps on UI objects; each runtime names the one it executes.
    public class BamCheckActivity { }
    public class BamFocusActivity { }
    public class BamGetSelectedListItemActivity { }
    public class BamGetSelectedTreeItemActivity { }
    public class BamGetTextActivity { }
    public class BamLoopListActivity { }
    public class BamLoopTreeActivity { }
    public class BamMoveMouseToObjectActivity { }
    public class BamPressActivity { }
    public class BamSelectActivity { }
    public class BamSetSelectedListItemActivity { }
    public class BamSetSelectedTreeItemActivity { }
    public class BamSetTextActivity { }
}
