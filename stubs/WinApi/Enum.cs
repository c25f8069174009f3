// Stand-in for the maker's Win32 wrapper: the Win32 constants that its functions take.
using System;

namespace BelveNex.Utilities.WinApi.Enum
{
    /// <summary>ShowWindow commands.</summary>
    public enum SW
    {
        HIDE = 0,
        SHOWNORMAL = 1,
        SHOWMINIMIZED = 2,
        SHOWMAXIMIZED = 3,
        SHOW = 5,
        MINIMIZE = 6,
        RESTORE = 9
    }

    /// <summary>Window messages.</summary>
    public static class WM
    {
        public const uint CLOSE = 0x0010;
        public const uint QUIT = 0x0012;
        public const uint MDIDESTROY = 0x0221;
        public const uint MDIACTIVATE = 0x0222;
        public const uint MDIRESTORE = 0x0223;
        public const uint MDIMAXIMIZE = 0x0225;
        public const uint MDIGETACTIVE = 0x0229;
    }

    /// <summary>SetWindowPos flags.</summary>
    [Flags]
    public enum SWP : uint
    {
        NOSIZE = 0x0001,
        NOMOVE = 0x0002,
        NOZORDER = 0x0004,
        NOACTIVATE = 0x0010,
        NOOWNERZORDER = 0x0200
    }

    /// <summary>GetAncestor flags.</summary>
    public enum GA : uint
    {
        PARENT = 1,
        ROOT = 2,
        ROOTOWNER = 3
    }

    [Flags]
    public enum ExtendedWindowStyles : uint
    {
        MDICHILD = 0x00000040
    }
}
