using System.Runtime.InteropServices;

namespace BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native
{
    /// <summary>The user32 keyboard functions.</summary>
    internal static class NativeMethods
    {
        /// <summary>High bit: the key is down; low bit: it is toggled.</summary>
        [DllImport("user32.dll")]
        public static extern short GetKeyState(int virtualKeyCode);

        /// <summary>High bit: the key is down now.</summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(int virtualKeyCode);

        /// <summary>Inserts the events; returns how many it inserted.</summary>
        [DllImport("user32.dll")]
        public static extern uint SendInput(uint numberOfInputs, INPUT[] inputs, int sizeOfInputStructure);
    }
}
