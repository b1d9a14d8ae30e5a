/*
 * Extension methods that let a caller write control.UpdateControlFromModel(attribute) instead of
 * calling AttributeUtility with the control first. Each passes its arguments on unchanged and
 * keeps no state, so the compiler picks the matching AttributeUtility overload from the static
 * types of the control and the attribute.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>The <see cref="AttributeUtility"/> updates of controls, called on the control.</summary>
    internal static class AttributeControlExtensions
    {
        /// <summary>
        /// The associatedValue is the enum value this one radio button stands for, so each button
        /// of a group needs its own call with its own value.
        /// </summary>
        public static void UpdateControlFromModel<TEnumType>(this RadioButton control, IEnumAttribute<TEnumType> attribute, TEnumType associatedValue)
            where TEnumType : struct
        {
            AttributeUtility.UpdateControlFromModel(control, attribute, associatedValue);
        }

        /// <summary>
        /// The two ComboBox overloads differ only in the attribute type, enum or integer, so the
        /// attribute's static type chooses between them.
        /// </summary>
        public static void UpdateControlFromModel<TEnumType>(this ComboBox control, IEnumAttribute<TEnumType> attribute)
        {
            AttributeUtility.UpdateControlFromModel(control, attribute);
        }

        public static void UpdateControlFromModel(this ComboBox control, IIntegerAttribute attribute)
        {
            AttributeUtility.UpdateControlFromModel(control, attribute);
        }

        public static void UpdateControlFromModel(this TextBox control, IStringAttribute attribute)
        {
            AttributeUtility.UpdateControlFromModel(control, attribute);
        }

        public static void UpdateControlFromModel(this PasswordBox control, IStringAttribute attribute)
        {
            AttributeUtility.UpdateControlFromModel(control, attribute);
        }

        public static void UpdateControlFromModel(this ToggleButton control, IBooleanAttribute attribute)
        {
            AttributeUtility.UpdateControlFromModel(control, attribute);
        }
    }
}
