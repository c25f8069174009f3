namespace BelveNex.Plugins.Dissection
{
    /// <summary>Error codes of the steps on windows and their objects; where the steps name one error two ways, both names share a value.</summary>
    public enum ActiveAccessibilityError
    {
        ObjectNotFound = 1,
        ElementNotFound = ObjectNotFound,
        NoWindowFound = 2,
        WINDOW_NOT_FOUND = NoWindowFound,
        ObjectNotValid = 3,
        INVALID_OBJECT = ObjectNotValid,
        ObjectIsNotSelected = 4,
        OBJECT_SELECT_NONE = ObjectIsNotSelected,
        CannotCheck = 5,
        CannotSelect = 6,
        CannotSetState = 7,
        CANCEL = 8,
        InvalidParameter = 9
    }

    /// <summary>Error codes of the window steps.</summary>
    public enum WindowError
    {
        CannotCloseWindow = 101,
        CannotFocusWindow = 102,
        FailedToActivateWindow = CannotFocusWindow,
        FailedToResizeWindow = 103,
        FailedToMoveWindow = 104
    }
}
