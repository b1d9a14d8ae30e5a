namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The state of a digital line at a cursor.</summary>
    public enum DigitalState
    {
        Low,
        High,
        NotPresent
    }

    public static class DigitalStateExtensions
    {
        /// <summary>Gets the one-character text of a state: 0, 1 or X.</summary>
        public static string GetDisplayString(this DigitalState state) =>
            state == DigitalState.Low ? "0" : state == DigitalState.High ? "1" : "X";
    }
}
