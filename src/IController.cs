/*
 * Declares the base controller contract, which extends event collection with a main attribute
 * action list, an internal component initialization step and a step that subscribes to software
 * events.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IController : IEventCollector
    {
        AttributeActionList MainAttributeActionList { get; }

        void InitializeComponentsInternal ();

        /// <summary>
        /// Subscribe to software events
        /// </summary>
        void InitializeHandlers();
    }
}
