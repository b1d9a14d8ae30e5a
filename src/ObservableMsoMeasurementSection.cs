/*
 * Wraps an MSO measurement section that belongs to either an analog or a digital channel. It
 * exposes the section's names and type, writes NameAlias changes back to the model, and derives a
 * sort position from a static ordering of all analog channel names followed by all digital channel
 * names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableMsoMeasurementSection : ObservableModelObject<MsoMeasurementSection>
    {
        /// <summary>
        /// Holds every AnalogChannelName value followed by every DigitalChannelName value, boxed
        /// and in Enum.GetValues order. For example, with four analog values the first digital
        /// value sits at index 4.
        /// </summary>
        private static readonly IList<object> ChannelOrder;

        static ObservableMsoMeasurementSection()
        {
            IEnumerable<object> analogChannelNames = Enum.GetValues(typeof(AnalogChannelName)).Cast<object>();
            IEnumerable<object> digitalChannelNames = Enum.GetValues(typeof(DigitalChannelName)).Cast<object>();
            ChannelOrder = analogChannelNames.Concat(digitalChannelNames).ToList();
        }

        public ObservableMsoMeasurementSection(MsoMeasurementSection modelObject)
            : base(modelObject)
        {
        }

        public string Name
        {
            get
            {
                return ModelObject.Name;
            }
        }

        public string NameAlias
        {
            get
            {
                return ModelObject.NameAlias;
            }

            // Writes straight through to the model section.
            set
            {
                ModelObject.NameAlias = value;
            }
        }

        public IMsoAnalogChannel AnalogChannel
        {
            get
            {
                return ModelObject.AnalogChannel;
            }
        }

        public IMsoDigitalChannel DigitalChannel
        {
            get
            {
                return ModelObject.DigitalChannel;
            }
        }

        public MsoChannelSectionType SectionType
        {
            get
            {
                return ModelObject.SectionType;
            }
        }

        public string SectionTypeDisplayString
        {
            get
            {
                return ModelObject.SectionTypeDisplayString;
            }
        }

        public int SortOrder
        {
            get
            {
                // Uses the analog channel when one is present; otherwise DigitalChannel must be
                // non-null. IndexOf compares boxed enums with Equals, and that comparison includes
                // the type, so an analog name and a digital name with the same numeric value still
                // get different positions. A name missing from the list gives -1.
                object channel = AnalogChannel != null ? (object)AnalogChannel.AnalogChannelName : (object)DigitalChannel.DigitalChannelName;
                return ChannelOrder.IndexOf(channel);
            }
        }
    }
}
