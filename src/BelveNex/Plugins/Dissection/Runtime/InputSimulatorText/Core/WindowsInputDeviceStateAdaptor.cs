using BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native;

namespace BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Core
{
    public class WindowsInputDeviceStateAdaptor : IInputDeviceStateAdaptor
    {
        public bool IsKeyDown(VirtualKeyCode keyCode)
        {
            // GetKeyState returns a short whose high-order bit is set while the key is down, so a
            // negative value means down. It reflects the thread's message-queue view, not the live
            // hardware state.
            var result = Native.NativeMethods.GetKeyState((ushort) keyCode);
            return result < 0;
        }

        public bool IsKeyUp(VirtualKeyCode keyCode)
        {
            return !this.IsKeyDown(keyCode);
        }

        public bool IsHardwareKeyDown(VirtualKeyCode keyCode)
        {
            // GetAsyncKeyState reads the physical key state at call time, independent of the
            // message queue; a negative result again means the high-order bit is set.
            var result = Native.NativeMethods.GetAsyncKeyState((ushort)keyCode);
            return result < 0;
        }

        public bool IsHardwareKeyUp(VirtualKeyCode keyCode)
        {
            return !this.IsHardwareKeyDown(keyCode);
        }

        public bool IsTogglingKeyInEffect(VirtualKeyCode keyCode)
        {
            var result = Native.NativeMethods.GetKeyState((ushort) keyCode);
            //If the high-order bit is 1, the key is down otherwise it is up.
            //If the low-order bit is 1, the key is toggled otherwise it is not toggled.
            return (result & 1) == 1;
        }
    }
}
