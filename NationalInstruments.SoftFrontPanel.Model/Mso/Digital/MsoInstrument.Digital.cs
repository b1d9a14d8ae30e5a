/*
 * Builds the MSO's logic analyzer and trigger and registers their attributes as named settings. It
 * also saves and restores the software buses alongside those settings. ApplyDigitalSettings
 * configures the hardware, then stores the actual rate and the decimation, and OnDigitalAcquired
 * later uses that rate to turn trigger sample indices into seconds. For each acquisition it either
 * skips the digital read, or reads the samples, looks for a digital trigger, retakes the record
 * around it, and hands the samples to the logic analyzer.
 */
using System;
using System.Text.Json.Nodes;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The logic analyzer and the trigger of the MSO.</summary>
    internal sealed partial class MsoInstrument
    {
        private const string BusesKey = "LogicAnalyzer.Buses";
        private LogicAnalyzer logicAnalyzer;
        private Trigger trigger;

        public ILogicAnalyzer LogicAnalyzer => logicAnalyzer;

        public ITrigger Trigger => trigger;

        partial void InitializeDigital()
        {
            // The trigger is created second because its constructor takes the logic analyzer.
            logicAnalyzer = new LogicAnalyzer(OnAttributeChanged, () => ClearDigitalPersistence());
            trigger = new Trigger(OnAttributeChanged, logicAnalyzer);
            Setting("LogicAnalyzer.SampleRate", logicAnalyzer.SampleRate);
            Setting("LogicAnalyzer.BufferSize", logicAnalyzer.MaximumBufferSize);
            Setting("LogicAnalyzer.Threshold", logicAnalyzer.Threshold);
            // Keys use each channel's current name, so a channel named DIO3 gives
            // LogicAnalyzer.DIO3.Enabled.
            foreach (var channel in logicAnalyzer.Channels)
            {
                Setting($"LogicAnalyzer.{channel.Name.CurrentValue}.Enabled", channel.Enabled);
                Setting($"LogicAnalyzer.{channel.Name.CurrentValue}.EnabledHistory", channel.EnabledHistory);
                Setting($"LogicAnalyzer.{channel.Name.CurrentValue}.NameAlias", channel.NameAlias);
            }
            var source = trigger.Source;
            Setting("Trigger.Mode", trigger.Mode);
            Setting("Trigger.Delay", trigger.Delay);
            Setting("Trigger.Type", source.DesiredType);
            Setting("Trigger.Terminal", source.Terminal);
            Setting("Trigger.Level", source.AnalogTriggerLevel);
            Setting("Trigger.Edge", source.Edge);
            Setting("Trigger.Hysteresis", source.EdgeHysteresis);
            Setting("Trigger.Polarity", source.Polarity);
            Setting("Trigger.ComparisonMode", source.ComparisonMode);
            Setting("Trigger.LimitOne", source.LimitOne);
            Setting("Trigger.LimitTwo", source.LimitTwo);
            // Pattern and glitch settings get one key per source channel in every group.
            foreach (var group in source.DigitalPattern)
            {
                foreach (var channel in group.DigitalPatternChannels)
                {
                    Setting($"Trigger.Pattern.{channel.SourceChannel.Name.CurrentValue}", channel.DigitalPatternState);
                }
            }
            foreach (var group in source.DigitalGlitch)
            {
                foreach (var channel in group.DigitalGlitchChannels)
                {
                    Setting($"Trigger.Glitch.{channel.SourceChannel.Name.CurrentValue}", channel.Enabled);
                }
            }
        }

        internal override JsonObject SaveSettings()
        {
            var section = base.SaveSettings();
            // The buses are stored as one JSON array under BusesKey, beside the base settings.
            section[BusesKey] = logicAnalyzer.SaveBuses();
            return section;
        }

        /// <summary>Replaces the software buses first: adding a bus sets the lines' states from their history, which the settings then overwrite.</summary>
        internal override void LoadSettings(JsonObject section)
        {
            // When the section has no array under BusesKey, the current buses are kept as they
            // are.
            if (section[BusesKey] is JsonArray buses)
            {
                logicAnalyzer.LoadBuses(buses);
            }
            base.LoadSettings(section);
        }

        /// <summary>Clears the persisted digital traces; the display settings implement it.</summary>
        partial void ClearDigitalPersistence();

        partial void ApplyDigitalSettings()
        {
            logicAnalyzer.UpdateEnabled();
            // The rate returned by the hardware, not the requested one, is what gets stored as
            // ActualSampleRate.
            double rate = hardware.ConfigureDigital(logicAnalyzer.Threshold.CurrentValue, logicAnalyzer.SampleRate.CurrentValue,
                (int)logicAnalyzer.MaximumBufferSize.CurrentValue);
            logicAnalyzer.ActualSampleRate.Update(rate);
            // The decimation is the base rate divided by the actual rate and rounded, so a base
            // rate 10 times the actual rate gives 10.
            logicAnalyzer.DecimationFactor.Update((long)Math.Round(VirtualBenchDevice.DigitalBaseSampleRate / rate));
            trigger.Source.Apply();
            // Re-decoding comes after the new rate and decimation are stored.
            logicAnalyzer.Redecode();
        }

        /// <summary>
        /// Reads the digital record of the new acquisition. Digital and immediate triggers are found here; the records
        /// are then taken again around a digital trigger, so that it is at time 0. A record without trigger in normal
        /// mode is not shown.
        /// </summary>
        private partial MsoAcquisition OnDigitalAcquired(MsoAcquisition acquisition)
        {
            var type = trigger.Source.CoercedType.CurrentValue;
            // Pattern, glitch and immediate triggers are found in the digital record, so the
            // samples are read even when the analyzer is off.
            bool digitalTrigger = type is TriggerType.Pattern or TriggerType.Glitch or TriggerType.Immediate;
            // With the analyzer off and any other trigger type, the analyzer gets an empty record
            // and the acquisition passes through unchanged.
            if (!logicAnalyzer.Enabled.CurrentValue && !digitalTrigger)
            {
                logicAnalyzer.OnAcquired(Array.Empty<ulong>());
                return acquisition;
            }
            var samples = hardware.ReadDigitalSamples();
            double rate = logicAnalyzer.ActualSampleRate.CurrentValue;
            if (digitalTrigger)
            {
                // The trigger search gets the sample period 1/rate, and a negative index means no
                // trigger was found.
                int index = trigger.Source.Find(samples, null, 1 / rate);
                // Returning null drops this acquisition whenever the trigger rejects it.
                if (!trigger.OnAcquired(index))
                {
                    return null;
                }
                // An immediate trigger keeps the record as it is. For pattern or glitch, the
                // record is retaken at the trigger's time, DigitalRecordStart + index/rate; at 1e6
                // samples per second, index 500 adds 0.0005 s.
                if (index >= 0 && type != TriggerType.Immediate)
                {
                    acquisition = hardware.RetakeMso(hardware.DigitalRecordStart + index / rate);
                    // The samples are read again because the retake replaced the record.
                    samples = hardware.ReadDigitalSamples();
                }
            }
            // This is set after any retake, so it matches the samples passed on.
            logicAnalyzer.FirstSampleTime = hardware.DigitalRecordStart;
            // When the analyzer is off, samples read only for a digital trigger are not passed on,
            // and the analyzer gets an empty record instead.
            logicAnalyzer.OnAcquired(logicAnalyzer.Enabled.CurrentValue ? samples : Array.Empty<ulong>());
            return acquisition;
        }
    }
}
