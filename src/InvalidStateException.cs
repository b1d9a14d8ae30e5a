using System;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>Thrown when the model reports a state the user interface does not know.</summary>
    internal sealed class InvalidStateException : Exception
    {
        /// <summary>
        /// Takes only a message; there is no inner exception.
        /// </summary>
        public InvalidStateException(string message)
            : base(message)
        {
        }
    }
}
