/*
 * Groups the display settings of the oscilloscope as attributes that all report through the
 * callback the caller supplies. Defaults are the YT time mode, line drawing, persistence off with
 * a one-second duration, and a 400 px graticule. The concrete attribute types are public for the
 * model's own use, while the interface hands out the same objects through explicit members.
 * MonitorMode is a plain property that only the assembly sets, so changing it does not pass
 * through the callback.
 */
using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    internal sealed partial class DisplaySettings : IDisplaySettings
    {
        /// <summary>
        /// The owner's change callback goes to every attribute, so each setting reports its edits
        /// the same way.
        /// </summary>
        internal DisplaySettings(Action<IAttribute> changed)
        {
            TimeMode = new EnumAttribute<MsoTimeMode>(changed, MsoTimeMode.YT, (MsoTimeMode.YT, "YT"), (MsoTimeMode.XY, "XY"));
            DisplayMode = new EnumAttribute<MsoDisplayMode>(changed, MsoDisplayMode.Line, (MsoDisplayMode.Line, "Line"), (MsoDisplayMode.Dots, "Dots"));
            PersistenceEnabled = new BooleanAttribute(changed, false);
            // Five durations are offered, the last one unlimited.
            PersistenceDuration = new EnumAttribute<PersistenceDuration>(changed, Model.PersistenceDuration.OneSecond,
                (Model.PersistenceDuration.OneSecond, "1 s"), (Model.PersistenceDuration.TwoSeconds, "2 s"),
                (Model.PersistenceDuration.FiveSeconds, "5 s"), (Model.PersistenceDuration.TenSeconds, "10 s"),
                (Model.PersistenceDuration.Infinite, "Infinite"));
            FreezePersistence = new BooleanAttribute(changed, false);
            // The clear requests start false, since true means a clear has been asked for.
            ClearDisplay = new BooleanAttribute(changed, false);
            ClearPersistence = new BooleanAttribute(changed, false);
            // Users cannot write the record and frame rates; their values come from the model,
            // within 0 to double.MaxValue Hz.
            RecordRate = new DoubleAttribute(changed, 0, 0, double.MaxValue, new AttributeUnits("Hz")) { Access = AttributeAccess.ReadOnly };
            FrameRate = new DoubleAttribute(changed, 0, 0, double.MaxValue, new AttributeUnits("Hz")) { Access = AttributeAccess.ReadOnly };
            FrameRateEnabled = new BooleanAttribute(changed, false);
            // The height starts at 400 pixels and cannot go below 0.
            GraticuleHeight = new IntegerAttribute(changed, 400, 0, int.MaxValue, new AttributeUnits("px"));
        }

        public EnumAttribute<MsoTimeMode> TimeMode { get; }

        public EnumAttribute<MsoDisplayMode> DisplayMode { get; }

        public BooleanAttribute PersistenceEnabled { get; }

        public EnumAttribute<PersistenceDuration> PersistenceDuration { get; }

        public BooleanAttribute FreezePersistence { get; }

        public BooleanAttribute ClearDisplay { get; }

        public BooleanAttribute ClearPersistence { get; }

        public DoubleAttribute RecordRate { get; }

        public DoubleAttribute FrameRate { get; }

        public BooleanAttribute FrameRateEnabled { get; }

        public IntegerAttribute GraticuleHeight { get; }

        /// <summary>Gets <see cref="MonitorMode.Continuous"/> at slow timebases (100 ms/div and slower), else <see cref="MonitorMode.Normal"/>.</summary>
        public MonitorMode MonitorMode { get; internal set; } = MonitorMode.Normal;

        /// <summary>
        /// Each explicit member returns the same object as its concrete property, so the interface
        /// and the model share one state.
        /// </summary>
        IEnumAttribute<MsoTimeMode> IDisplaySettings.TimeMode => TimeMode;

        IEnumAttribute<MsoDisplayMode> IDisplaySettings.DisplayMode => DisplayMode;

        IBooleanAttribute IDisplaySettings.PersistenceEnabled => PersistenceEnabled;

        IEnumAttribute<PersistenceDuration> IDisplaySettings.PersistenceDuration => PersistenceDuration;

        IBooleanAttribute IDisplaySettings.FreezePersistence => FreezePersistence;

        IBooleanAttribute IDisplaySettings.ClearDisplay => ClearDisplay;

        IBooleanAttribute IDisplaySettings.ClearPersistence => ClearPersistence;

        IDoubleAttribute IDisplaySettings.RecordRate => RecordRate;

        IDoubleAttribute IDisplaySettings.FrameRate => FrameRate;

        IBooleanAttribute IDisplaySettings.FrameRateEnabled => FrameRateEnabled;

        IIntegerAttribute IDisplaySettings.GraticuleHeight => GraticuleHeight;
    }
}
