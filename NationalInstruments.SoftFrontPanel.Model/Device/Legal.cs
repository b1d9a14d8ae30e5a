namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The licence agreement; an acceptance persists on this computer, a refusal is not recorded.</summary>
    internal sealed class Legal : ILegal
    {
        private const string AcceptedKey = "LicenseAgreementAccepted";

        public ILegalObserver Observer { get; set; }

        /// <summary>Returns whether the agreement is accepted, asking the observer until it is.</summary>
        internal bool EnsureAccepted()
        {
            if (LocalSettings.Get(AcceptedKey) == bool.TrueString)
            {
                return true;
            }
            if (Observer?.OnLicenseAgreementRequired(this) != true)
            {
                return false;
            }
            LocalSettings.Set(AcceptedKey, bool.TrueString);
            return true;
        }
    }
}
