using BelveNex.Plugins.Dissection.Runtime.InputSimulatorText.Native;

namespace BelveNex.Plugins.Dissection.Runtime.InputSimulatorText
{
    /// <summary>Sends input events to the system.</summary>
    public interface IInputMessageDispatcher
    {
        void DispatchInput(INPUT[] inputs);
    }
}
