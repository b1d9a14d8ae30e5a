using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using NationalInstruments.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Wraps a labelled single-selection ListBox whose items come from an enum attribute's
    /// supported values; View is the element to place in a layout, and user or programmatic
    /// selections are reported through ValueChanged.
    /// </summary>
    internal sealed class EnumListPicker<TEnumType>
        where TEnumType : struct, IConvertible
    {
        private readonly string groupName;

        internal EnumListPicker(string displayText, string groupName, VerticalAlignment labelVerticalAlignment = VerticalAlignment.Center)
        {
            this.groupName = groupName;

            Initialize(displayText, labelVerticalAlignment);
        }

        internal event EventHandler<ValueChangedEventArgs<TEnumType>> ValueChanged;

        internal UIElement View { get; private set; }

        internal int ItemCount
        {
            get { return dataSource.Count; }
        }

        internal void LoadItems(IEnumAttribute<TEnumType> attribute)
        {
            // We need to determine if this control can be drawn if the attribute is not drawable
            if (!AttributeUtility.IsAttributeDrawable(attribute))
            {
                // Collapsed frees the layout space, unlike UpdateSelectedValue, whose default of
                // Hidden keeps it.
                View.Visibility = Visibility.Collapsed;
                return;
            }
            View.Visibility = Visibility.Visible;

            // Data binding to a list does not work at this time.  We need to change the elements of the list.
            // 1) Create new list with the desired values
            // 2) Clear the old list
            // 3) Repopulate the old list with the new values
            // 4) Rebind to the old list (Tap Dance, HA!)
            var valuesToSet = new List<EnumItemInfo>();
            // Pairs with null or empty display text are skipped, so ItemCount can be smaller than
            // the number of supported values.
            foreach (var nameValuePair in attribute.SupportedEnumValuePairs)
            {
                // We don't want to base our behavior (drawing, adding) solely on the attribute being available.  We
                // want to draw as we normally would, but also allow the calling class to display the control as it
                // wishes.
                if (!string.IsNullOrEmpty(nameValuePair.Value))
                {
                    var enumItemInfo = new EnumItemInfo(groupName,
                                                        nameValuePair.Key,
                                                        nameValuePair.Value);
                    valuesToSet.Add(enumItemInfo);
                }
            }

            dataSource.Clear();
            dataSource.AddRange(valuesToSet);

            // The icon refresh below passes a copy because UpdateIcons clears
            // iconResourceNameForValue before reading its argument; passing the field itself would
            // erase every icon mapping.
            itemsView.ItemsSource = dataSource;

            // This should register the new list with the items in it (assuming the same values exist as before).
            UpdateIcons(new Dictionary<TEnumType, string>(iconResourceNameForValue));
        }

        internal void UpdateSelectedValue(IEnumAttribute<TEnumType> attribute, Visibility notDrawableVisibility = Visibility.Hidden)
        {
            // We need to determine if this control can be drawn if the attribute is not drawable
            if (!AttributeUtility.IsAttributeDrawable(attribute))
            {
                View.Visibility = notDrawableVisibility;
                return;
            }
            View.Visibility = Visibility.Visible;

            // Selection is cleared when the current value is not among the listed items, such as a
            // value whose entry was skipped for empty text.
            var itemIndex = dataSource.FindIndex(enumItemInfo => enumItemInfo.Value.Equals(attribute.CurrentValue));
            var valueToSelect = itemIndex != -1 ? dataSource[itemIndex] : null;
            // Setting SelectedItem raises SelectionChanged, so a programmatic update also fires
            // ValueChanged whenever an item ends up selected.
            itemsView.SelectedItem = valueToSelect;
        }

        internal void UpdateIcons(IDictionary<TEnumType, string> newContents)
        {
            newContents.VerifyArgumentIsNotNull("newContents");

            // The argument is read only after this clear, so it must never be the same instance as
            // iconResourceNameForValue.
            iconResourceNameForValue.Clear();
            newContents.ForEach(iconResourceNameForValue.Add);

            foreach (var enumItemInfo in dataSource)
            {
                // Only update enums that we have icons for.
                if (iconResourceNameForValue.ContainsKey(enumItemInfo.Value))
                {
                    var resourceName = iconResourceNameForValue[enumItemInfo.Value];
                    // FindResource throws when the key is not found, so every name in the map must
                    // exist in the application resources.
                    var controlTemplate = (ControlTemplate)Application.Current.FindResource(resourceName);

                    enumItemInfo.Icon = controlTemplate;
                }
                else
                {
                    // Cleared so an item keeps no icon from an earlier mapping that no longer
                    // lists its value.
                    enumItemInfo.Icon = null;
                }
            }
        }

        private void Initialize(string displayText, VerticalAlignment labelVerticalAlignment)
        {
            itemsView.SelectionMode = SelectionMode.Single;
            itemsView.SelectionChanged += OnSelectionChanged;
            itemsView.Style = (Style) Application.Current.Resources["EnumListPickerStyle"];

            label.Text = displayText;
            // Only Bottom, Center and Top have entries; passing Stretch throws
            // KeyNotFoundException here.
            var labelMarginString = LabelMarginStringForVerticalAlignment[labelVerticalAlignment];
            label.Margin = (Thickness)Application.Current.Resources[labelMarginString];

            container.Children.Add(label);
            container.Children.Add(itemsView);

            View = new Border { Style = (Style) Application.Current.FindResource("InstrumentModeToolTipDecorator") , Child = container };
        }

        private void NotifyValueChanged(TEnumType newValue)
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, new ValueChangedEventArgs<TEnumType>(default(TEnumType), newValue, PropertyChangeSource.FromManualProgrammaticChange));
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // The index maps straight into dataSource because that list is the ItemsSource; -1
            // means nothing is selected, for example after UpdateSelectedValue finds no match.
            var selectedIndex = itemsView.SelectedIndex;
            if (selectedIndex != -1)
            {
                var info = dataSource[selectedIndex];
                NotifyValueChanged(info.Value);
            }
        }

        private static readonly IDictionary<VerticalAlignment, string> LabelMarginStringForVerticalAlignment = new Dictionary<VerticalAlignment, string>()
                                                                                                               {
                                                                                                                   {VerticalAlignment.Bottom, "BottomAlignedRadioButtonLabelMargin"},
                                                                                                                   {VerticalAlignment.Center, "CenterAlignedRadioButtonLabelMargin"},
                                                                                                                   {VerticalAlignment.Top   , "TopAlignedRadioButtonLabelMargin"},
                                                                                                               };

        /// <summary>
        /// A simple view model that gets exposed to the <see cref="ListBox"/> representing our enum options.
        /// </summary>
        private sealed class EnumItemInfo : NotifyPropertyChangedBase
        {
            #region Constructors (1)

            internal EnumItemInfo(string groupName, TEnumType value, string valueAsString)
            {
                GroupName = groupName;
                Value = value;
                ValueAsString = valueAsString;
            }

            #endregion Constructors
            #region Properties (4)

            public string GroupName { get; private set; }

            public TEnumType Value { get; private set; }

            public string ValueAsString { get; private set; }

            public ControlTemplate Icon
            {
                get { return icon; }
                set
                {
                    icon = value;
                    // Notifies bindings so the item template shows a new or removed icon without
                    // rebuilding the list.
                    this.NotifyPropertyChanged(() => Icon);
                }
            }

            #endregion Properties
            #region Fields (1)

            private ControlTemplate icon;

            #endregion Fields
        }

        private readonly StackPanel container = new StackPanel();
        private readonly ListBox itemsView = new ListBox();
        private readonly TextBlock label = new TextBlock();
        private readonly IList<EnumItemInfo> dataSource = new List<EnumItemInfo>();
        private readonly IDictionary<TEnumType, string> iconResourceNameForValue = new Dictionary<TEnumType, string>();
    }
}
