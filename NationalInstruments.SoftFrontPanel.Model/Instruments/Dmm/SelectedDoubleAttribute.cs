using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// One numeric attribute that shows whichever of several attributes a selector picks (e.g. a reading whose
    /// units follow the measurement type); those attributes tell their changes as changes of this one.
    /// </summary>
    internal sealed class SelectedDoubleAttribute : IDoubleAttribute
    {
        private readonly Func<DoubleAttribute> selected;

        public SelectedDoubleAttribute(Func<DoubleAttribute> selected)
        {
            this.selected = selected;
        }

        private DoubleAttribute Selected => selected();

        public bool Available => Selected.Available;

        public AttributeAccess Access => Selected.Access;

        public double CurrentValue
        {
            get => Selected.CurrentValue;
            set => Selected.CurrentValue = value;
        }

        public double Minimum => Selected.Minimum;

        public double Maximum => Selected.Maximum;

        public AttributeUnits Units => Selected.Units;

        public string FormatString => Selected.FormatString;

        public int NumberOfDigits => Selected.NumberOfDigits;

        public bool CurrentValueIsUncertain => Selected.CurrentValueIsUncertain;

        public string FormattedValue => Selected.FormattedValue;

        public string FormattedUnits => Selected.FormattedUnits;

        public string FormattedValueWithUnits => Selected.FormattedValueWithUnits;
    }
}
