// Stand-in for the firmware of a connected NI VirtualBench: the image and version it runs, replaced by an update.
using System;
using System.IO;

// Stand-in for the firmware installer of an NI VirtualBench: the device takes an image in ten parts, refuses an
// empty one, and runs with the new version afterwards.
namespace NationalInstruments.VirtualBench
{
    public sealed partial class VirtualBenchDevice
    {
        /// <summary>Gets the firmware image the device runs.</summary>
        public byte[] FirmwareImage { get; private set; } = Array.Empty<byte>();

        /// <param name="progress">Told the percentage written after each part.</param>
        public void InstallFirmware(string version, byte[] image, Action<double> progress)
        {
            if (RequiresLogIn)
            {
                throw new UnauthorizedAccessException("The device refused the update: log in first.");
            }
            if (image.Length == 0)
            {
                throw new InvalidDataException("The firmware image is empty or damaged.");
            }
            var written = new byte[image.Length];
            for (int part = 1; part <= 10; part++)
            {
                int start = image.Length * (part - 1) / 10;
                Array.Copy(image, start, written, start, image.Length * part / 10 - start);
                progress(part * 10.0);
            }
            FirmwareImage = written;
            FirmwareVersion = version;
        }
    }
}
