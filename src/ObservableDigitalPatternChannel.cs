/*
 * Wraps a digital pattern channel and exposes its pattern state two ways: as the raw enum
 * attribute and as a one-character display code. The name alias is read from the source digital
 * channel rather than from the pattern channel, and every value is read from the model on each
 * get.
 */
using System.Collections.Generic;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class ObservableDigitalPatternChannel : ObservableModelObject<IDigitalPatternChannel>
    {
        /// <summary>
        /// Maps each pattern state to its display code; for example, Rising becomes "R" and
        /// DontCare becomes "X". The table is static and shared by all instances.
        /// </summary>
        static readonly IDictionary<DigitalPatternState, string> ConvertDigitalPatternToDisplayFormat = new Dictionary<DigitalPatternState, string>()
            {
                {global::NationalInstruments.SoftFrontPanel.Model.DigitalPatternState.DontCare, "X"},
                {global::NationalInstruments.SoftFrontPanel.Model.DigitalPatternState.ConstantZero, "0"},
                {global::NationalInstruments.SoftFrontPanel.Model.DigitalPatternState.ConstantOne, "1"},
                {global::NationalInstruments.SoftFrontPanel.Model.DigitalPatternState.Rising, "R"},
                {global::NationalInstruments.SoftFrontPanel.Model.DigitalPatternState.Falling, "F"},
                {global::NationalInstruments.SoftFrontPanel.Model.DigitalPatternState.EitherEdge, "E"}
            };

        public ObservableDigitalPatternChannel(IDigitalPatternChannel channel)
            : base(channel)
        {
        }

        public string DigitalPatternStateAsString
        {
            get
            {
                // Looks up the current state on every get. A state missing from the table makes
                // the dictionary indexer throw KeyNotFoundException.
                return ConvertDigitalPatternToDisplayFormat[ModelObject.DigitalPatternState.CurrentValue];
            }
        }

        public string NameAlias
        {
            get
            {
                // Reads through SourceChannel, so a null source channel throws
                // NullReferenceException here.
                return SourceChannel.NameAlias.CurrentValue;
            }
        }

        public IEnumAttribute<DigitalPatternState> DigitalPatternState
        {
            get
            {
                return ModelObject.DigitalPatternState;
            }
        }

        public IMsoDigitalChannel SourceChannel
        {
            get
            {
                return ModelObject.SourceChannel;
            }
        }
    }
}
