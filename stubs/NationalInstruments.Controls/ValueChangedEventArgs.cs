// Stand-in for NI Measurement Studio's value-changed event data.
using System;

namespace NationalInstruments.Controls
{
    /// <summary>Where a property change came from.</summary>
    public enum PropertyChangeSource
    {
        /// <summary>The user changed it.</summary>
        User,

        /// <summary>Code changed it on purpose.</summary>
        FromManualProgrammaticChange
    }

    /// <summary>Data of a ValueChanged event.</summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
        /// <summary>Creates the event data.</summary>
        public ValueChangedEventArgs(T oldValue, T newValue, PropertyChangeSource source)
        {
            OldValue = oldValue;
            NewValue = newValue;
            Source = source;
        }

        /// <summary>Value before the change.</summary>
        public T OldValue { get; private set; }

        /// <summary>Value after the change.</summary>
        public T NewValue { get; private set; }

        /// <summary>Where the change came from.</summary>
        public PropertyChangeSource Source { get; private set; }
    }
}
