/*
 * Listener interface that is handed an SPI bus whose lines changed.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ISpiBusObserver
    {
        void OnDigitalChannelsChanged(ISpiBus spiBus);
    }
}
