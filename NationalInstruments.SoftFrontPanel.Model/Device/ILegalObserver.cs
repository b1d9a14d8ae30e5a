namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ILegalObserver
    {
        /// <summary>Shows the licence agreement; returns whether the user accepts it.</summary>
        bool OnLicenseAgreementRequired(ILegal legal);
    }
}
