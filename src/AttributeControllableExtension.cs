/*
 * Lets an attribute be asked whether it is controllable as an extension call, which passes the
 * attribute straight to AttributeUtility.IsAttributeControllable.
 */
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary><see cref="AttributeUtility.IsAttributeControllable"/> called on the attribute.</summary>
    internal static class AttributeControllableExtension
    {
        public static bool IsAttributeControllable(this IAttribute attribute) => AttributeUtility.IsAttributeControllable(attribute);
    }
}
