namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDigitalGlitchChannel
    {
        /// <summary>Gets whether glitches on this line trigger.</summary>
        IBooleanAttribute Enabled { get; }

        IMsoDigitalChannel SourceChannel { get; }
    }
}
