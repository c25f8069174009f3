namespace BelveNex.Plugins.Dissection.Activities.BrowserSelenium
{
    // The Selenium browser activities; each runtime names the one it executes.
    public class AttachActivity { }
    /// <summary>
    /// These classes have no members, so only the types themselves are used; their names and
    /// namespace are what other code relies on.
    /// </summary>
    public class BackActivity { }
    public class CheckActivity { }
    public class CloseActivity { }
    public class CloseOtherTabsActivity { }
    public class CloseTabActivity { }
    public class DuplicateTabActivity { }
    public class ExtractSourceActivity { }
    public class ExtractTableActivity { }
    public class ForwardActivity { }
    public class GetActivity { }
    public class GetUrlActivity { }
    public class InjectJavaScriptActivity { }
    public class NavigateActivity { }
    public class NewTabActivity { }
    public class OpenActivity { }
    public class RefreshActivity { }
    public class SelectListItemActivity { }
    public class SelectMenuItemActivity { }
    public class SwitchTabActivity { }
}
