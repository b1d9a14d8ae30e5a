using System;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Defines an interface for an instrument controller.
    /// </summary>
    internal interface IInstrumentController : IController
    {   
        /// <summary>
        /// Fired when the instrument experiences an irrecoverable error.
        /// </summary>
        event EventHandler InstrumentErrored;

        /// <summary>
        /// Returns the container associated with the instrument.
        /// </summary>
        ViewContainer Container { get;} 

        /// <summary>
        /// Returns the name of the instrument.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Returns the instrument interface associated with the instrument.
        /// </summary>
        IInstrument IInstrument { get;}

        /// <summary>
        /// The view created by this controller. This may be null until after Initialize is called.
        /// </summary>
        InstrumentView InstrumentView { get; }

        /// <summary>
        /// Initializes the instrument.
        /// Child classes should override to include additional initialization.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Closes the instrument session.
        /// </summary>
        void Close();
    }
}
