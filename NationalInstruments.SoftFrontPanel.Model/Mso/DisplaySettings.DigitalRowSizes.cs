namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface IDisplaySettings
    {
        /// <summary>Gets the height in pixels of a digital signal's row on the logic analyzer graph.</summary>
        IDoubleAttribute PixelsPerDigitalSignal { get; }

        /// <summary>Gets the space in pixels between the rows of digital signals.</summary>
        IDoubleAttribute PixelsBetweenDigitalSignals { get; }

        /// <summary>Gets the height in pixels of each line of an expanded bus.</summary>
        IDoubleAttribute PixelsPerBusLine { get; }

        /// <summary>Gets the space in pixels between the lines of an expanded bus.</summary>
        IDoubleAttribute PixelsBetweenBusLines { get; }
    }

    internal sealed partial class DisplaySettings
    {
        /// <summary>
        /// Minimum, maximum and value are equal and the attribute is read-only, so the size never
        /// changes. No change handler is given.
        /// </summary>
        private static DoubleAttribute Pixels(double value) =>
            new DoubleAttribute(null, value, value, value, new AttributeUnits("px")) { Access = AttributeAccess.ReadOnly };

        IDoubleAttribute IDisplaySettings.PixelsPerDigitalSignal { get; } = Pixels(20);

        IDoubleAttribute IDisplaySettings.PixelsBetweenDigitalSignals { get; } = Pixels(4);

        /// <summary>
        /// Bus lines are tighter than signal rows: 16 + 2 pixels against 20 + 4.
        /// </summary>
        IDoubleAttribute IDisplaySettings.PixelsPerBusLine { get; } = Pixels(16);

        IDoubleAttribute IDisplaySettings.PixelsBetweenBusLines { get; } = Pixels(2);
    }
}
