namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A trigger that watches one analog input against a level.</summary>
    public partial interface ISingleChannelTriggerSource : ITriggerChannelSource
    {
        IEnumAttribute<TriggerTerminalName> Terminal { get; }

        /// <summary>Gets the channel of <see cref="Terminal"/>.</summary>
        IChannel Channel { get; }

        IDoubleAttribute AnalogTriggerLevel { get; }

        /// <summary>Sets the level from one shown on the graph, which includes the channel's vertical offset.</summary>
        void UpdateAnalogTriggerLevel(double level);

        /// <summary>Sets the level halfway between the lowest and highest value last acquired on the channel.</summary>
        void CenterAnalogTriggerLevel();
    }
}
