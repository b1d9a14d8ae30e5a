using System.Collections.Generic;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
	internal sealed partial class TimeCursorInformation
	{
		/// <summary>The states of the <paramref name="numberOfLines"/> lines of a port, from its first line on.</summary>
		private static IList<DigitalState> ReadDigitalStatesFromLines(int startingPortIndex, int numberOfLines, IList<DigitalState> digitalStates)
		{
			// Skip and Take never throw past the end; they return fewer states or an empty list.
			// For example, 8 states, start 6 and 4 lines give 2 states.
			return digitalStates.Skip(startingPortIndex).Take(numberOfLines).ToList();
		}
	}
}
