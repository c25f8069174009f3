namespace BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native
{
    /// <summary>Win32 virtual-key codes.</summary>
    public enum VirtualKeyCode : ushort
    {
        /// <summary>
        /// Each value must equal its Win32 code, so none may be renumbered.
        /// </summary>
        CAPITAL = 0x14,
        VK_A = 0x41,
        NUMLOCK = 0x90,
        SCROLL = 0x91
    }
}
