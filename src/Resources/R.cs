namespace BelveNex.Resources.Plugins.Dissection
{
    /// <summary>
    /// The plug-in's log and error texts. A name ending in _f is a format string whose placeholders
    /// its callers fill.
    /// </summary>
    public static class R
    {
        /// <summary>
        /// These are const, so the compiler copies their text into every assembly that uses them.
        /// An edited text reaches a caller only once that caller is rebuilt.
        /// </summary>
        public const string FindingMatchingWindows = "Finding matching windows.";
        public const string FindingMatchingObjects = "Finding matching objects.";
        public const string ErrorWindowNotFound = "No matching window was found.";
        public const string ClosingWindow = "Closing window.";
        public const string ErrorCannotCloseWindow_f = "The window could not be closed ({0}).";
        public const string FocusingWindow = "Focusing window.";
        public const string ErrorCannotFocusWindow = "The window could not be focused.";
        public const string HidingWindow = "Hiding window.";
        public const string UnhidingWindow = "Unhiding window.";
        public const string MaximizingWindow = "Maximizing window.";
        public const string MinimizingWindow = "Minimizing window.";
        public const string RestoringWindow = "Restoring window.";
        public const string ResizingWindow = "Resizing window.";
        public const string ErrorCannotResizeWindow = "The window could not be resized.";
        public const string MovingWindow = "Moving window.";
        public const string ErrorCannotMoveWindow = "The window could not be moved.";
        public const string WaitingForWindowOpen = "Waiting for the window to open.";
        public const string WaitingForWindowClose = "Waiting for the window to close.";
        public const string WaitingForWindowGainFocus = "Waiting for the window to gain focus.";
        public const string WaitingForWindowLoseFocus = "Waiting for the window to lose focus.";
        public const string CheckingWindowState = "Checking the window state.";
        public const string GettingWindowList = "Getting the window list.";
        public const string SortingItems = "Sorting items.";
        /// <summary>
        /// The placeholders appear out of order: {0} takes the setting's name and {1} its value,
        /// wherever they show in the text.
        /// </summary>
        public const string ErrorInvalidNumber_f = "The value '{1}' of {0} is not a whole number.";
        public const string ErrorObjectNotFound = "No matching object was found.";
        public const string ErrorObjectNotValid = "The object is not of a kind that this step works on.";
        public const string ErrorNoneSelected = "No item is selected.";
        public const string ErrorCannotCheck = "The object could not be checked or unchecked.";
        public const string ErrorCannotSelect = "The item could not be selected.";
        public const string ErrorCannotSetValue = "The object's text could not be set.";
        public const string NoMatchFound = "No item matches the pattern.";
        public const string IndexOutOFRange = "No item has that index.";
        public const string BringingWindowToFront = "Bringing the window to the front.";
        public const string PerformingAction = "Performing the action.";
        public const string FocusingItem = "Focusing the object.";
        public const string TraversingSelection = "Reading the selected items.";
        public const string GettingText = "Getting the text.";
        public const string RepositioningCursor = "Moving the mouse cursor to the object.";
        public const string PressingButton = "Pressing the object.";
        public const string SelectingItem = "Selecting the object.";
        public const string SettingText = "Setting the text.";
    }
}
