namespace BelveNex.Resources.Plugins.Web
{
    /// <summary>
    /// The browser steps' log and error texts. A name ending in _f is a format string whose
    /// placeholders its callers fill.
    /// </summary>
    public static class R
    {
        /// <summary>
        /// As in the plug-in's other R, these are const and compiled into their callers, so a
        /// changed text needs those callers rebuilt.
        /// </summary>
        public const string ActivityRunningBrowserBack = "Going back a page.";
        public const string ActivityRunningBrowserCheck_f = "Setting the check box.";
        public const string ActivityRunningBrowserClose = "Closing the browser.";
        public const string ActivityRunningBrowserCloseOtherTabs = "Closing the other tabs.";
        public const string ActivityRunningBrowserCloseTab = "Closing the tab.";
        public const string ActivityRunningBrowserDuplicateTab = "Duplicating the tab.";
        public const string ActivityRunningBrowserExtractSource_f = "Extracting the page source into {0}.";
        public const string ActivityRunningBrowserExtractTable_f = "Extracting the table into the dataset {0}.";
        public const string ActivityRunningBrowserForward = "Going forward a page.";
        /// <summary>
        /// {0} is what is read from each match and {1} the dataset that receives it.
        /// </summary>
        public const string ActivityRunningBrowserGetMulti_f = "Getting {0} of each match into the dataset {1}.";
        public const string ActivityRunningBrowserGetSingle_f = "Getting {0} into {1}.";
        /// <summary>
        /// {0} takes the session and {1} where the address goes.
        /// </summary>
        public const string ActivityRunningBrowserGetUrl_f = "Getting the address of session {0} into {1}.";
        public const string ActivityRunningBrowserInjectingJavaScript = "Running the script on the page.";
        public const string ActivityRunningBrowserMatching = "Finding matching elements.";
        public const string ActivityRunningBrowserNavigate_f = "Going to {0}.";
        public const string ActivityRunningBrowserNewTab = "Opening a new tab.";
        public const string ActivityRunningBrowserOpen_f = "Opening {0} in {1}.";
        public const string ActivityRunningBrowserRefresh = "Reloading the page.";
        public const string ActivityRunningBrowserSet_f = "Setting {0} to {1}.";
        public const string ActivityRunningBrowserState = "Waiting for the page to finish loading.";
        public const string ActivityRunningBrowserStateCustomWait_f = "Waiting {0} more seconds.";
        public const string ActivityRunningBrowserTrigger = "Clicking the element.";
        public const string ActivityRunningBrowserSelectListItem_f = "Selecting an item in session {0}.";
        public const string ActivityRunningBrowserSwitchTab = "Switching tabs.";
        public const string BrowserWaiting = "Waiting for the page to load.";
        public const string ErrorBrowserActionParamNotIndex = "The item parameter is not a position number.";
        public const string ErrorBrowserAutoObjectCreateFailed = "The browser could not be started or attached to.";
        public const string ErrorBrowserClosed_f = "The browser of session {0} is closed.";
        public const string ErrorBrowserDefaultExecFailed_f = "The default browser could not be started: {0}";
        public const string ErrorBrowserElementNotFound = "The element was not found.";
        public const string ErrorBrowserElementNotSupportMultiselect = "The list does not allow several selected items.";
        public const string ErrorBrowserExecFailed_f = "The browser could not be started: {0}";
        public const string ErrorBrowserIndexOutOfRange = "The item position is out of range.";
        public const string ErrorBrowserMatchMissing = "No window handle, title or URL to match was given.";
        public const string ErrorBrowserMultiMatches = "More than one element matched; the first is used.";
        public const string ErrorBrowserNoCriteria = "No search criteria were given.";
        public const string ErrorBrowserNoMatches = "No element matched.";
        public const string ErrorBrowserNoMatchingItem_f = "No item contains '{0}'.";
        public const string ErrorBrowserNoMatchingItems_f = "No items contain '{0}'.";
        public const string ErrorBrowserNoScriptFileSelected = "No script or script file was given.";
        public const string ErrorBrowserNotCheckbox = "The element is not a check box.";
        /// <summary>
        /// Argument order matters: the match number asked for comes first, the count found second.
        /// </summary>
        public const string ErrorBrowserNotEnoughMatches_f = "Match {0} was asked for, but only {1} elements matched.";
        public const string ErrorBrowserNotFound = "The browser is not installed.";
        public const string ErrorBrowserNotList = "The element is not a list.";
        public const string ErrorBrowserNotMenu = "The element is not a menu.";
        public const string ErrorBrowserNotTable = "The element is not a table.";
        public const string ErrorBrowserPageLoadFailed = "The page failed to load.";
        /// <summary>
        /// SwitchTab fills {0} with the text it searched for, which may be null.
        /// </summary>
        public const string ErrorBrowserTabNotFound_f = "No tab matches '{0}'.";
        public const string ErrorBrowserUnsupported = "This browser cannot be driven.";
        public const string ErrorBrowserWaitFailed = "The page did not finish loading in time.";
        public const string ErrorBrowserWindowNotFound = "No matching browser window was found.";
        public const string ErrorIENotSupported = "This step does not drive Internet Explorer.";
        public const string ExtensionFileDuplicated = "The extension {0} is listed more than once.";
        public const string InjectJavaScriptFileNotFound = "The script file {0} could not be read.";
        public const string LogWaitingHours_f = "Waiting {0} hours.";
        public const string LogWaitingMilliseconds_f = "Waiting {0} milliseconds.";
        public const string LogWaitingMinutes_f = "Waiting {0} minutes.";
        public const string LogWaitingSeconds_f = "Waiting {0} seconds.";
    }
}
