namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The licence agreement: the device is not used before it is accepted; an acceptance persists.</summary>
    public partial interface ILegal
    {
        ILegalObserver Observer { get; set; }
    }
}
