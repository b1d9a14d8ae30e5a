namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>A measurement of a channel, computed on every acquisition.</summary>
    public partial interface IMsoMeasurement
    {
        IStringAttribute Name { get; }

        IStringAttribute ShortName { get; }

        /// <summary>Gets the name of the section the measurement is listed in.</summary>
        IStringAttribute GroupName { get; }

        /// <summary>Gets the resource key of the image that explains the measurement.</summary>
        IStringAttribute TooltipIconName { get; }

        /// <summary>Gets the value; it is unavailable (NaN) when the record does not allow it.</summary>
        IDoubleAttribute Measurement { get; }

        /// <summary>Gets whether the measurement is shown (added by the user).</summary>
        IBooleanAttribute Favorite { get; }

        IMsoMeasurementIndicators MeasurementIndicators { get; }

        void UpdateIsFavorite(bool favorite);
    }

    /// <summary>The measurements of a channel.</summary>
    public interface IMsoMeasurements
    {
        System.Collections.ObjectModel.ReadOnlyCollection<IMsoMeasurement> AllMeasurements { get; }

        /// <summary>Gets a counter that changes each time the measurements are computed.</summary>
        IIntegerAttribute MeasurementsUpdated { get; }
    }

    /// <summary>The measurements of an analog, math, FFT or reference channel.</summary>
    public interface IAnalogMeasurements : IMsoMeasurements
    {
    }
}
