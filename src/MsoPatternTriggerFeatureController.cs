using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// This class handles the pattern trigger feature for MSO models.
    /// </summary>
    internal sealed class MsoPatternTriggerFeatureController : MsoTriggerTypeFeatureController
    {
        #region Constants
        /// <summary>
        /// Dictionary defining resource string for display in various languages for different font sizes.
        /// Add new language and adjust these sizes to take into account length of the resource strings.
        /// </summary>
        private static readonly Dictionary<string, double> FontSizeForLanguage = new Dictionary<string, double>
                                                                          {
                                                                              { "zh-CN", 12.0 },
                                                                              { "ko-KR", 11.0 },
                                                                              { "ja-JP", 11.0 },
                                                                              { "en-US", 10.0 },
                                                                              { "de-DE", 10.0 },
                                                                              { "fr-FR", 9.0 },
                                                                              { OtherLanguage, 10.0 }
                                                                          };

        /// <summary>
        /// As a const this is fixed at compile time, so the static dictionary above can use it even
        /// though it is declared later. The long key cannot match a culture name, so it serves only
        /// as the fallback entry.
        /// </summary>
        private const string OtherLanguage = "MsoPatternTriggerFeatureController.FontSizeForLanguage.OtherLanguageKey";
        #endregion
        #region Data Members
        /// <summary>
        /// Reference to the current model for pattern trigger.
        /// </summary>
        private readonly IPatternTriggerChannelSource currentTrigger;

        /// <summary>
        /// Reference to Settings View class for the main pattern trigger features.
        /// </summary>
        private readonly MsoPatternTriggerSettingsView patternSettingsView = new MsoPatternTriggerSettingsView();

        /// <summary>
        /// Reference to Main View class for the main pattern trigger features.
        /// </summary>
        private readonly MsoPatternTriggerView patternMainView = new MsoPatternTriggerView();

        /// <summary>
        /// Collection of observable digital pattern groups for data binding.
        /// </summary>
        private ObservableCollection<ObservableDigitalPatternGroup> observableDigitalPatternGroups = new ObservableCollection<ObservableDigitalPatternGroup>();
        #endregion

        /// <summary>
        /// Creates a new instance of the pattern trigger feature controller for MSOs.
        /// </summary>
        /// <param name="controller">
        /// MSO instrument controller instance.
        /// </param>
        public MsoPatternTriggerFeatureController(InstrumentController<IMsoInstrument> controller) : base(controller)
        {
            // Get the pattern trigger model object. Note this code assumes that
            // digital trigger maintains only one trigger per trigger type. Please refer
            // to Trigger.UpdateTriggerListWithCurrentSources() in software model for more
            // details.
            // Since we ensure that digital trigger has single trigger per type the below command is 
            // OK as it returns the pattern trigger model we want.
            currentTrigger = (IPatternTriggerChannelSource) Instrument.Trigger.Triggers.First();
        }

        #region FeatureController overrides

        /// <summary>
        /// Reference to settings view for the trigger pattern feature.
        /// </summary>
        internal override FrameworkElement SettingsView
        {
            get
            {
                return patternSettingsView;
            }
        }

        internal override FrameworkElement MainView
        {
            get
            {
                return patternMainView;
            }
        }

        internal override TriggerType TriggerType
        {
            get
            {
                return TriggerType.MsoDigitalPattern;
            }
        }

        /// <summary>
        /// Collects advanced trigger settings menu items.
        /// </summary>
        /// <returns>Null, notify clients that there is no advanced settings for pattern.</returns>
        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            // no advanced settings
            return null;
        }

        /// <summary>
        /// Initializes UI components (setting and main view). Called when LabUI spawns the
        /// mso feature controllers and performs any one time initialization that is necessary within the
        /// feature controller.
        /// </summary>
        public override void InitializeComponentsInternal()
        {
            #region Set-up databinding for Settings Window
            // Set up model objects now - don't want to wait for local UI
            foreach (IDigitalPatternGroup digitalPatternGroup in currentTrigger.DigitalPattern)
            {
                // Groups are appended without clearing, so this must run once per instance.
                // CollectMainAttributesAndEventsLists walks this collection and registers actions
                // only for groups already added here.
                observableDigitalPatternGroups.Add(new ObservableDigitalPatternGroup(digitalPatternGroup));
            }

            #region Set-up databinding for Main window
            // The size is chosen from the culture name: "fr-FR" gives 9.0, while a culture not in
            // the table, such as "es-ES", gives the fallback 10.0.
            patternMainView.NoPatternConfiguredWarningFontSize = FontSizeForNoPatternConfiguredWarning(CultureInfo.CurrentCulture.Name);
            #endregion
            #endregion

            #region Populate UI here
            patternSettingsView.patternGroupsListBox.ItemsSource = observableDigitalPatternGroups;
            // Selecting the first group gives the set-all-lines buttons a target; with no group
            // selected, those clicks change nothing.
            patternSettingsView.patternGroupsListBox.SelectedIndex = 0;
            // Both views share one collection, so the settings and main views show the same
            // wrappers.
            patternMainView.patternGroupsItemsControl.ItemsSource = observableDigitalPatternGroups;
            #endregion
            
            #region Initialize holdoff control
            AttributeUtility.InitializeControlFromModel(patternSettingsView.TriggerDelayControl, Instrument.Trigger.DelayIndicator);
            #endregion
        }

        /// <summary>
        /// This overriden method is called by the base class implementation CreateNotifyEventHandlerList().
        /// After creating the lists of model attributes and UI actions related off/on the main view page controls,
        /// it calls this method. Please see parent class for more details for more details.
        /// </summary>
        /// <param name="attributeActionList">Populated, non-null collection of attribute actions for the pattern trigger main feature controller.</param>
        /// <param name="eventCommandList">Populated, non-null collection of event commands for the pattern trigger main feature controller.</param>
        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList,
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false );

            #region Attaching Model / UI here

            #region Attaching references to model objects
            foreach (ObservableDigitalPatternGroup observableDigitalPatternGroup in observableDigitalPatternGroups)
            {
                foreach (ObservableDigitalPatternChannel observableDigitalPatternChannel in observableDigitalPatternGroup.DigitalPatternChannels)
                {
                    // The model channel is read once per iteration so each closure watches its own
                    // channel.
                    IDigitalPatternChannel digitalPatternChannel = observableDigitalPatternChannel.GetModelObject();

                    // On a switch to digital-only mode, the first group is selected again, undoing
                    // the cleared selection that mixed-signal mode leaves behind. This action is
                    // registered once per channel, and each run sets the same index.
                    attributeActionList.Add(Instrument.InstrumentMode, new Action(
                        () =>
                        {
                            if (Instrument.InstrumentMode.CurrentValue == MonitorMode.Digital)
                            {
                                patternSettingsView.patternGroupsListBox.SelectedIndex = 0;
                            }
                        }));

                    // Both the state and its string form are raised so that bindings on either
                    // property refresh. The group flag can change with any of its lines.
                    attributeActionList.Add(digitalPatternChannel.DigitalPatternState, () =>
                    {
                        observableDigitalPatternChannel.NotifyPropertyChanged(() => observableDigitalPatternChannel.DigitalPatternState);
                        observableDigitalPatternChannel.NotifyPropertyChanged(() => observableDigitalPatternChannel.DigitalPatternStateAsString);
                        observableDigitalPatternGroup.NotifyPropertyChanged(() => observableDigitalPatternGroup.GroupContainsUnignoredChannels);

                        // Set visibility of warning and pattern configured options
                        bool patternConfigured = currentTrigger.DigitalPattern.Any(port => port.GroupContainsUnignoredChannels);
                        // Visibility is recomputed across every group, not just this one. The
                        // warning shows only when no group has an unignored line, and exactly one
                        // of the two elements is visible.
                        patternMainView.patternGroupsItemsControl.Visibility = patternConfigured ? Visibility.Visible : Visibility.Collapsed;
                        patternMainView.NoPatternConfiguredWarning.Visibility = patternConfigured ? Visibility.Collapsed : Visibility.Visible;
                    });

                    // NameAlias belongs to the source channel, so a rename made elsewhere must be
                    // pushed to this wrapper.
                    attributeActionList.Add(digitalPatternChannel.SourceChannel.NameAlias, () =>
                    {
                        observableDigitalPatternChannel.NotifyPropertyChanged(() => observableDigitalPatternChannel.NameAlias);
                    });
                }
            }
            #endregion
            #endregion
        }

        /// <summary>
        /// This overriden method is called by the base class implementation CreateNotifyEventHandlerList().
        /// After creating the lists of model attributes and attach/update routines for all pages controls for
        /// this feature, it then calls this method. Please see parent class for more details on flow of feature 
        /// controller initialisation and an explanation of why this is not done within feature controller constructor.
        /// </summary>
        /// <param name="attributeActionList">Populated, non-null collection of attribute actions for the pattern trigger settings feature controller.</param>
        /// <param name="eventCommandList">Populated, non-null collection of event commands for the pattern trigger settings feature controller.</param>
        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList,
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            #region Attaching attributeActionList
            IEnumAttribute<MonitorMode> instrumentMonitorMode = Instrument.InstrumentMode;
            attributeActionList.Add(instrumentMonitorMode, () =>
            {
                // Mixed-signal mode clears the group selection. OnSetAllLinesClicked then finds no
                // group and leaves the pattern unchanged.
                if (instrumentMonitorMode.CurrentValue == MonitorMode.MixedSignal)
                {
                    patternSettingsView.patternGroupsListBox.SelectedItem = null;
                }
            });

            // The delay control is wired through the shared helper, using the same control
            // initialized in InitializeComponentsInternal.
            CollectTriggerDelayAttributesAndEventsList(attributeActionList, eventCommandList, patternSettingsView.TriggerDelayControl);

            #region Update Settings view -related model attribute and register UI event command list.
            #region command event handler for trigger pattern
            // One handler serves every channel's combo box. The view raises TriggerPatternChanged
            // with the combo box as sender, and OnTriggerPatternChanged finds the channel through
            // its Tag.
            eventCommandList.Add(RegisterEventCommandInternal.CreateTriggerPatternChangedEventCommand(patternSettingsView, OnTriggerPatternChanged));
            #endregion
            
            #region event command handler for button for setting digital pattern state
            // Every child of SetAllLineStackPanel must be a ButtonBase, or the cast in this loop
            // throws InvalidCastException. Each Tag must also hold a DigitalPatternState for
            // OnSetAllLinesClicked.
            foreach (ButtonBase pattern in patternSettingsView.SetAllLineStackPanel.Children)
            {
                eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(pattern, OnSetAllLinesClicked));
            }
            #endregion
            #endregion
            #endregion
        }

        /// <summary>
        /// Gets an appropriate font size for NoPatternConfigured warning text
        /// </summary>
        /// <param name="cultureCode">language code for approriate resource file, eg. fr-FR</param>
        /// <returns>Font size to be used for the current resource language file</returns>
        private static double FontSizeForNoPatternConfiguredWarning(string cultureCode)
        {
            // if definition exists for cultureCode return specific value, otherwise return default value
            if (FontSizeForLanguage.ContainsKey(cultureCode))
            {
                return FontSizeForLanguage[cultureCode];
            }

            // Any culture without its own entry gets the OtherLanguage size.
            return FontSizeForLanguage[OtherLanguage];
        }
        #endregion

        #region Event-handlers
        /// <summary>
        /// Called when all lines should have the same trigger pattern (eg. go low for all lines).
        /// </summary>
        /// <param name="sender">An instance of the FrameworkElement through which,
        /// Click event is triggered.</param>
        /// <param name="e">An instance of the RoutedEventArgs for the event argument.</param>
        private void OnSetAllLinesClicked(object sender, RoutedEventArgs e)
        {
            // The sender is the clicked button. Its Tag holds the state to apply, and the unboxing
            // throws InvalidCastException if it is not a DigitalPatternState.
            FrameworkElement setAllLinesButton = (FrameworkElement)sender;

            // Get the pattern to set.
            DigitalPatternState patternState = (DigitalPatternState)setAllLinesButton.Tag;

            // The group is read when the click happens, before the hardware update runs, so the
            // action applies to the group selected at click time.
            ObservableDigitalPatternGroup digitalPatternGroup = (ObservableDigitalPatternGroup) patternSettingsView.patternGroupsListBox.SelectedItem;

            Action updateModel = new Action(() =>
                                               {
                                                   // Null when no group is selected, for instance after
                                                   // mixed-signal mode cleared the selection.
                                                   if (digitalPatternGroup != null)
                                                   {
                                                       foreach (ObservableDigitalPatternChannel observableDigitalPatternChannel in digitalPatternGroup.DigitalPatternChannels)
                                                       {
                                                           IDigitalPatternChannel digitalPatternChannel = observableDigitalPatternChannel.GetModelObject();

                                                           // Every line of the group gets the same state. Each
                                                           // line then raises its own DigitalPatternState
                                                           // change, and the main view's visibility is
                                                           // recomputed once per line.
                                                           digitalPatternChannel.DigitalPatternState.CurrentValue = patternState;
                                                       }
                                                   }
                                               });

            Instrument.UpdateHardwareWithAction(updateModel,
                                                true, true, false);
        }

        /// <summary>
        /// Sets the appropriate pattern trigger when the UI control for it changes its value.
        /// </summary>
        /// <param name="sender">Combobox through which the pattern pattern is set.</param>
        /// <param name="selectionChangedEventArgs">Using the EventArgs in this class, we retrieve the new
        /// pattern value that's triggered by the UI control that initiate the call to this function</param>
        private void OnTriggerPatternChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            Selector senderUIControl = (Selector)sender;
            ObservableDigitalPatternChannel item;
            
            // A null SelectedItem, as when the box's selection is cleared, is never written to the
            // model.
            if (senderUIControl.SelectedItem != null)
            {
                // The combo box Tag must carry the channel wrapper and SelectedValue a
                // DigitalPatternState; otherwise either cast throws InvalidCastException.
                item = (ObservableDigitalPatternChannel)senderUIControl.Tag;
                DigitalPatternState currentValue = (DigitalPatternState)senderUIControl.SelectedValue;
                IDigitalPatternChannel channel = item.GetModelObject();
                // The value is read before the hardware update, so the action writes what was
                // selected at this moment.
                Instrument.UpdateHardwareWithAction(() => channel.DigitalPatternState.CurrentValue = currentValue, true, true, false);
            }
        }
        #endregion
    }

    #region Pattern Trigger Settings View Class

    /// <summary>
    /// Interaction logic for MsoPatternTriggerSettingsView.xaml.
    /// </summary>
    public partial class MsoPatternTriggerSettingsView
    {
        #region Dependency Properties
        /// <summary>
        /// Data member of the dependency properties. This number decides
        /// the maximum number of digits to be displayed on the trigger delay control.
        /// </summary>
        public static readonly DependencyProperty TriggerDelayMaximumDigitsToDisplayProperty =
            DependencyProperty.Register("TriggerDelayMaximumDigitsToDisplay", typeof(Int32), typeof(MsoPatternTriggerSettingsView), new PropertyMetadata(11));

        /// <summary>
        /// Data member of the dependency properties. This range is used to limit
        /// the values user can type into the hold off control.
        /// </summary>
        public static readonly DependencyProperty TriggerDelayRangeProperty =
            DependencyProperty.Register("TriggerDelayRange", typeof(Range<double>), typeof(MsoPatternTriggerSettingsView), new PropertyMetadata(new Range<double>(0.0, 1.0)));

        /// <summary>
        /// Data member of the dependency properties. This number decides
        /// what magnitude the values are currently scaled to on the trigger delay control.
        /// </summary>
        public static readonly DependencyProperty TriggerDelayMagnitudeProperty =
            DependencyProperty.Register("TriggerDelayMagnitude", typeof(Int32), typeof(MsoPatternTriggerSettingsView), new PropertyMetadata(-9));

        /// <summary>
        /// Data member of the dependency properties. This property specifies
        /// how many characters the text box for the holdoff control uses to display values.
        /// </summary>
        public static readonly DependencyProperty TriggerDelayDigitsToDisplayProperty =
            DependencyProperty.Register("TriggerDelayDigitsToDisplay", typeof(Int32), typeof(MsoPatternTriggerSettingsView), new UIPropertyMetadata(11));


        #endregion

        #region Events
        /// <summary>
        /// Raised for any pattern combo box; the sender is that combo box, not this view.
        /// </summary>
        public event SelectionChangedEventHandler TriggerPatternChanged;
        #endregion

        /// <summary>
        /// Constructs a new instance of the pattern trigger settings view instance.
        /// </summary>
        public MsoPatternTriggerSettingsView()
        {
            this.InitializeComponent();
            // Assigning these makes them local values, which outrank values set by a style, even
            // though they equal the metadata defaults.
            TriggerDelayDigitsToDisplay = 11;
            TriggerDelayMagnitude = -9;
        }

        /// <summary>
        /// Reference to the maximum number of digits to be displayed on the trigger
        /// delay control.
        /// </summary>
        public int TriggerDelayMaximumDigitsToDisplay
        {
            get
            {
                return (int)this.GetValue(TriggerDelayMaximumDigitsToDisplayProperty);
            }
            set
            {
                this.SetValue(TriggerDelayMaximumDigitsToDisplayProperty, value);
            }
        }

        /// <summary>
        /// Reference to the range restricting the trigger delay control values.
        /// </summary>
        public Range<double> TriggerDelayRange
        {
            get { return (Range<double>)this.GetValue(TriggerDelayRangeProperty); }
            set { this.SetValue(TriggerDelayRangeProperty, value); }
        }

        /// <summary>
        /// Reference to the magnitude to display the trigger delay control values at.
        /// </summary>
        public int TriggerDelayMagnitude
        {
            get { return (int)this.GetValue(TriggerDelayMagnitudeProperty); }
            set { this.SetValue(TriggerDelayMagnitudeProperty, value); }
        }

        /// <summary>
        /// Reference to the number of digits the textbox control of the trigger delay control uses to display values.
        /// </summary>
        public int TriggerDelayDigitsToDisplay
        {
            get
            {
                return (int)this.GetValue(TriggerDelayDigitsToDisplayProperty);
            }
            set
            {
                this.SetValue(TriggerDelayDigitsToDisplayProperty, value);
            }
        }

        #region Event-handlers
        /// <summary>
        /// Handler for selection changed event of ComboBoxes. Raises generic
        /// "TriggerPatternChanged" event to local MFC.
        /// </summary>
        /// <param name="sender">Combobox causing the event.</param>
        /// <param name="e">SelectionChanged event data.</param>
        private void OnComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped when no handler is attached, so selection changes made before the controller
            // subscribes are not forwarded.
            if (TriggerPatternChanged != null)
            {
                TriggerPatternChanged(sender, e);
            }
        }
        #endregion
    }
    #endregion

    #region Main View Class

    /// <summary>
    /// Interaction logic for MsoPatternTriggerView.xaml
    /// </summary>
    public sealed partial class MsoPatternTriggerView
    {
        #region Dependency Properties
        /// <summary>
        /// Stays 0.0 until the controller sets it from the culture table in
        /// InitializeComponentsInternal.
        /// </summary>
        public double NoPatternConfiguredWarningFontSize
        {
            get { return (double)GetValue(NoPatternConfiguredWarningFontSizeProperty); }
            set { SetValue(NoPatternConfiguredWarningFontSizeProperty, value); }
        }
        // Using a DependencyProperty as the backing store for NoPatternConfiguredWarningFontSize.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty NoPatternConfiguredWarningFontSizeProperty =
            DependencyProperty.Register("NoPatternConfiguredWarningFontSize", typeof(double), typeof(MsoPatternTriggerView), new UIPropertyMetadata(0.0));
        #endregion

        /// <summary>
        /// Creates a new instance of the pattern trigger view UI elements.
        /// </summary>
        public MsoPatternTriggerView()
        {
            this.InitializeComponent();
        }
    }
    #endregion
}
