/*
 * Holds small building blocks of the panels, each working on its own: thin subclasses of framework
 * and library controls, routed commands for the oscilloscope views, and code-built templates for
 * detail lines and notifications. DetailsExpander shows DetailsExpanderSource items as "Title:
 * Value" lines. NotificationsPopupContent builds errors, warnings and messages sections, whose
 * items show a title, a description and one button per named action. A click on such a button
 * first raises ActionButtonClick and then runs the action.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using NationalInstruments.Controls;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>The program's button.</summary>
    public class Button : System.Windows.Controls.Button
    {
    }

    /// <summary>The program's up-down numeric entry.</summary>
    public class NumericUpDown : NumericTextBoxDouble
    {
    }

    /// <summary>Picks one of a list of key/value items, showing the values; SelectedValue is the key.</summary>
    public class ItemPicker : ComboBox
    {
        public ItemPicker()
        {
            // Items are expected to expose Key and Value, as the KeyValuePair entries of a
            // dictionary do. The list shows Value, while SelectedValue and its binding use Key.
            DisplayMemberPath = "Value";
            SelectedValuePath = "Key";
        }
    }

    /// <summary>Commands of the oscilloscope's settings views.</summary>
    public static class MsoCommands
    {
        /// <summary>
        /// Each command's display text equals its name. The commands do nothing by themselves until
        /// a CommandBinding on a view handles them.
        /// </summary>
        public static readonly RoutedUICommand AddMsoBus = new RoutedUICommand("AddMsoBus", "AddMsoBus", typeof(MsoCommands));
        public static readonly RoutedUICommand RemoveMsoBus = new RoutedUICommand("RemoveMsoBus", "RemoveMsoBus", typeof(MsoCommands));
        public static readonly RoutedUICommand EnableDisableMsoBus = new RoutedUICommand("EnableDisableMsoBus", "EnableDisableMsoBus", typeof(MsoCommands));
        public static readonly RoutedUICommand AddMsoMeasurement = new RoutedUICommand("AddMsoMeasurement", "AddMsoMeasurement", typeof(MsoCommands));
        public static readonly RoutedUICommand RemoveMsoMeasurement = new RoutedUICommand("RemoveMsoMeasurement", "RemoveMsoMeasurement", typeof(MsoCommands));
        public static readonly RoutedUICommand EnableDisableMsoDigitalChannel = new RoutedUICommand("EnableDisableMsoDigitalChannel", "EnableDisableMsoDigitalChannel", typeof(MsoCommands));
        public static readonly RoutedUICommand EnableDisableGlitchTriggerChannel = new RoutedUICommand("EnableDisableGlitchTriggerChannel", "EnableDisableGlitchTriggerChannel", typeof(MsoCommands));

        /// <summary>CanExecute handler for commands that can always run.</summary>
        public static void CommandCanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Handled stops the CanExecute query from routing further up, so an outer binding
            // cannot disable these commands.
            e.CanExecute = true;
            e.Handled = true;
        }
    }

    /// <summary>One title/value line shown by a <see cref="DetailsExpander"/>.</summary>
    public sealed class DetailsExpanderSource : DependencyObject
    {
        /// <summary>
        /// Both are registered without metadata, so they default to null and have no change
        /// callbacks. The public getters are read-only, so updates go through UpdateTitleAndValue.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(DetailsExpanderSource));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(DetailsExpanderSource));

        public DetailsExpanderSource(string title, string value)
        {
            UpdateTitleAndValue(title, value);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
        }

        public void UpdateTitleAndValue(string title, string value)
        {
            SetValue(TitleProperty, title);
            // As dependency properties, the new values reach bound text at once, without a
            // separate change event.
            SetValue(ValueProperty, value);
        }
    }

    /// <summary>An expander that lists title/value details.</summary>
    public class DetailsExpander : Expander
    {
        private readonly ItemsControl items = new ItemsControl();

        public DetailsExpander()
        {
            var template = new DataTemplate();
            var line = new FrameworkElementFactory(typeof(TextBlock));
            // Each item becomes one TextBlock bound to its own Title and Value. A source with
            // title "Gain" and value "2" shows "Gain: 2" and follows later updates.
            line.SetBinding(TextBlock.TextProperty, new System.Windows.Data.MultiBinding
            {
                StringFormat = "{0}: {1}",
                Bindings = { new System.Windows.Data.Binding("Title"), new System.Windows.Data.Binding("Value") },
            });
            template.VisualTree = line;
            items.ItemTemplate = template;
            Content = items;
        }

        public IEnumerable<DetailsExpanderSource> Source
        {
            // Reading Source casts ItemsSource back, so it returns exactly the sequence that was
            // set, or null before any was set.
            get { return (IEnumerable<DetailsExpanderSource>)items.ItemsSource; }
            set { items.ItemsSource = value; }
        }
    }

    /// <summary>The list of notifications (errors, warnings, messages) shown in the notifications popup.</summary>
    public class NotificationsPopupContent : UserControl
    {
        public NotificationsPopupContent()
        {
            var panel = new StackPanel();
            // Sections are stacked in the order errors, warnings, messages, each with a bold
            // header from the resource strings. Both the section panel and its list are exposed.
            ErrorsStackPanel = AddSection(panel, NationalInstruments.SoftFrontPanel.Resources.Strings.Errors, out ItemsControl errors);
            ErrorsItemsControl = errors;
            WarningsStackPanel = AddSection(panel, NationalInstruments.SoftFrontPanel.Resources.Strings.Warnings, out ItemsControl warnings);
            WarningsItemsControl = warnings;
            MessagesStackPanel = AddSection(panel, NationalInstruments.SoftFrontPanel.Resources.Strings.Messages, out ItemsControl messages);
            MessagesItemsControl = messages;
            // The vertical scroll bar appears only when the sections are taller than the available
            // height.
            Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>Raised when an action button of a notification is clicked, before its action runs (the list is still the one shown).</summary>
        public event RoutedEventHandler ActionButtonClick;

        public StackPanel ErrorsStackPanel { get; }

        public StackPanel WarningsStackPanel { get; }

        public StackPanel MessagesStackPanel { get; }

        public ItemsControl ErrorsItemsControl { get; }

        public ItemsControl WarningsItemsControl { get; }

        public ItemsControl MessagesItemsControl { get; }

        private StackPanel AddSection(Panel parent, string header, out ItemsControl itemsControl)
        {
            var section = new StackPanel();
            section.Children.Add(new TextBlock { Text = header, FontWeight = FontWeights.Bold });
            // Every section builds its own template, but all of them route action clicks to the
            // same OnActionButtonClick.
            itemsControl = new ItemsControl { ItemTemplate = CreateNotificationTemplate() };
            section.Children.Add(itemsControl);
            parent.Children.Add(section);
            return section;
        }

        private DataTemplate CreateNotificationTemplate()
        {
            // Title, description, then one button per action (bound to the notification's Actions).
            var root = new FrameworkElementFactory(typeof(StackPanel));
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Title"));
            title.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            var description = new FrameworkElementFactory(typeof(TextBlock));
            description.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Description"));
            description.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            var actions = new FrameworkElementFactory(typeof(ItemsControl));
            // Actions is read from each notification, and each of its items shows as a button
            // labelled with its Name.
            actions.SetBinding(ItemsControl.ItemsSourceProperty, new System.Windows.Data.Binding("Actions"));
            var button = new FrameworkElementFactory(typeof(System.Windows.Controls.Button));
            button.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding("Name"));
            // AddHandler on the factory attaches the click handler to every button the template
            // creates.
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnActionButtonClick));
            actions.SetValue(ItemsControl.ItemTemplateProperty, new DataTemplate { VisualTree = button });
            root.AppendChild(title);
            root.AppendChild(description);
            root.AppendChild(actions);
            return new DataTemplate { VisualTree = root };
        }

        private void OnActionButtonClick(object sender, RoutedEventArgs e)
        {
            // The button's data context is the action item of the template. It is read before the
            // event is raised, so the action that runs is the one clicked even if a handler
            // changes the list.
            var namedAction = ((FrameworkElement)sender).DataContext as Model.NamedAction;
            ActionButtonClick?.Invoke(this, e);
            // If the data context is not a NamedAction, or its Action is null, the click ends
            // after the event.
            namedAction?.Action?.Invoke();
        }
    }

    /// <summary>A banner announcing a new notification; clicking it opens the notifications.</summary>
    public class NewNotificationPopup : UserControl
    {
        public NewNotificationPopup(string title, string description)
        {
            var panel = new StackPanel { Margin = new Thickness(6) };
            panel.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold });
            panel.Children.Add(new TextBlock { Text = description, TextWrapping = TextWrapping.Wrap });
            // Stretching the content makes the whole banner one button. It is exposed as HitTarget
            // so the owner can subscribe to its click.
            HitTarget = new System.Windows.Controls.Button { Content = panel, HorizontalContentAlignment = HorizontalAlignment.Stretch };
            Content = HitTarget;
        }

        /// <summary>The clickable area of the banner.</summary>
        public System.Windows.Controls.Button HitTarget { get; }
    }
}
