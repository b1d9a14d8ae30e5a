using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// This class is needed to help show the software bus category headers on a signal's menu
    /// </summary>
    public class SoftwareBusCategoryHeader : ISoftwareBus, IMsoBus, IMsoDigitalSignal
    {
        private const string DebugMessage = "This should never be called for SoftwareBusCategoryHeader";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="busType">The type of bus</param>
        public SoftwareBusCategoryHeader(BusType busType)
        {
            // The bus type is the only real data this header carries. It selects which category
            // the header labels.
            BusType = busType;
        }

        /// <summary>
        /// See <see cref="IMsoSignal.Name"/>
        /// </summary>
        public IStringAttribute Name
        {
            // Every attribute on this header returns null, so code listing signals must check for
            // null before using them on a category header.
            get { return null; }
        }

        /// <summary>
        /// See <see cref="IMsoSignal.DisplayPosition"/>
        /// </summary>
        public IIntegerAttribute DisplayPosition
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="IMsoDigitalSignal.Type"/>
        /// </summary>
        public IEnumAttribute<MsoDigitalSignalType> Type
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.BusType"/>
        /// </summary>
        public BusType BusType { get; set; }

        /// <summary>
        /// See <see cref="ISoftwareBus.Expanded"/>
        /// </summary>
        public IBooleanAttribute Expanded
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.DecodedData"/>
        /// </summary>
        public IStringArrayAttribute DecodedData
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.DecodedTimestampIndices"/>
        /// </summary>
        public IIntegerArrayAttribute DecodedTimestampIndices
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="IMsoDigitalSignal.DigitalSamples"/>
        /// </summary>
        public IDigitalSampleArrayAttribute DigitalSamples
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.DataDisplayFormat"/>
        /// </summary>
        public IEnumAttribute<DataDisplayFormatType> DataDisplayFormat
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.Advanced"/>
        /// </summary>
        public bool Advanced
        {
            // Always false, so a header never counts as an advanced bus.
            get { return false; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.DigitalChannels"/>
        /// </summary>
        public ReadOnlyCollection<IMsoDigitalChannel> DigitalChannels
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.HasSource"/>
        /// </summary>
        public bool HasSource(IMsoDigitalChannel channel)
        {
            // Always false, so a header is never reported as the source of any channel.
            return false;
        }
        
        /// <summary>
        /// See <see cref="ISoftwareBus.Enabled"/>
        /// </summary>
        public IBooleanAttribute Enabled
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.NameAlias"/>
        /// </summary>
        public IStringAttribute NameAlias
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.EnabledHistory"/>
        /// </summary>
        public IBooleanAttribute EnabledHistory
        {
            get { return null; }
        }

        /// <summary>
        /// See <see cref="ISoftwareBus.GetInterceptString"/>
        /// </summary>
        public string GetInterceptString(double timeInCommonTBTicks)
        {
            // A header shows no value at any time position.
            return string.Empty;
        }

        /// <summary>
        /// Restores history settings
        /// </summary>
        public void RestoreHistory()
        {            
        }

        /// <summary>
        /// Saves history settings
        /// </summary>
        public void SaveHistory()
        {
        }
    }
}
