/*
 * Argument and state checks that throw on failure. A null argument raises ArgumentNullException,
 * and a null or empty string raises ArgumentException. A null value that is not an argument raises
 * InvalidOperationException, with its name in the message.
 */
using System;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>Checks of arguments and values that throw when a check fails.</summary>
    internal static class Verifier
    {
        public static void VerifyArgumentIsNotNull(object argument, string name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static void VerifyArgumentIsNotNullOrEmpty(string argument, string name)
        {
            // "" fails just as null does, while whitespace such as " " passes.
            if (string.IsNullOrEmpty(argument))
            {
                throw new ArgumentException("The argument must not be null or empty.", name);
            }
        }

        public static void VerifyValueIsNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new InvalidOperationException(name + " must not be null.");
            }
        }
    }
}
