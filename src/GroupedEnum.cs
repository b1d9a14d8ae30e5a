using System;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Represents an enum type grouped as the specified enum type and its static string value. The static string is used
    /// to uniquely identify usage types where the same enum may be used for different attributes.
    /// </summary>
    internal sealed class GroupedEnum<TEnumType> where TEnumType : struct, IConvertible
    {
        /// <summary>
        /// The dictionary key becomes Value and its string becomes the display Name. groupName
        /// separates uses of the same enum for different attributes.
        /// </summary>
        internal GroupedEnum(KeyValuePair<TEnumType, string> keyValuePair, string groupName)
        {
            this.Value = keyValuePair.Key;
            this.Name = keyValuePair.Value;
            this.GroupName = groupName;
        }

        /// <summary>
        /// Gets the unique value.
        /// </summary>
        public TEnumType Value
        {
            // The setters are private and are used only by the constructor, so instances cannot be
            // changed from outside.
            get;
            private set;
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Indicates the usage of the enumeration.
        /// </summary>
        public string GroupName
        {
            get;
            private set;
        }
    }
}
