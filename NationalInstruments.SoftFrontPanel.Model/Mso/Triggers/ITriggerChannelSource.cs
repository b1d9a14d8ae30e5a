namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ITriggerChannelSource
    {
        /// <summary>Gets the trigger type the user chose.</summary>
        IEnumAttribute<TriggerType> DesiredType { get; }

        /// <summary>Gets the trigger type in effect.</summary>
        IEnumAttribute<TriggerType> CoercedType { get; }
    }
}
