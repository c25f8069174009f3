using System;
using BelveNex.Plugins.Dissection.Runtime.InputSimulatorText;
using BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Core;
using BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native;
using Xunit;

namespace BelveNex.Plugins.Dissection.Tests
{
    /// <summary>Key states read through the adaptor on the keyboard stand-in (libuser32.so), keys sent through the dispatcher.</summary>
    public class InputSimulatorTests
    {
        private readonly WindowsInputDeviceStateAdaptor keys = new WindowsInputDeviceStateAdaptor();

        /// <summary>
        /// The dispatcher type is looked up by name in the adaptor's assembly and namespace.
        /// Renaming or moving it shows up only when the tests run.
        /// </summary>
        private readonly IInputMessageDispatcher dispatcher = (IInputMessageDispatcher)Activator.CreateInstance(
            typeof(WindowsInputDeviceStateAdaptor).Assembly.GetType(typeof(WindowsInputDeviceStateAdaptor).Namespace + ".WindowsInputMessageDispatcher"));

        /// <summary>
        /// Type 1 is keyboard input and flag 2 marks a key-up, as in the Win32 SendInput
        /// structures.
        /// </summary>
        private static INPUT Key(VirtualKeyCode key, bool up = false)
            => new INPUT { Type = 1, Data = new INPUTDATA { Keyboard = new KEYBDINPUT { KeyCode = (ushort)key, Flags = up ? 2u : 0u } } };

        [Fact]
        public void KeyIsDownAfterItsKeyDownAndUpAfterItsKeyUp()
        {
            dispatcher.DispatchInput([Key(VirtualKeyCode.VK_A)]);
            Assert.True(keys.IsKeyDown(VirtualKeyCode.VK_A));
            Assert.True(keys.IsHardwareKeyDown(VirtualKeyCode.VK_A));
            // A is not a lock key, so it never reads as toggled on.
            Assert.False(keys.IsTogglingKeyInEffect(VirtualKeyCode.VK_A));

            dispatcher.DispatchInput([Key(VirtualKeyCode.VK_A, true)]);
            Assert.True(keys.IsKeyUp(VirtualKeyCode.VK_A));
            Assert.True(keys.IsHardwareKeyUp(VirtualKeyCode.VK_A));
        }

        [Fact]
        public void EachPressOfALockKeyTogglesIt()
        {
            // The lock state is compared with how it started rather than assumed to be off.
            var before = keys.IsTogglingKeyInEffect(VirtualKeyCode.CAPITAL);
            dispatcher.DispatchInput([Key(VirtualKeyCode.CAPITAL), Key(VirtualKeyCode.CAPITAL, true)]);
            Assert.NotEqual(before, keys.IsTogglingKeyInEffect(VirtualKeyCode.CAPITAL));
            Assert.True(keys.IsKeyUp(VirtualKeyCode.CAPITAL));

            // A second press and release restores the starting state.
            dispatcher.DispatchInput([Key(VirtualKeyCode.CAPITAL), Key(VirtualKeyCode.CAPITAL, true)]);
            Assert.Equal(before, keys.IsTogglingKeyInEffect(VirtualKeyCode.CAPITAL));
        }

        [Fact]
        public void DispatcherRejectsNullAndEmptyInput()
        {
            Assert.Throws<ArgumentNullException>(() => dispatcher.DispatchInput(null));
            // A null array and an empty one are refused with different exception types.
            Assert.Throws<ArgumentException>(() => dispatcher.DispatchInput([]));
        }

        [Fact]
        public void DispatcherFailsWhenNotEveryEventIsTaken()
        {
            // The stand-in is a keyboard alone: it takes the key-up, then stops at the mouse event.
            var error = Assert.Throws<Exception>(() => dispatcher.DispatchInput([Key(VirtualKeyCode.VK_A, true), new INPUT { Type = 0 }]));
            Assert.Contains("not sent successfully", error.Message);
        }
    }
}
