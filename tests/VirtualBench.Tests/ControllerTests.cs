/*
 * Checks that actions registered in an AttributeActionList run when an instrument reports a change
 * to their attribute. It also checks the dash text shown for unavailable values. The test class is
 * the instrument's attribute observer and passes each change list on to actions, so hardware
 * updates reach the registered actions through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.UserInterface;
using NationalInstruments.VirtualBench;
using Xunit;

namespace VirtualBench.Tests
{
    public class ControllerTests : IInstrumentAttributeObserver
    {
        private readonly AttributeActionList actions = new AttributeActionList();

        /// <summary>
        /// Without this forwarding, changes made through UpdateHardwareWithAction would never reach
        /// the actions.
        /// </summary>
        void IInstrumentAttributeObserver.OnChangeAttributes(IInstrument instrument, ReadOnlyCollection<IAttribute> attributes) =>
            actions.NotifyAttributeObservers(attributes);

        [Fact]
        public void ActionsRunForTheirAttributeWhenTheInstrumentTellsOfItsChange()
        {
            var loopback = new LoopbackInstrument(new VirtualBenchDevice("VB", "1", "VB-8012", true)) { AttributeObserver = this };
            var data = loopback.Channels[0].Data;
            var shown = new List<string>();
            Action showData = () => shown.Add("data " + data.CurrentValue);
            Action once = null;
            // The action removes itself while it runs, so it must fire only once.
            once = () => { shown.Add("once"); actions.Remove(data, once); };
            // A nested list groups actions so they can be removed together.
            var feature = new AttributeActionList();
            feature.Add(data, showData);
            feature.Add(loopback.InstrumentMode, () => shown.Add("mode"));
            actions.Add(feature);
            // Forcing runs every registered action once, giving "data 0" and "mode" before any
            // change.
            actions.ForceUpdateUI();
            actions.Add(data, once);
            // Setting 2 runs the group's data action before the later-added once action; setting 3
            // runs only the group's action.
            loopback.UpdateHardwareWithAction(() => data.CurrentValue = 2, false);
            loopback.UpdateHardwareWithAction(() => data.CurrentValue = 3, false);
            // After the group goes, neither a change to 4 nor a forced update adds anything.
            actions.Remove(feature);
            loopback.UpdateHardwareWithAction(() => data.CurrentValue = 4, false);
            actions.ForceUpdateUI();
            Assert.Equal(new[] { "data 0", "mode", "data 2", "once", "data 3" }, shown);
        }

        [Theory]
        [InlineData(3, 2, "---.--")]
        [InlineData(0, 2, "-.--")]
        [InlineData(6, 0, "------")]
        public void UnavailableValuesShowADashForEachDigit(int digitsBeforeDecimal, int digitsOfPrecision, string expected)
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // One dash per digit, with a dot only when there are decimals; zero digits before the
            // point still gives one dash, as in "-.--".
            Assert.Equal(expected, AttributeUtility.CreateNullValueString(digitsBeforeDecimal, digitsOfPrecision));
        }
    }
}
