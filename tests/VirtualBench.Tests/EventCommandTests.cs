/*
 * Checks three things: event command lists, which call each command's register or unregister
 * action as the command joins or leaves an active list; the digit-entry rules of numeric controls;
 * and the embedded continuity tone.
 */
using System.Collections.Generic;
using System.Globalization;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics;
using NationalInstruments.SoftFrontPanel.Resources;
using Xunit;

namespace VirtualBench.Tests
{
    public class EventCommandTests
    {
        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Logs "+name" on register and "-name" on unregister, so the log keeps the order of every
        /// call.
        /// </summary>
        private RegisterEventCommand Command(string name) =>
            new RegisterEventCommand(() => log.Add("+" + name), () => log.Add("-" + name));

        [Fact]
        public void NestedListsRegisterEachCommandOnceAndGatesRestoreThem()
        {
            var active = new EventCommandList(true);
            var feature = new EventCommandList { Command("a") };
            var main = new EventCommandList { feature };
            // Adding main twice registers a only once. b registers as soon as it joins the nested
            // list that is already active.
            active.Add(main);
            active.Add(main);
            feature.Add(Command("b"));
            using (new EventRegistrarGate(active))
            {
                using (new EventRegistrarGate(active))
                {
                    active.Remove(main);
                }
            }
            active.Add(main);
            active.Clear();
            Assert.Equal(new[] { "+a", "+b", "-a", "-b", "+a", "+b", "-a", "-b" }, log);
        }

        [Fact]
        public void DigitRulesCheckEachCharacterWhereItLands()
        {
            // The invariant culture makes "." the decimal separator in the strings checked below.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Null(DigitEntryRules.Check("12", 0, 0, "-3", true, 15));
            Assert.Equal(Strings.AlreadyContainsMinus, DigitEntryRules.Check("12", 0, 0, "--", true, 15));
            Assert.Equal(Strings.MinusMustBeAtFront, DigitEntryRules.Check("12", 1, 0, "-", true, 15));
            Assert.Equal(Strings.NegativeNumbersNotValid, DigitEntryRules.Check("12", 0, 0, "-", false, 15));
            Assert.Equal(Strings.CannotAddMoreDigitsPastEnd, DigitEntryRules.Check("1.2", 3, 0, "45", true, 3));
            Assert.Equal(Strings.CannotAddMoreDigitsAfterDecimal, DigitEntryRules.Check("1.2", 2, 0, "4", true, 2));
            Assert.Equal(Strings.CannotAddMoreDigitsBeforeDecimal, DigitEntryRules.Check("1.2", 0, 0, "4", true, 2));
            Assert.Null(DigitEntryRules.Check("1.2", 0, 1, "4", true, 2));
        }

        [Fact]
        public void ContinuityToneIsAWaveSound()
        {
            var tone = new byte[4];
            // ReadExactly throws if the stream holds fewer than four bytes. A WAV file starts with
            // the ASCII tag RIFF.
            Sounds.ContinuityTone.ReadExactly(tone);
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(tone));
        }
    }
}
