/*
 * Specialises the bus wrapper for software buses. It reports the enabled state from
 * EnabledHistory, maps the bus type to a localized short or long name, and collapses list entries
 * whose model object is a category header.
 */
using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableSoftwareBus : ObservableMsoBusBase<ISoftwareBus>
    {
        public ObservableSoftwareBus(ISoftwareBus softwareBus)
            : base(softwareBus)
        {
        }

        public override bool Enabled
        {
            get
            {
                return ModelObject.EnabledHistory.CurrentValue;
            }
        }

        public BusType BusType
        {
            get
            {
                return ModelObject.BusType;
            }
        }

        public string BusTypeName
        {
            get
            {
                // Bus types other than I2C, Parallel and Spi fall through and get a null name.
                switch (BusType)
                {
                    case BusType.I2C:
                        return Resources.Strings.I2cShort;
                    case BusType.Parallel:
                        return Resources.Strings.ParallelLong;
                    case BusType.Spi:
                        return Resources.Strings.SpiShort;
                }
                return null;
            }
        }

        public Visibility ShowInListBox
        {
            get
            {
                // Model objects that are SoftwareBusCategoryHeader instances are collapsed; every
                // other object is visible.
                if (ModelObject as SoftwareBusCategoryHeader == null)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }
    }
}
