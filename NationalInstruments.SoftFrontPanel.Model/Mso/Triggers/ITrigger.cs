using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>The trigger of the MSO: what starts an acquisition, when, and whether the MSO runs.</summary>
    public partial interface ITrigger
    {
        /// <summary>Gets the trigger sources; there is one.</summary>
        ReadOnlyCollection<ITriggerChannelSource> Triggers { get; }

        IEnumAttribute<TriggerState> TriggerState { get; }

        IEnumAttribute<TriggerMode> Mode { get; }

        /// <summary>Gets why the data shown was acquired.</summary>
        IEnumAttribute<TriggerReason> TriggerReason { get; }

        /// <summary>Gets the time from the trigger to the reference of the record, in seconds, as sent to the device.</summary>
        IDoubleAttribute Delay { get; }

        /// <summary>Gets the delay shown, which follows the user while the trigger position is dragged.</summary>
        TriggerDelayAttribute DelayIndicator { get; }

        IDoubleAttribute DelayIndicatorRelativeToWindowCenter { get; }

        IReadOnlyDictionary<TriggerType, string> StringForTriggerType { get; }

        /// <summary>Sets whether and how the MSO acquires.</summary>
        void Run(TriggerState state, TriggerMode mode);

        /// <summary>Takes the next acquisition without waiting for the trigger.</summary>
        void ForceTrigger();

        void UpdateDelay(double delayInSeconds);

        void UpdateDelayIndicator(double delayInSeconds);

        void UpdateDelayIndicatorRelativeToWindowCenter(double delayInSeconds);
    }
}
