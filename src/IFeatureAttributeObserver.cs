namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Begin and End bracket a batch of attribute-changed events, so work can wait until End.
    /// </summary>
    internal interface IFeatureAttributeObserver
    {
        /// <summary>
        /// Called immediately before Attributed Changed events for each feature attribute that changed.
        /// </summary>
        void OnChangeAttributesBegin();

        /// <summary>
        /// Called immediately after the last Attributed Changed event for each feature attribute.
        /// </summary>
        void OnChangeAttributesEnd();
    }
}
