using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// The trigger: run state and mode, the trigger delay and the one trigger source. After each record
    /// <see cref="OnAcquired"/> decides, from where the trigger was found, whether the record is shown and why.
    /// </summary>
    internal sealed class Trigger : ITrigger
    {
        private bool forceRequested;

        public Trigger(Action<IAttribute> changed, LogicAnalyzer logicAnalyzer)
        {
            var seconds = new AttributeUnits("s", MetricPrefix.Nano, MetricPrefix.Micro, MetricPrefix.Milli, MetricPrefix.None);
            TriggerState = new EnumAttribute<TriggerState>(changed, Model.TriggerState.Run,
                (Model.TriggerState.Run, "Run"), (Model.TriggerState.Stop, "Stop"), (Model.TriggerState.TriggerOnce, "Single"));
            Mode = new EnumAttribute<TriggerMode>(changed, TriggerMode.Auto, (TriggerMode.Auto, "Auto"), (TriggerMode.Normal, "Normal"));
            TriggerReason = new EnumAttribute<TriggerReason>(changed, Model.TriggerReason.Waiting,
                (Model.TriggerReason.Stopped, "Stopped"), (Model.TriggerReason.Waiting, "Waiting for trigger"), (Model.TriggerReason.Triggered, "Triggered"),
                (Model.TriggerReason.AutoTriggered, "Auto"), (Model.TriggerReason.Forced, "Forced")) { Access = AttributeAccess.ReadOnly };
            Delay = new DoubleAttribute(changed, 0, -10, 10, seconds);
            DelayIndicator = new TriggerDelayAttribute(changed, -10, 10, 1e-9);
            DelayIndicatorRelativeToWindowCenter = new DoubleAttribute(changed, 0, -20, 20, seconds);
            Source = new TriggerSource(changed, this, logicAnalyzer);
            Triggers = new ReadOnlyCollection<ITriggerChannelSource>(new ITriggerChannelSource[] { Source });
            StringForTriggerType = new Dictionary<TriggerType, string>
            {
                { TriggerType.Immediate, "Immediate" }, { TriggerType.Edge, "Edge" }, { TriggerType.PulseWidth, "Pulse Width" },
                { TriggerType.Glitch, "Glitch" }, { TriggerType.Pattern, "Pattern" }, { TriggerType.Unknown, "Unknown" }
            };
        }

        public TriggerSource Source { get; }

        public ReadOnlyCollection<ITriggerChannelSource> Triggers { get; }

        public EnumAttribute<TriggerState> TriggerState { get; }

        public EnumAttribute<TriggerMode> Mode { get; }

        public EnumAttribute<TriggerReason> TriggerReason { get; }

        public DoubleAttribute Delay { get; }

        public TriggerDelayAttribute DelayIndicator { get; }

        public DoubleAttribute DelayIndicatorRelativeToWindowCenter { get; }

        public IReadOnlyDictionary<TriggerType, string> StringForTriggerType { get; }

        /// <summary>Gets or sets the centre of the displayed window, in seconds from the centre of the record (which follows the delay).</summary>
        public double WindowCenter { get; set; }

        /// <summary>Gets or sets the analog channels, in the order of <see cref="TriggerTerminalName"/>.</summary>
        public IReadOnlyList<IChannel> AnalogChannels { get; set; } = Array.Empty<IChannel>();

        /// <summary>Gets or sets what gives the last samples acquired on an analog channel.</summary>
        public Func<IChannel, IReadOnlyList<double>> AnalogSamples { get; set; }

        IEnumAttribute<TriggerState> ITrigger.TriggerState => TriggerState;

        IEnumAttribute<TriggerMode> ITrigger.Mode => Mode;

        IEnumAttribute<TriggerReason> ITrigger.TriggerReason => TriggerReason;

        IDoubleAttribute ITrigger.Delay => Delay;

        IDoubleAttribute ITrigger.DelayIndicatorRelativeToWindowCenter => DelayIndicatorRelativeToWindowCenter;

        public void Run(TriggerState state, TriggerMode mode)
        {
            TriggerState.CurrentValue = state;
            Mode.CurrentValue = mode;
            TriggerReason.Update(state == Model.TriggerState.Stop ? Model.TriggerReason.Stopped : Model.TriggerReason.Waiting);
        }

        public void ForceTrigger() => forceRequested = true;

        public void UpdateDelay(double delayInSeconds)
        {
            Delay.CurrentValue = delayInSeconds;
            UpdateDelayIndicator(Delay.CurrentValue);
        }

        public void UpdateDelayIndicator(double delayInSeconds)
        {
            DelayIndicator.Update(Math.Clamp(delayInSeconds, DelayIndicator.Minimum, DelayIndicator.Maximum));
            DelayIndicatorRelativeToWindowCenter.Update(DelayIndicator.CurrentValue + WindowCenter);
        }

        public void UpdateDelayIndicatorRelativeToWindowCenter(double delayInSeconds) => UpdateDelay(delayInSeconds - WindowCenter);

        /// <summary>
        /// Takes the result of a trigger search (-1: not found) for a new record; false when the record must not be
        /// shown (normal mode without trigger). A single acquisition stops once a record is shown.
        /// </summary>
        public bool OnAcquired(int triggerIndex)
        {
            bool forced = forceRequested;
            forceRequested = false;
            bool triggered = triggerIndex >= 0;
            if (!triggered && !forced && Mode.CurrentValue == TriggerMode.Normal)
            {
                TriggerReason.Update(Model.TriggerReason.Waiting);
                return false;
            }
            TriggerReason.Update(triggered ? Model.TriggerReason.Triggered : forced ? Model.TriggerReason.Forced : Model.TriggerReason.AutoTriggered);
            if (TriggerState.CurrentValue == Model.TriggerState.TriggerOnce)
            {
                TriggerState.Update(Model.TriggerState.Stop);
            }
            return true;
        }
    }
}
