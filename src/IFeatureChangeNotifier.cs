using NationalInstruments.SoftFrontPanel.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// RemoveHandlers takes the same two lists as AddHandlers; pass the same instances to detach
    /// what was attached.
    /// </summary>
    internal interface IFeatureChangeNotifier
    {
        /// <summary>
        /// Associates delegates in handlers with the attribute, event command observers and instrument observers.
        /// </summary>
        void AddHandlers(AttributeActionList attributeActionList, EventCommandList eventCommandList);

        
        /// <summary>
        /// Removes the delegates in handlers from the instrument, attribute and event command observers.
        /// </summary>
        void RemoveHandlers(AttributeActionList attributeActionList, EventCommandList eventCommandList);
    }
}
