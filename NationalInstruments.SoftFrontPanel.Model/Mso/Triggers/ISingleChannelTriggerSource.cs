namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A trigger that watches one analog input against a level.</summary>
    public partial interface ISingleChannelTriggerSource : ITriggerChannelSource
    {
        IEnumAttribute<TriggerTerminalName> Terminal { get; }

        /// <summary>Gets the channel of <see cref="Terminal"/>.</summary>
        IChannel Channel { get; }

        IDoubleAttribute AnalogTriggerLevel { get; }

        void UpdateAnalogTriggerLevel(double level);

        /// <summary>Sets the level halfway between the lowest and highest value last acquired on the channel.</summary>
        void CenterAnalogTriggerLevel();
    }
}
