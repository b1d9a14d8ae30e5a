/*
 * Holds per-channel data for the advanced and miscellaneous channel settings panes as WPF
 * dependency properties. The constructor fixes the channel, its pane and the list-box group string
 * derived from the channel type. Changes to ChannelIsEnabled pass through a static property
 * callback to the instance's CheckboxIsCheckedChanged event, whose handler list is updated without
 * locks. AddAttributeActions ties the channel's name alias to the ChannelName property so the
 * displayed name follows it.
 */
using System;
using System.Windows;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// This is the data used by AdvancedChannelSettingsPane and MiscellaneousAnalogChannelSettingsPane
    /// Note, if you add items here, make sure to add them to the style in VirtualBenchMainWindow
    /// </summary>
    class AdvancedChannelSettingsInformation : DependencyObject
    {
        // create our required properties:
        public static readonly DependencyProperty ChannelIsEnabledProperty = DependencyProperty.Register("ChannelIsEnabled", typeof(bool), typeof(AdvancedChannelSettingsInformation), new FrameworkPropertyMetadata(new PropertyChangedCallback(OnCheckboxIsCheckedChanged)));  // our checkbox
        /// <summary>
        /// Defaults to Visible, so the checkbox shows unless a caller hides it.
        /// </summary>
        public static readonly DependencyProperty CheckBoxVisibilityProperty = DependencyProperty.Register("CheckBoxVisibility", typeof(Visibility), typeof(AdvancedChannelSettingsInformation), new PropertyMetadata(Visibility.Visible));  // our checkbox
        /// <summary>
        /// Has no CLR wrapper; it is written only by the action registered in AddAttributeActions
        /// and is read through the dependency property itself.
        /// </summary>
        public static readonly DependencyProperty ChannelNameProperty = DependencyProperty.Register("ChannelName", typeof(string), typeof(AdvancedChannelSettingsInformation), new PropertyMetadata(string.Empty));  // our channel name string        
        /// <summary>
        /// Set once in the constructor from StringForChannelType; it stays empty for channel types
        /// other than Reference and Math.
        /// </summary>
        public static readonly DependencyProperty ListBoxGroupProperty = DependencyProperty.Register("ListBoxGroup", typeof(string), typeof(AdvancedChannelSettingsInformation), new PropertyMetadata(string.Empty));  // our miscellaneous channel type        
        public static readonly DependencyProperty CustomTooltipContentProperty = DependencyProperty.Register("CustomTooltipContent", typeof(FrameworkElement), typeof(AdvancedChannelSettingsInformation), new PropertyMetadata(null, null));  // the body of our tooltip
        public static readonly DependencyProperty TooltipTitleProperty = DependencyProperty.Register("TooltipTitle", typeof(string), typeof(AdvancedChannelSettingsInformation), new PropertyMetadata(null, null));   // the title of our tooltip        
        public static readonly DependencyProperty ShowTooltipEvenIfClickedProperty = DependencyProperty.Register("ShowTooltipEvenIfClicked", typeof(bool), typeof(AdvancedChannelSettingsInformation), new PropertyMetadata(false)); // should our tooltip appear even if we're clicked?        
        /// <summary>
        /// Must equal the name passed to Register for ListBoxGroupProperty above, or style
        /// references by this name stop matching.
        /// </summary>
        public const string ListBoxGroupDependencyPropertyName = "ListBoxGroup"; // we declare a readonly that is the name of the dependency property so that our styles can reference it (XAML won't allow referencing just by normal properties)

        /// <summary>
        /// Handler list behind CheckboxIsCheckedChanged; null while there are no subscribers.
        /// </summary>
        private DependencyPropertyChangedEventHandler checkboxIsCheckedChanged;

        /// <summary>
        /// Channel and pane are stored through private setters and do not change afterwards.
        /// </summary>
        internal AdvancedChannelSettingsInformation(IMsoAnalogChannel channel, FrameworkElement advancedSettingsPane, MiscellaneousChannelType channelType)
        {
            Channel = channel;
            AdvancedSettingsPane = advancedSettingsPane;
            SetValue(AdvancedChannelSettingsInformation.ListBoxGroupProperty, StringForChannelType(channelType));
        }

        // one of our events, the fact that our checkbox IsChecked has changed:
        internal event DependencyPropertyChangedEventHandler CheckboxIsCheckedChanged
        {
            // Lock-free add that reads the current list, combines it with value, and stores the
            // result only if the field still holds what was read. If another thread changed it in
            // between, CompareExchange returns that newer list, which differs from actual, and the
            // loop retries with it, so a concurrent subscription is not lost.
            add
            {
                DependencyPropertyChangedEventHandler original = this.checkboxIsCheckedChanged;
                DependencyPropertyChangedEventHandler actual;
                do
                {
                    actual = original;
                    DependencyPropertyChangedEventHandler updated = (DependencyPropertyChangedEventHandler)Delegate.Combine(actual, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.checkboxIsCheckedChanged, updated, actual);
                }
                while (original != actual);
            }
            // Uses the same retry loop as add but calls Delegate.Remove; removing a handler that
            // is not subscribed leaves the list as it was.
            remove
            {
                DependencyPropertyChangedEventHandler original = this.checkboxIsCheckedChanged;
                DependencyPropertyChangedEventHandler actual;
                do
                {
                    actual = original;
                    DependencyPropertyChangedEventHandler updated = (DependencyPropertyChangedEventHandler)Delegate.Remove(actual, value);
                    original = System.Threading.Interlocked.CompareExchange(ref this.checkboxIsCheckedChanged, updated, actual);
                }
                while (original != actual);
            }
        }

        internal IMsoAnalogChannel Channel { get; private set; }
        internal FrameworkElement AdvancedSettingsPane { get; private set; }

        // properties
        internal bool ChannelIsEnabled
        {
            // Backed by ChannelIsEnabledProperty, so a set through here or through a binding
            // raises OnCheckboxIsCheckedChanged when the value actually changes.
            get { return (bool)GetValue(AdvancedChannelSettingsInformation.ChannelIsEnabledProperty); }
            set { SetValue(AdvancedChannelSettingsInformation.ChannelIsEnabledProperty, value); }
        }

        internal Visibility CheckBoxVisibility
        {
            get { return (Visibility)GetValue(AdvancedChannelSettingsInformation.CheckBoxVisibilityProperty); }
            set { SetValue(AdvancedChannelSettingsInformation.CheckBoxVisibilityProperty, value); }
        }

        /// <summary>
        /// Null, the registered default, when no custom tooltip body is supplied.
        /// </summary>
        internal FrameworkElement CustomTooltipContent
        {
            get { return (FrameworkElement)GetValue(AdvancedChannelSettingsInformation.CustomTooltipContentProperty); }
            set { SetValue(AdvancedChannelSettingsInformation.CustomTooltipContentProperty, value); }
        }

        internal string TooltipTitle
        {
            get { return (string)GetValue(AdvancedChannelSettingsInformation.TooltipTitleProperty); }
            set { SetValue(AdvancedChannelSettingsInformation.TooltipTitleProperty, value); }
        }

        internal bool ShowTooltipEvenIfClicked
        {
            get { return (bool)GetValue(AdvancedChannelSettingsInformation.ShowTooltipEvenIfClickedProperty); }
            set { SetValue(AdvancedChannelSettingsInformation.ShowTooltipEvenIfClickedProperty, value); }
        }

        /// <summary>
        /// Adds an action keyed on the channel's NameAlias attribute. The action copies the alias's
        /// current value into ChannelNameProperty, so the shown channel name is refreshed each time
        /// the list runs it.
        /// </summary>
        internal void AddAttributeActions(AttributeActionList attributeActionList)
        {
            attributeActionList.Add(this.Channel.NameAlias, () => 
                { 
                    SetValue(AdvancedChannelSettingsInformation.ChannelNameProperty, this.Channel.NameAlias.CurrentValue); 
                });
        }

        /// <summary>
        /// WPF calls this when ChannelIsEnabled changes. It forwards the same sender and arguments
        /// to the instance's subscribers and does nothing when there are none.
        /// </summary>
        private static void OnCheckboxIsCheckedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            AdvancedChannelSettingsInformation information = (AdvancedChannelSettingsInformation)sender;
            if (information.checkboxIsCheckedChanged != null)
            {
                information.checkboxIsCheckedChanged.Invoke(sender, e);
            }
        }

        /// <summary>
        /// Maps Reference and Math to their localized strings and any other value to an empty
        /// string, the same as the property's default.
        /// </summary>
        private static string StringForChannelType(MiscellaneousChannelType type)
        {
            return type == MiscellaneousChannelType.Reference ? Strings.Reference :
                   type == MiscellaneousChannelType.Math ? Strings.Math :
                   string.Empty;
        }
    }
}
