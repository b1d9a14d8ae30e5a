/*
 * Exercises the base Instrument's update cycle through a small subclass. The subclass counts
 * ApplySettings calls and records every batch of changed attributes that its observer receives.
 * UpdateHardwareWithAction covers user changes, and Push wraps UpdateFromDevice for device
 * reports. The tests check how often settings are applied and which attributes each batch holds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NationalInstruments.SoftFrontPanel.Model;
using Xunit;

namespace VirtualBench.Tests
{
    public class InstrumentTests
    {
        /// <summary>
        /// The instrument is its own observer, so every batch it reports lands in Batches.
        /// </summary>
        private sealed class TestInstrument : Instrument, IInstrumentAttributeObserver
        {
            public readonly List<ReadOnlyCollection<IAttribute>> Batches = new List<ReadOnlyCollection<IAttribute>>();
            public readonly DoubleAttribute Level;
            public readonly Channel Channel;
            public int Applied;

            public TestInstrument() : base("Test")
            {
                Level = new DoubleAttribute(OnAttributeChanged, 0, 0, 5);
                Channel = new Channel(OnAttributeChanged, "CH 1");
                AttributeObserver = this;
            }

            protected override void ApplySettings() => Applied++;

            public void Push(Action update) => UpdateFromDevice(update);

            public void Fail() => ReportError();

            public void OnChangeAttributes(IInstrument instrument, ReadOnlyCollection<IAttribute> attributes) => Batches.Add(attributes);
        }

        private readonly TestInstrument instrument = new TestInstrument();

        [Fact]
        public void UpdateRunsTheActionAppliesTheSettingsAndTellsTheChangesOnce()
        {
            instrument.UpdateHardwareWithAction(() =>
            {
                instrument.Level.CurrentValue = 1;
                instrument.Channel.Enabled.CurrentValue = false;
                // The nested update applies the settings again, but its change joins the outer
                // batch. Level appears only once, though it is set twice.
                instrument.UpdateHardwareWithAction(() => instrument.Level.CurrentValue = 2);
            });
            Assert.Equal(2, instrument.Applied);
            var batch = Assert.Single(instrument.Batches);
            Assert.Equal(new IAttribute[] { instrument.Level, instrument.Channel.Enabled }, batch);
        }

        [Fact]
        public void FirstStartTellsAllAttributesTheUnavailableFirst()
        {
            instrument.UpdateHardwareWithAction(() => instrument.Level.Available = false);
            instrument.Batches.Clear();
            instrument.OnDeviceStart();
            // The second start reports nothing. In the one batch, the unavailable Level comes
            // before the other attributes.
            instrument.OnDeviceStart();
            var batch = Assert.Single(instrument.Batches);
            Assert.Equal(instrument.Level, batch[0]);
            Assert.Contains(instrument.Channel.Enabled, batch);
            Assert.Contains(instrument.InstrumentMode, batch);
        }

        [Fact]
        public void ObserverIsNotToldWhenNothingChanged()
        {
            // Setting Level to its current value still applies the settings. Neither that change
            // nor the device reporting the name it already holds produces a batch.
            instrument.UpdateHardwareWithAction(() => instrument.Level.CurrentValue = 0, false);
            instrument.Push(() => instrument.Channel.NameAlias.Update("CH 1"));
            Assert.Equal(1, instrument.Applied);
            Assert.Empty(instrument.Batches);
        }

        [Fact]
        public void DeviceDataIsToldInOneBatch()
        {
            instrument.Push(() =>
            {
                instrument.Level.Update(3);
                // Marking the value uncertain does not add Level a second time, and this device
                // update does not call ApplySettings.
                instrument.Level.CurrentValueIsUncertain = true;
                instrument.InstrumentMode.Update(MonitorMode.Remote);
            });
            Assert.Equal(0, instrument.Applied);
            Assert.Equal(new IAttribute[] { instrument.Level, instrument.InstrumentMode }, Assert.Single(instrument.Batches));
        }

        [Fact]
        public void LostHardwareSkipsUpdatesUnlessAskedNotTo()
        {
            // After ReportError, an update is skipped, action included. With
            // skipIfInstrumentMissing false, the action runs and is reported, yet ApplySettings is
            // still not called.
            instrument.Fail();
            instrument.UpdateHardwareWithAction(() => instrument.Level.CurrentValue = 1);
            Assert.Equal(0, instrument.Level.CurrentValue);
            instrument.UpdateHardwareWithAction(() => instrument.Level.CurrentValue = 1, skipIfInstrumentMissing: false);
            Assert.Equal(1, instrument.Level.CurrentValue);
            Assert.Equal(0, instrument.Applied);
            Assert.Single(instrument.Batches);
        }
    }
}
