/*
 * Checks a new device name locally, then hands the rename to an Authentication object that handles
 * the credentials for this feature. Observer learns of a refused name at once, and of the new name
 * only once the rename job has run.
 */
using System.Linq;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Renames the device; a name is 1 to 63 letters, digits, '-' or '_', beginning with a letter (a host name).</summary>
    internal sealed class NameConfiguration : INameConfiguration
    {
        private readonly VirtualBenchDevice hardware;
        private readonly Authentication authentication;

        public NameConfiguration(VirtualBenchDevice hardware)
        {
            this.hardware = hardware;
            authentication = new Authentication(hardware, this, "Renaming the device needs the device's credentials.");
        }

        public INameConfigurationObserver Observer { get; set; }

        public IAuthenticationObserver AuthenticationObserver
        {
            get => authentication.Observer;
            set => authentication.Observer = value;
        }

        public void RetryAuthentication() => authentication.Retry();

        public void UpdateName(string name)
        {
            // Example: "bench_2" passes; "2bench" fails the first-letter rule, "my bench" fails on
            // the space, and 64 characters fail the length rule. Letters outside ASCII are
            // refused.
            if (string.IsNullOrEmpty(name) || name.Length > 63 || !char.IsAsciiLetter(name[0])
                || !name.All(c => char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_'))
            {
                Observer?.OnErrorUpdatingName(this,
                    $"\"{name}\" is not a valid device name. Use up to 63 letters, digits, hyphens or underscores, beginning with a letter.");
                return;
            }
            authentication.Run(() =>
            {
                hardware.Name = name;
                // Observer hears of the new name only after it is written to the device.
                Observer?.OnUpdateName(this, name);
            });
        }
    }
}
