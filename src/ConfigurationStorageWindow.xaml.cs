/*
 * Shows the stored configurations in a settings window and lets the user rename entries inline. It
 * does not change the storage itself; it reports each user action to listeners through
 * argument-less events. The constructor puts the storage object and a shared original-name holder
 * into the window's resources before loading the markup. Inline renaming pairs a toggle button and
 * a text box: the text box's Tag holds the button, and the button's Tag holds the text box.
 * AcceptUpdate unchecks the button and raises ConfigurationRenamed or ConfigurationRenameRejected,
 * depending on a running count of validation errors. It is reached from Return, loss of focus, a
 * selection change or ClearNameEditTextBoxFocus, while F2, Return and Escape in the list open,
 * close or cancel an edit.
 */
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using Strings = NationalInstruments.SoftFrontPanel.Resources.Strings; 
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Window for importing / exporting configurations.
    /// </summary>
    internal partial class ConfigurationStorageWindow : SettingsWindow
    {
        #region Dependency properties

        /// <summary>
        /// Holds the name for a new configuration; it starts as an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty NewNameProperty = DependencyProperty.Register(
            "NewName", typeof(string), typeof(ConfigurationStorageWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Both count properties share OnItemsChanged, so a change to either one reloads the
        /// new-configuration text; with default metadata of 0, nothing runs until a value actually
        /// changes.
        /// </summary>
        public static readonly DependencyProperty AvailableItemsProperty = DependencyProperty.Register(
            "Available", typeof(int), typeof(ConfigurationStorageWindow), new FrameworkPropertyMetadata(0, OnItemsChanged));

        public static readonly DependencyProperty MaximumItemsProperty = DependencyProperty.Register(
            "Maximum", typeof(int), typeof(ConfigurationStorageWindow), new FrameworkPropertyMetadata(0, OnItemsChanged));

        #endregion

        #region Resource key constants

        /// <summary>
        /// Keys under which the constructor stores objects in Resources; the markup must look them
        /// up by exactly these strings.
        /// </summary>
        private const string ConfigurationStorageResourceKey = "ConfigurationStorageResourceKey";
        private const string OriginalNameResourceKey = "OriginalNameResourceKey";

        #endregion

        #region Fields

        /// <summary>
        /// Running count of binding validation errors: raised on Added, lowered on Removed, and
        /// reset to 0 by AcceptUpdate after a rejected rename.
        /// </summary>
        private int numberOfValidationErrors;
        /// <summary>
        /// Holds the text the edit box had when it appeared; shared with the markup through
        /// Resources under OriginalNameResourceKey.
        /// </summary>
        private readonly DeviceConfigurationOriginalName originalName = new DeviceConfigurationOriginalName();

        #endregion

        #region Events

        /// <summary>
        /// All of these events are raised with EventArgs.Empty, so listeners learn what changed
        /// only from the sender.
        /// </summary>
        public event EventHandler CreateOverwriteChanged;
        public event EventHandler ConfigurationChosen;
        public event EventHandler ConfigurationRenameVisibilityChanged;
        public event EventHandler ConfigurationRenamed;
        public event EventHandler ConfigurationValidationChanged;
        public event EventHandler ConfigurationRenameRejected;

        #endregion

        #region Constructors

        public ConfigurationStorageWindow(IConfigurationStorage configurationStorage)
            : base(null)
        {
            // Both objects must be in Resources before InitializeComponent, or markup lookups for
            // these keys would fail while the window loads.
            this.Resources.Add(OriginalNameResourceKey, this.originalName);
            this.Resources.Add(ConfigurationStorageResourceKey, configurationStorage);
            this.InitializeComponent();
        }

        #endregion

        #region Public properties

        /// <summary>
        /// The name to use when creating a new configuration.
        /// </summary>
        public string NewName
        {
            get { return (string)this.GetValue(NewNameProperty); }
            set { this.SetValue(NewNameProperty, value); }
        }

        /// <summary>
        ///     The number of configurations already stored.
        /// </summary>
        public int AvailableItems
        {
            get
            {
                return (int)this.GetValue(AvailableItemsProperty);
            }
            set
            {
                this.SetValue(AvailableItemsProperty, value);
            }
        }

        /// <summary>
        ///     The maximum number of configurations stored.
        /// </summary>
        public int MaximumItems
        {
            get
            {
                return (int)this.GetValue(MaximumItemsProperty);
            }
            set
            {
                this.SetValue(MaximumItemsProperty, value);
            }
        }

        #endregion

        #region Dependency property changed handlers

        /// <summary>
        /// Ignores the old and new values and only resets NewConfigurationText to the localized
        /// create-new string.
        /// </summary>
        private static void OnItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var window = (ConfigurationStorageWindow)o;
            window.NewConfigurationText.Text = Strings.CreateNewConfiguration;
        }

        #endregion

        #region Widget event handlers

        /// <summary>
        /// Forwards the clicked radio button as sender so listeners can tell which of create or
        /// overwrite was chosen.
        /// </summary>
        private void OnRadioButtonSelected(object sender, RoutedEventArgs e)
        {
            if (this.CreateOverwriteChanged != null)
            {
                this.CreateOverwriteChanged(sender, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// When the edit box appears, its current text is saved as the original name, then all text
        /// is selected and focused so typing replaces it. When it hides, the saved name is cleared.
        /// The event is raised last, so listeners see the updated original name.
        /// </summary>
        private void NameEditTextBoxChangedVisibility(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (textBox.Visibility == Visibility.Visible)
            {
                this.originalName.OriginalName = textBox.Text;
                textBox.SelectAll();
                textBox.Focus();
            }
            else
            {
                this.originalName.OriginalName = string.Empty;
            }

            if (this.ConfigurationRenameVisibilityChanged != null)
            {
                this.ConfigurationRenameVisibilityChanged(sender, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only Return commits here; the event's original source is passed on, and its Tag must be
        /// the row's toggle button.
        /// </summary>
        private void OnNameEditTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var originalSource = (FrameworkElement)e.OriginalSource;
                this.AcceptUpdate(originalSource);
            }
        }

        /// <summary>
        /// Commits only when the element focused in this window is named NameEditTextBox; with
        /// nothing focused it returns without raising any event.
        /// </summary>
        private void ClearNameEditTextBoxFocus(object sender, System.EventArgs e)
        {
            IInputElement focusedElement = FocusManager.GetFocusedElement(this);
            if (focusedElement == null)
            {
               return;
            }

            var frameworkElement = (FrameworkElement)focusedElement;
            if (frameworkElement.Name == "NameEditTextBox")
            {
                this.AcceptUpdate(frameworkElement);
            }
        }

        /// <summary>
        /// Commits whenever the edit box loses focus, so clicking elsewhere keeps the typed name.
        /// </summary>
        private void OnNameEditTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)e.OriginalSource;
            this.AcceptUpdate(textBox);
        }

        /// <summary>
        /// Actions other than Added and Removed leave the count unchanged, but the event is still
        /// raised.
        /// </summary>
        private void OnValidationChanged(object sender, ValidationErrorEventArgs errorArgs)
        {
            if (errorArgs.Action == ValidationErrorEventAction.Added)
            {
                this.numberOfValidationErrors++;
            }
            else if (errorArgs.Action == ValidationErrorEventAction.Removed)
            {
                this.numberOfValidationErrors--;
            }

            if (this.ConfigurationValidationChanged != null)
            {
               this.ConfigurationValidationChanged(sender, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// The text box's Tag is its toggle button, and its visual parent's Tag is the
        /// configuration item, which becomes the sender of ConfigurationRenamed. The button is
        /// unchecked before either outcome event, so the edit closes in both cases. Example: a
        /// binding adds one error, so the count is 1; on Return the rename is rejected and the
        /// count goes back to 0, so the next edit starts clean.
        /// </summary>
        private void AcceptUpdate(FrameworkElement originalSource)
        {
            var editButton = (ToggleButton)originalSource.Tag;
            var parent = (FrameworkElement)VisualTreeHelper.GetParent(originalSource);
            object o = parent.Tag;
            editButton.IsChecked = false;
            if (this.numberOfValidationErrors == 0)
            {
                if (this.ConfigurationRenamed != null)
                {
                    this.ConfigurationRenamed(o, System.EventArgs.Empty);
                }
            }
            else
            {
                if (this.ConfigurationRenameRejected != null)
                {
                    this.ConfigurationRenameRejected(this, System.EventArgs.Empty);
                }

                this.numberOfValidationErrors = 0;
            }
        }

        /// <summary>
        /// For each deselected item, finds the edit boxes whose parent Tag is that same object (by
        /// reference) and that are still visible, then commits them so no edit stays open on a row
        /// the user has left.
        /// </summary>
        private void OnConfigurationsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            List<TextBox> textBoxCollection = this.ConfigurationsListBox.FindAllChildrenOfType<TextBox>();
            foreach (ConfigurationStorageItem configurationItem in e.RemovedItems)
            {
                foreach (TextBox textBox in textBoxCollection)
                {
                    var tmpItem = (ConfigurationStorageItem)((FrameworkElement)textBox.Parent).Tag;
                    if (ReferenceEquals(tmpItem, configurationItem) && textBox.Visibility == Visibility.Visible)
                    {
                        this.AcceptUpdate(textBox);
                    }
                }
            }
        }

        /// <summary>
        /// A double-click passes the mouse arguments through to ConfigurationChosen, unlike the
        /// other events.
        /// </summary>
        private void OnTextBoxShowerPreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.ConfigurationChosen(sender, e);
        }

        private void OnConfigurationsListBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // F2 finds the toggle button whose parent Tag is the selected item, checks it to show
            // the edit box, then focuses and selects the text box held in its Tag; it stops at the
            // first match.
            if (e.Key == Key.F2)
            {
                List<ToggleButton> buttonCollection = this.ConfigurationsListBox.FindAllChildrenOfType<ToggleButton>();
                var configurationItem = (ConfigurationStorageItem)this.ConfigurationsListBox.SelectedItem;
                foreach (ToggleButton button in buttonCollection)
                {
                    var tmpItem = (ConfigurationStorageItem)((FrameworkElement)button.Parent).Tag;
                    if (ReferenceEquals(tmpItem, configurationItem))
                    {
                        button.IsChecked = true;
                        var textBoxBase = (TextBoxBase)button.Tag;
                        textBoxBase.Focus();
                        textBoxBase.SelectAll();
                        break;
                    }
                }
            }
            else if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                // Return and Escape act only if the selected row's button is checked; otherwise
                // the loop breaks and the key is left unhandled for the list.
                List<ToggleButton> buttonCollection = this.ConfigurationsListBox.FindAllChildrenOfType<ToggleButton>();
                var configurationItem = (ConfigurationStorageItem)this.ConfigurationsListBox.SelectedItem;
                foreach (ToggleButton button in buttonCollection)
                {
                    var tmpItem = (ConfigurationStorageItem)((FrameworkElement)button.Parent).Tag;
                    if (!ReferenceEquals(tmpItem, configurationItem)) continue;

                    if (!button.IsChecked.Value) break;

                    if (e.Key == Key.Escape)
                    {
                        // Escape copies OldName back into Name, then UpdateTarget pushes the bound
                        // source back into the text box, discarding what was typed.
                        var textBox = (TextBox)button.Tag;
                        var expr = textBox.GetBindingExpression(TextBox.TextProperty);
                        tmpItem.Name = tmpItem.OldName;
                        expr.UpdateTarget();
                    }

                    // Marking the key handled keeps the list from processing Return or Escape
                    // again once the edit is closed.
                    button.IsChecked = false;
                    e.Handled = true;
                    break;
                }
            }
        }
        
        #endregion
    }
}
