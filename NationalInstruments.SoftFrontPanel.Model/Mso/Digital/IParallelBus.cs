namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A bus whose value is its lines read together at each sample.</summary>
    public partial interface IParallelBus : ISoftwareBus
    {
        /// <summary>
        /// Gets or sets the observer told when the lines of the bus change.
        /// </summary>
        IParallelBusObserver Observer { get; set; }

        /// <summary>Adds a line as the new most significant bit.</summary>
        void AddDataChannel(IMsoDigitalChannel channel);

        void InsertDataChannel(IMsoDigitalChannel channel, int index);

        void RemoveDataChannel(IMsoDigitalChannel channel);

        void ReverseDataChannels();
    }
}
