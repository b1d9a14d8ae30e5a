namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ISpiBus : ISoftwareBus
    {
        IDigitalChannelSource Clock { get; }

        IDigitalChannelSource Data { get; }

        IDigitalChannelSource ChipSelect { get; }

        IEnumAttribute<BitOrder> BitOrder { get; }

        IEnumAttribute<ChipSelectPolarity> ChipSelectPolarity { get; }

        /// <summary>Gets the clock edge on which data is sampled (SPI mode 0 and 3: rising).</summary>
        IEnumAttribute<TriggerEdge> ClockEdge { get; }

        IEnumAttribute<long> WordSizeInBits { get; }

        /// <summary>Gets the clock pause, in seconds, that ends a word when there is no chip select.</summary>
        IDoubleAttribute ChipSelectIdleTime { get; }

        ISpiBusObserver Observer { get; set; }

        /// <summary>Applies a new <see cref="ChipSelectPolarity"/> to the availability of the chip select settings.</summary>
        void OnUpdateChipSelectPolarity();
    }
}
