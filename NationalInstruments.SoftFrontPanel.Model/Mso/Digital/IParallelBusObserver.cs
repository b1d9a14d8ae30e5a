/*
 * Listener interface that is handed a parallel bus whose data lines changed.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IParallelBusObserver
    {
        void OnDigitalChannelsChanged(IParallelBus parallelBus);
    }
}
