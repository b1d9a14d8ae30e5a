/*
 * Exposes an I2C software bus's clock and data line sources and its address display format.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface II2cBus : ISoftwareBus
    {
        IDigitalChannelSource Clock { get; }

        IDigitalChannelSource Data { get; }

        IEnumAttribute<DataDisplayFormatType> AddressDisplayFormat { get; }
    }
}
