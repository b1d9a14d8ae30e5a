// Stand-in for the digital I/O lines of an NI VirtualBench and its driver. Line n is wired to line n ^ 1
// (0-1, 2-3, ...); an input reads the level its partner drives as an output, else its pull-down (low).
namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        public const int GpioLineCount = 8;

        private readonly bool[] gpioIsOutput = new bool[GpioLineCount];
        private readonly bool[] gpioOutputState = new bool[GpioLineCount];

        /// <summary>Gets or sets the name of the signal sent to the trigger connector; null for none.</summary>
        public string TriggerOutputSource { get; set; }

        /// <summary>Makes a line an output driving <paramref name="state"/>, or an input.</summary>
        public void ConfigureGpioLine(int line, bool isOutput, bool state)
        {
            gpioIsOutput[line] = isOutput;
            gpioOutputState[line] = isOutput && state;
        }

        /// <summary>The logic level on a line.</summary>
        public bool GpioLineLevel(int line)
        {
            int partner = line ^ 1;
            return gpioIsOutput[line] ? gpioOutputState[line] : gpioIsOutput[partner] && gpioOutputState[partner];
        }
    }
}
