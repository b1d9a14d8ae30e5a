/*
 * Holds the display strings for one cursor readout: its name, its number, a main value and a
 * secondary plot value. Each setter raises a property change notification. Values come from
 * formatting double attributes through an ICursorIndicatorFormat. The static constructor creates
 * two shared formats once: one shows a single value with an empty secondary, and one shows the
 * secondary in parentheses. Values that are NaN or infinite are replaced with a localized
 * placeholder.
 */
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Linq.Expressions;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Updatable indicator for a single cursor in a cursor group.
    /// </summary>
    internal sealed class CursorIndicator : NotifyPropertyChangedBase
    {
        #region Private Fields

        private string value;
        private string plotValue;
        private string indicatorName;
        private int cursorNumber;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the CursorIndicator class.
        /// </summary>
        /// <param name="indicatorName">
        ///     Name of the indicator.
        /// </param>
        /// <param name="cursorNumber">
        /// Cursor number for the indicator.
        /// </param>
        /// <param name="formatInformation">
        /// Format of how the indicator should look.
        /// </param>
        internal CursorIndicator(string indicatorName, int cursorNumber, ICursorIndicatorFormat formatInformation)
        {
            // Goes through the property setters, so notifications are raised even during
            // construction.
            this.IndicatorName = indicatorName;
            this.CursorNumber = cursorNumber;
            this.FormatInformation = formatInformation;
        }

        #endregion

        #region Static constructor

        /// <summary>
        /// Both formats are created once and shared by every indicator, since they hold no state.
        /// </summary>
        static CursorIndicator()
        {
            SingleValueFormat = new SingleValueCursorIndicatorFormat();
            ValueWithSubordinateFormat = new ValueWithSubordinateCursorIndicatorFormat();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets or sets the name of the indicator.
        /// </summary>
        public string IndicatorName
        {
            get
            {
                return this.indicatorName;
            }
            set
            {
                this.indicatorName = value;
                this.NotifyPropertyChanged(() => this.IndicatorName);
            }
        }

        /// <summary>
        /// Gets or sets value to display first.
        /// </summary>
        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
                this.NotifyPropertyChanged(() => this.Value);
            }
        }

        /// <summary>
        /// Gets or sets value to plot as secondary information.
        /// </summary>
        public string PlotValue
        {
            get
            {
                return this.plotValue;
            }
            set
            {
                this.plotValue = value;
                this.NotifyPropertyChanged(() => this.PlotValue);
            } 
        }

        /// <summary>
        /// Gets the index of the cursor indicator.
        /// </summary>
        public int CursorNumber
        {
            get
            {
                return this.cursorNumber;
            }
            // The setter is private, so the cursor number is fixed after construction.
            private set
            {
                this.cursorNumber = value;
                this.NotifyPropertyChanged(() => this.CursorNumber);
            }
        }

        internal static ICursorIndicatorFormat SingleValueFormat
        {
            get; private set;
        }

        internal static ICursorIndicatorFormat ValueWithSubordinateFormat
        {
            get; private set;
        }

        /// <summary>
        /// Can be swapped at run time; the next Update call uses the new format strings.
        /// </summary>
        internal ICursorIndicatorFormat FormatInformation
        {
            get; set;
        }
        
        #endregion

        #region Value Udpates

        /// <summary>
        /// PlotValue becomes an empty string, so a stale secondary value does not remain on screen.
        /// </summary>
        internal void UpdateFirstValueAndClearSecondValue(IDoubleAttribute value)
        {
            this.Value = FormatAttribute(this.FormatInformation.FirstValueFormat, value);
            this.PlotValue = string.Empty;
        }

        /// <summary>
        /// Example with ValueWithSubordinateFormat: first "1.5 V" and second "3 ms" give Value "1.5
        /// V" and PlotValue "(3 ms)". With SingleValueFormat, the secondary format is empty, so
        /// PlotValue becomes "".
        /// </summary>
        internal void UpdateValues(IDoubleAttribute firstValue, IDoubleAttribute secondValue)
        {
            this.Value = FormatAttribute(this.FormatInformation.FirstValueFormat, firstValue);

            this.PlotValue = FormatAttribute(this.FormatInformation.SecondValueFormat, secondValue);
        }

        internal void UpdateValues(IDoubleAttribute firstValue, string secondValue)
        {
            this.Value = FormatAttribute(this.FormatInformation.FirstValueFormat, firstValue);

            // The text is inserted as-is, with no NaN or infinity check, because no double is
            // involved.
            this.PlotValue = string.Format(this.FormatInformation.SecondValueFormat, secondValue);
        }

        #endregion

        #region Private helper functions

        /// <summary>
        /// A NaN, positive or negative infinity is shown as the localized placeholder; any other
        /// value uses the attribute's own formatted text with units.
        /// </summary>
        private string FormatAttribute(string formatString, IDoubleAttribute attribute)
        {
            if (double.IsNaN(attribute.CurrentValue) || double.IsInfinity(attribute.CurrentValue))
            {
                return string.Format(formatString, Strings.NullValueStringForCursorsAndMeasurements);
            }

            return string.Format(formatString, attribute.FormattedValueWithUnits);
        }

        #endregion

        #region Indicator formats

        private sealed class SingleValueCursorIndicatorFormat : ICursorIndicatorFormat
        {
            string ICursorIndicatorFormat.FirstValueFormat
            {
                get { return "{0}"; }
            }

            /// <summary>
            /// An empty format string makes string.Format return an empty string whatever the
            /// argument, so the secondary slot stays blank.
            /// </summary>
            string ICursorIndicatorFormat.SecondValueFormat
            {
                get { return string.Empty; }
            }
        }

        private sealed class ValueWithSubordinateCursorIndicatorFormat : ICursorIndicatorFormat
        {
            string ICursorIndicatorFormat.FirstValueFormat
            {
                get { return "{0}"; }
            }
            string ICursorIndicatorFormat.SecondValueFormat
            {
                // Wraps the secondary value in parentheses so it reads as subordinate to the
                // first.
                get { return "({0})"; }
            }
        }

        #endregion
    }
}
