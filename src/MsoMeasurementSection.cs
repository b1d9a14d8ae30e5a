/*
 * Describes one channel entry for measurements: its name, an editable alias, the analog or digital
 * channel, the section type, a sort order and a category label. Each public constructor sets
 * exactly one of AnalogChannel or DigitalChannel and chains to a private constructor for the
 * common fields. SectionTypeDisplayString derives the label from whichever channel is set. Analog
 * channels get the scope category. Digital channels are looked up by name in a fixed table of
 * scope, GPIO and miscellaneous lines.
 */
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class MsoMeasurementSection
    {
        #region Construction

        /// <summary>
        /// For an analog channel, the caller supplies the sort order directly.
        /// </summary>
        public MsoMeasurementSection(string name, string nameAlias, IMsoAnalogChannel analogChannel, MsoChannelSectionType sectionType, uint sortOrder)
            : this(name, nameAlias, sectionType)
        {
            AnalogChannel = analogChannel;
            SortOrder = sortOrder;
        }

        /// <summary>
        /// For a digital channel, the sort order is copied from SortedListIndex. digitalChannel
        /// must be non-null because it is read here, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public MsoMeasurementSection(string name, string nameAlias, IMsoDigitalChannel digitalChannel, MsoChannelSectionType sectionType)
            : this(name, nameAlias, sectionType)
        {
            DigitalChannel = digitalChannel;
            SortOrder = digitalChannel.SortedListIndex;
        }

        /// <summary>
        /// Holds the fields shared by both public constructors. It runs first through constructor
        /// chaining, before the channel-specific assignments.
        /// </summary>
        private MsoMeasurementSection(string name, string nameAlias, MsoChannelSectionType sectionType)
        {
            Name = name;
            NameAlias = nameAlias;
            SectionType = sectionType;
        }
        
        #endregion

        #region Dictionary for group names

        /// <summary>
        /// Channel0–Channel33 map to the scope category, LineGpio0–LineGpio7 to GPIO, and Clk, Arm
        /// and ExtArm to misc. The table is an instance field, so every section builds its own
        /// copy. A digital channel name absent from the table makes SectionTypeDisplayString throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<DigitalChannelName, string> groupNameForSection = new Dictionary<DigitalChannelName, string>()
        {
            { DigitalChannelName.Channel0, Strings.LineCategoryScope },
            { DigitalChannelName.Channel1, Strings.LineCategoryScope },
            { DigitalChannelName.Channel2, Strings.LineCategoryScope },
            { DigitalChannelName.Channel3, Strings.LineCategoryScope },
            { DigitalChannelName.Channel4, Strings.LineCategoryScope },
            { DigitalChannelName.Channel5, Strings.LineCategoryScope },
            { DigitalChannelName.Channel6, Strings.LineCategoryScope },
            { DigitalChannelName.Channel7, Strings.LineCategoryScope },
            { DigitalChannelName.Channel8, Strings.LineCategoryScope },
            { DigitalChannelName.Channel9, Strings.LineCategoryScope },
            { DigitalChannelName.Channel10, Strings.LineCategoryScope },
            { DigitalChannelName.Channel11, Strings.LineCategoryScope },
            { DigitalChannelName.Channel12, Strings.LineCategoryScope },
            { DigitalChannelName.Channel13, Strings.LineCategoryScope },
            { DigitalChannelName.Channel14, Strings.LineCategoryScope },
            { DigitalChannelName.Channel15, Strings.LineCategoryScope },
            { DigitalChannelName.Channel16, Strings.LineCategoryScope },
            { DigitalChannelName.Channel17, Strings.LineCategoryScope },
            { DigitalChannelName.Channel18, Strings.LineCategoryScope },
            { DigitalChannelName.Channel19, Strings.LineCategoryScope },
            { DigitalChannelName.Channel20, Strings.LineCategoryScope },
            { DigitalChannelName.Channel21, Strings.LineCategoryScope },
            { DigitalChannelName.Channel22, Strings.LineCategoryScope },
            { DigitalChannelName.Channel23, Strings.LineCategoryScope },
            { DigitalChannelName.Channel24, Strings.LineCategoryScope },
            { DigitalChannelName.Channel25, Strings.LineCategoryScope },
            { DigitalChannelName.Channel26, Strings.LineCategoryScope },
            { DigitalChannelName.Channel27, Strings.LineCategoryScope },
            { DigitalChannelName.Channel28, Strings.LineCategoryScope },
            { DigitalChannelName.Channel29, Strings.LineCategoryScope },
            { DigitalChannelName.Channel30, Strings.LineCategoryScope },
            { DigitalChannelName.Channel31, Strings.LineCategoryScope },
            { DigitalChannelName.Channel32, Strings.LineCategoryScope },
            { DigitalChannelName.Channel33, Strings.LineCategoryScope },
            { DigitalChannelName.LineGpio0, Strings.LineCategoryGPIO },
            { DigitalChannelName.LineGpio1, Strings.LineCategoryGPIO },
            { DigitalChannelName.LineGpio2, Strings.LineCategoryGPIO },
            { DigitalChannelName.LineGpio3, Strings.LineCategoryGPIO },
            { DigitalChannelName.LineGpio4, Strings.LineCategoryGPIO },
            { DigitalChannelName.LineGpio5, Strings.LineCategoryGPIO },
            { DigitalChannelName.LineGpio6, Strings.LineCategoryGPIO },
            { DigitalChannelName.LineGpio7, Strings.LineCategoryGPIO },
            { DigitalChannelName.Clk, Strings.LineCategoryMisc },
            { DigitalChannelName.Arm, Strings.LineCategoryMisc },
            { DigitalChannelName.ExtArm, Strings.LineCategoryMisc }
        };

        #endregion

        #region Properties

        public string Name { get; private set; }

        /// <summary>
        /// Unlike Name, the alias has a public setter and can change after construction.
        /// </summary>
        public string NameAlias { get; set; }

        public IMsoAnalogChannel AnalogChannel { get; private set; }

        public IMsoDigitalChannel DigitalChannel { get; private set; }

        public MsoChannelSectionType SectionType { get; private set; }

        /// <summary>
        /// The analog check comes first, so an analog channel decides the label. For example, a
        /// digital channel named LineGpio3 yields LineCategoryGPIO. If the analog constructor
        /// received a null channel, neither branch applies and the result is an empty string.
        /// </summary>
        public string SectionTypeDisplayString
        {
            get
            {
                if (AnalogChannel != null)
                {
                    return Strings.LineCategoryScope;
                }

                if (DigitalChannel != null)
                {
                    return groupNameForSection[DigitalChannel.DigitalChannelName];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Settable after construction. Its starting value comes from the caller for analog
        /// sections and from SortedListIndex for digital ones.
        /// </summary>
        public uint SortOrder { get; set; }
        #endregion
    }
}
