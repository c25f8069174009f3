using System;
using System.Runtime.InteropServices;
using BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native;

namespace BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Core
{
    internal class WindowsInputMessageDispatcher : IInputMessageDispatcher
    {
        public void DispatchInput(INPUT[] inputs)
        {
            // A null or empty array is rejected before the native call, so SendInput is never
            // asked to send zero events.
            if (inputs == null)
                throw new ArgumentNullException("inputs");
            if (inputs.Length == 0)
                throw new ArgumentException("The input array was empty", "inputs");

            // The structure size is passed so the native side can check the INPUT layout; a
            // mismatch makes the call insert nothing.
            var successful = NativeMethods.SendInput((uint)inputs.Length, inputs, Marshal.SizeOf(typeof(INPUT)));

            // SendInput returns the number of events it inserted, so any count below the array
            // length means the input was partly or wholly blocked.
            if (successful != inputs.Length)
                throw new Exception(
                    "Some simulated input commands were not sent successfully. The most common reason for this happening are the security features of Windows including User Interface Privacy Isolation (UIPI). Your application can only send commands to applications of the same or lower elevation. Similarly certain commands are restricted to Accessibility/UIAutomation applications. Refer to the project home page and the code samples for more information.");
        }
    }
}
