/*
 * Wraps an MSO measurement for display together with the channel it belongs to and an optional
 * color key for that channel. Most properties read model attributes on each get. TooltipImage
 * looks up an application-wide resource by a name the model supplies. AttributeActionList is state
 * held only by this wrapper and set from outside.
 */
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableMsoMeasurement : ObservableModelObject<IMsoMeasurement>
    {
        private readonly string channelColorKey;
        private readonly IChannel channel;

        internal ObservableMsoMeasurement(IMsoMeasurement modelObject, IChannel channel, string channelColorKey = null)
            : base(modelObject)
        {
            // The channel is required; channelColorKey may be left null.
            Verifier.VerifyArgumentIsNotNull(channel, "channel");
            this.channelColorKey = channelColorKey;
            this.channel = channel;
        }

        public string GroupName
        {
            get
            {
                return ModelObject.GroupName.CurrentValue;
            }
        }

        public bool MeasurementEnabled
        {
            get
            {
                // Reports the measurement attribute's availability rather than a separate enabled
                // flag.
                return ModelObject.Measurement.Available;
            }
        }

        public string FormattedAttribute
        {
            get
            {
                return ModelObject.Measurement.FormattedValueWithUnits;
            }
        }

        public double ValueWidth
        {
            get
            {
                // The width is computed by AttributeUtility from the measurement attribute, so it
                // follows that attribute's value.
                return AttributeUtility.CalculateMinWidth(ModelObject.Measurement, 5);
            }
        }

        public string ChannelColorKey
        {
            get
            {
                return this.channelColorKey;
            }
        }

        public string Name
        {
            get
            {
                return ModelObject.Name.CurrentValue;
            }
        }

        public ControlTemplate TooltipImage
        {
            get
            {
                // Yields null when the resource is absent or is not a ControlTemplate, because of
                // the as cast.
                return Application.Current.Resources[ModelObject.TooltipIconName.CurrentValue] as ControlTemplate;
            }
        }

        public string FavoriteName
        {
            get
            {
                // The favorite label uses the model's ShortName attribute, not Name.
                return ModelObject.ShortName.CurrentValue;
            }
        }

        public bool IsFavorite
        {
            get
            {
                return ModelObject.Favorite.CurrentValue;
            }
        }

        public AttributeActionList AttributeActionList { get; set; }

        internal IChannel Channel
        {
            get
            {
                return channel;
            }
        }

        internal IMsoMeasurementIndicators MeasurementIndicators
        {
            get
            {
                return ModelObject.MeasurementIndicators;
            }
        }
    }
}
