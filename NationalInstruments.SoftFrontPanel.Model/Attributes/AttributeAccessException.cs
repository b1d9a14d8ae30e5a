using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>Thrown when an attribute cannot be written in its current access.</summary>
    public class AttributeAccessException : InvalidOperationException
    {
        public AttributeAccessException(string message)
            : base(message)
        {
        }
    }
}
