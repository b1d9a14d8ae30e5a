/*
 * Provides WPF validation rules for network settings. The address rule requires a value, while the
 * gateway and DNS rules also accept blank text; a separate rule checks subnet masks. All of them
 * share TryParseAddress, which turns dotted text into a 32-bit value, and the subnet rule also
 * checks that the bits form a contiguous mask.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Validates the text of an IPv4 address entry.
    /// </summary>
    internal abstract class IpAddressValidationRuleBase : ValidationRule
    {
        private const string InvalidAddress = "Enter an address of the form 0.0.0.0 to 255.255.255.255.";
        private const string InvalidSubnetMask = "Enter a subnet mask such as 255.255.255.0.";

        internal static ValidationRule CreateIpAddressValidationRule()
        {
            return new AddressRule(false);
        }

        internal static ValidationRule CreateSubnetValidationRule()
        {
            return new SubnetRule();
        }

        internal static ValidationRule CreateGatewayValidationRule()
        {
            return new AddressRule(true);
        }

        internal static ValidationRule CreateDnsValidationRule()
        {
            return new AddressRule(true);
        }

        /// <summary>Parses a dotted IPv4 address into its 32 bits; false if it is not one.</summary>
        protected static bool TryParseAddress(string text, out uint address)
        {
            address = 0;
            // Null becomes empty text, which splits into one part and fails the count check;
            // whitespace around the address is trimmed, but spaces inside a part are not.
            string[] parts = (text ?? string.Empty).Trim().Split('.');
            if (parts.Length != 4)
            {
                return false;
            }
            foreach (string part in parts)
            {
                byte value;
                // Each part needs one to three digits and a value of at most 255, so "256", "" and
                // "+1" fail, while "010" passes as 10.
                if (part.Length == 0 || part.Length > 3 || !part.All(char.IsDigit) || !byte.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                {
                    return false;
                }
                address = (address << 8) | value;
            }
            return true;
        }

        private sealed class AddressRule : IpAddressValidationRuleBase
        {
            private readonly bool allowEmpty;

            internal AddressRule(bool allowEmpty)
            {
                this.allowEmpty = allowEmpty;
            }

            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                var text = value as string;
                uint address;
                // Blank text passes only for rules built with allowEmpty; otherwise the parse
                // decides.
                bool valid = (allowEmpty && string.IsNullOrWhiteSpace(text)) || TryParseAddress(text, out address);
                return valid ? ValidationResult.ValidResult : new ValidationResult(false, InvalidAddress);
            }
        }

        private sealed class SubnetRule : IpAddressValidationRuleBase
        {
            public override ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                uint mask;
                // A mask is a run of one bits followed by zero bits only.
                bool valid = TryParseAddress(value as string, out mask) && ((~mask + 1) & ~mask) == 0;
                return valid ? ValidationResult.ValidResult : new ValidationResult(false, InvalidSubnetMask);
            }
        }
    }
}
