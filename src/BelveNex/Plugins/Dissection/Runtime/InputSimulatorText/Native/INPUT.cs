using System;
using System.Runtime.InteropServices;

namespace BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native
{
    /// <summary>One input event for SendInput, in the Win32 layout.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INPUT
    {
        /// <summary>0 mouse, 1 keyboard, 2 hardware.</summary>
        public uint Type;
        public INPUTDATA Data;
    }

    /// <summary>The event itself: the union of the three kinds.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct INPUTDATA
    {
        [FieldOffset(0)] public MOUSEINPUT Mouse;
        [FieldOffset(0)] public KEYBDINPUT Keyboard;
        [FieldOffset(0)] public HARDWAREINPUT Hardware;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MOUSEINPUT
    {
        public int X;
        public int Y;
        public uint MouseData;
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct KEYBDINPUT
    {
        public ushort KeyCode;
        public ushort Scan;
        /// <summary>KEYEVENTF_ flags; 2 is key-up.</summary>
        public uint Flags;
        public uint Time;
        public IntPtr ExtraInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct HARDWAREINPUT
    {
        public uint Msg;
        public ushort ParamL;
        public ushort ParamH;
    }
}
