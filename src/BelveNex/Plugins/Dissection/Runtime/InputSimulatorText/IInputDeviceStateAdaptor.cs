using BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native;

namespace BelveNex.Plugins.Dissection.Runtime.InputSimulatorText
{
    /// <summary>Reads the state of the keyboard's keys.</summary>
    public interface IInputDeviceStateAdaptor
    {
        /// <summary>Whether the key is down, as the thread's message queue sees it.</summary>
        bool IsKeyDown(VirtualKeyCode keyCode);

        bool IsKeyUp(VirtualKeyCode keyCode);

        /// <summary>Whether the key is physically down at the time of the call.</summary>
        bool IsHardwareKeyDown(VirtualKeyCode keyCode);

        bool IsHardwareKeyUp(VirtualKeyCode keyCode);

        /// <summary>Whether a toggling key (CapsLock, NumLock, ScrollLock) is on.</summary>
        bool IsTogglingKeyInEffect(VirtualKeyCode keyCode);
    }
}
