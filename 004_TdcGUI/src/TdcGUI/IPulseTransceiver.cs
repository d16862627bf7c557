/*
 * Extends the base transceiver contract with one extra call, PushTrigger, alongside PushAll and
 * PullAll.
 */
namespace TdcGUI
{
    public interface IPulseTransceiver : IBaseTransceiver
    {
        void PushTrigger();
    }
}
