/*
 * Runs a preferences window for one device, covering device name, theme, language and analytics
 * reporting, and applies or reverts what the user edits. Show fills the controls from
 * Personalization, SfpAnalytics and the device's information, then attaches handlers through a
 * list of register-event commands; OnWindowClosed detaches them and drops the window, so the next
 * Show builds a new one. Theme picks are applied live through ChangeTheme, and
 * acceptedThemeSetting keeps the theme to return to on cancel or discard. A new device name is
 * handed to the name configuration, whose observer callbacks either finish applying or re-enable
 * Apply; a name or language change ends by invoking the reopen-session action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;
using System.Linq.Expressions;
using System.IO;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class PreferencesWindowController : INameConfigurationObserver, IAuthenticationObserver
    {
        /// <summary>
        /// Filled with the entry assembly's file name in the static constructor to form a WPF
        /// relative pack path, e.g. an entry assembly "App.exe" gives
        /// "/App;component/source/gui/win/".
        /// </summary>
        private const string WinPathFormat = "/{0};component/source/gui/win/";
        private const string ThemeFolder = "themes/";
        private static readonly string WinPath;

        /// <summary>
        /// GetColorDictionary indexes this by the current theme, so a UITheme value missing here
        /// throws KeyNotFoundException when the theme is applied.
        /// </summary>
        private static readonly Dictionary<UITheme, string> ThemeDictionary = 
            new Dictionary<UITheme, string>
            {
                {UITheme.Dark, "Dark.xaml"},
                {UITheme.Light, "Light.xaml"}
            };

        /// <summary>
        /// Filled in the static constructor with every UIAccentColor value mapped to its enum name,
        /// which ChangeTheme uses as the resource key inside AccentColors.xaml.
        /// </summary>
        private static readonly Dictionary<UIAccentColor, string> AccentColorsDictionary;

        private IDeviceInformation deviceInformation;
        private INameConfiguration nameConfiguration;
        private Action reopenDeviceSession;
        private IList<IRegisterEventCommand> registerEventCommands;

        /// <summary>
        /// Null while no window is open; Show uses this to decide between focusing the existing
        /// window and building a new one, and OnWindowClosed resets it.
        /// </summary>
        private PreferencesWindow preferencesWindow;
        /// <summary>
        /// Theme to restore on cancel or discard; taken from Personalization in Show and replaced
        /// only when Apply is accepted.
        /// </summary>
        private UITheme acceptedThemeSetting;
        /// <summary>
        /// Captured with initialLanguageSetting in InitializeControls so OnWindowClosed can report
        /// only settings that actually changed while the window was open.
        /// </summary>
        private UITheme initialThemeSetting;
        private Language initialLanguageSetting;

        static PreferencesWindowController()
        {
            string formattedAssemblyName = Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
            WinPath = string.Format(WinPathFormat, formattedAssemblyName);

            AccentColorsDictionary = new Dictionary<UIAccentColor, string>();
            foreach (UIAccentColor accentColorType in Enum.GetValues(typeof(UIAccentColor)))
            {
                AccentColorsDictionary[accentColorType] = accentColorType.ToString();
            }
        }

        /// <summary>
        /// The selector's items are the KeyValuePair entries set as ItemsSource in
        /// InitializeControls, so the item is unboxed to a pair; with nothing selected the unboxing
        /// of null throws.
        /// </summary>
        private Language SelectedLanguage
        {
            get
            {
                return ((KeyValuePair<Language, string>)preferencesWindow.languageSelector.SelectedItem).Key;
            }
        }

        private UITheme SelectedTheme
        {
            get
            {
                return ((KeyValuePair<UITheme, string>)preferencesWindow.themeSelector.SelectedItem).Key;
            }
        }

        private bool AnalyticsEnabled
        {
            get
            {
                // IsChecked is nullable for three-state check boxes; an indeterminate (null) state
                // counts as disabled.
                return preferencesWindow.analyticsEnabledCheckBox.IsChecked.HasValue
                    && preferencesWindow.analyticsEnabledCheckBox.IsChecked.Value;
            }
        }

        private string SelectedDeviceName
        {
            get
            {
                return preferencesWindow.deviceName.Text;
            }
        }

        private CultureInfo SelectedCulture
        {
            get
            {
                // SystemDefault maps to the installed UI culture; any other language is looked up
                // in the supported pairs by key and its value used as the culture name, and First
                // throws if the language is not listed.
                if (SelectedLanguage == Language.SystemDefault)
                {
                    return CultureInfo.InstalledUICulture;
                }
                ReadOnlyCollection<KeyValuePair<Language, string>> supportedCultures =
                    Personalization.Instance.Language.SupportedEnumValuePairs;
                return new CultureInfo(supportedCultures.Where(kvp => kvp.Key == SelectedLanguage).First().Value);
            }
        }

        private bool RequiresRestart
        {
            get
            {
                // Theme is left out because it is applied live and needs no restart; a differing
                // name text or language choice does.
                return SelectedDeviceName != deviceInformation.Name || SelectedLanguage != Personalization.Instance.Language.CurrentValue;
            }
        }

        private bool HasChanges
        {
            get
            {
                // The stored theme was already updated by OnThemeChanged, so comparing it to
                // acceptedThemeSetting detects an unapplied theme pick; the analytics check box is
                // not counted here.
                return RequiresRestart || Personalization.Instance.Theme.CurrentValue != acceptedThemeSetting;
            }
        }

        void INameConfigurationObserver.OnErrorUpdatingName(INameConfiguration configuration, string error)
        {
            // The rename failed, so Apply, disabled in OnApplyButtonClicked, is re-enabled to let
            // the user retry.
            SkinnedMessageBox.Show(preferencesWindow, error, Strings.ErrorApplyingNewName);
            UpdateAllowApply(true);
        }

        void INameConfigurationObserver.OnUpdateName(INameConfiguration configuration, string newName)
        {
            // A successful rename always forces the reopen-session call, even though the name text
            // now matches what was applied.
            ApplyAppPreferencesAndClose(didChangeName: true);
        }

        void IAuthenticationObserver.OnAuthenticate(IAuthentication authentication, IAuthenticationInformation information)
        {
            // Prompts for credentials with the window as owner, then asks the authentication to
            // retry with whatever was entered.
            IAuthenticationController controller = new AuthenticationController(preferencesWindow, information);
            controller.PromptForAuthenticationCredentials();
            authentication.RetryAuthentication();
        }

        void IAuthenticationObserver.OnAuthenticationCanceled(IAuthentication authentication)
        {
            // Cancelling or failing authentication leaves the rename unfinished, so Apply is
            // re-enabled for another attempt.
            UpdateAllowApply(true);
        }

        void IAuthenticationObserver.OnAuthenticationError(IAuthentication authentication, string message)
        {
            UpdateAllowApply(true);
        }

        public void Close()
        {
            if (preferencesWindow != null)
            {
                preferencesWindow.Close();
            }
        }

        /// <summary>
        /// Device data, the reopen action and both observers are rebound on every call, even when
        /// the window is already open and only receives focus. Controls are filled before
        /// RegisterEvents so the initial Text and SelectedValue assignments do not trigger
        /// OnPreferenceChanged.
        /// </summary>
        public void Show(Window owner, IDevice device, Action reopenDeviceSessionAction, bool deviceIsErrored)
        {
            SfpAnalytics.Instance.ViewedWindow("Preferences");

            acceptedThemeSetting = Personalization.Instance.Theme.CurrentValue;

            Verifier.VerifyArgumentIsNotNull(reopenDeviceSessionAction, "reopenDeviceSession");
            Verifier.VerifyArgumentIsNotNull(device, "device");
            deviceInformation = device.Information;
            nameConfiguration = device.NameConfiguration;
            reopenDeviceSession = reopenDeviceSessionAction;

            if (nameConfiguration != null)
            {
                // The controller receives the rename result and authentication requests through
                // these observer callbacks.
                nameConfiguration.Observer = this;
                nameConfiguration.AuthenticationObserver = this;
            }

            if (preferencesWindow != null)
            {
                preferencesWindow.Focus();
                return;
            }

            preferencesWindow = new PreferencesWindow();
            InitializeControls(deviceIsErrored);
            registerEventCommands = CollectRegisterEventCommands();
            RegisterEvents();
            preferencesWindow.Owner = owner;
            preferencesWindow.Show();
        }

        /// <summary>
        /// Rebuilds the application resources for the current theme and accent colour: loads the
        /// main styles dictionary, copies the accent colour into it, merges the theme colour
        /// dictionary and the dynamic dictionary, and installs the result. Font sizes are then set
        /// from the current culture.
        /// </summary>
        public void ChangeTheme()
        {
            UIAccentColor accentColorType = Personalization.Instance.AccentColor.CurrentValue;
            ResourceDictionary mainDictionary = GetMainDictionary();
            ResourceDictionary accentColorsDictionary = GetAccentDictionary();
            String accentColorKey = AccentColorsDictionary[accentColorType];
            // The accent dictionary entry is cast to Color, so a missing key or an entry of
            // another type throws here.
            mainDictionary["AccentColor"] = (System.Windows.Media.Color) accentColorsDictionary[accentColorKey];

            ResourceDictionary colorDictionary = GetColorDictionary();
            // Clearing first keeps a reapplied theme from stacking old colour dictionaries; in WPF
            // lookup later merged dictionaries win, so DynamicResourceDictionary entries override
            // theme colours with the same key.
            mainDictionary.MergedDictionaries.Clear();
            mainDictionary.MergedDictionaries.Add(colorDictionary);
            mainDictionary.MergedDictionaries.Add(DynamicResourceDictionary.Instance);

            Application.Current.Resources = mainDictionary;
            Application.Current.Resources["RenderMode"] = App.RenderMode;
            PersonalizationBehavior.SetTheme(Application.Current.MainWindow, Personalization.Instance.Theme.CurrentValue);
            Application.Current.Resources["RenderMode"] = App.RenderMode;

            double helpPopoverFontSize = 10;
            double instrumentViewContainerNameFontSize = 10;
            String culture = CultureInfo.CurrentCulture.EnglishName;
            // Matches on the English culture name, e.g. "Korean (Korea)" selects 13 for both
            // sizes, while every other culture keeps 10.
            if (culture.Contains("Korean"))
            {
                helpPopoverFontSize = 13;
                instrumentViewContainerNameFontSize = 13;
            }
            Application.Current.Resources["FontSizeForHelpPopoverDescription"] = helpPopoverFontSize;
            Application.Current.Resources["FontSizeForInstrumentViewContainerName"] = instrumentViewContainerNameFontSize;
        }

        private static ResourceDictionary GetMainDictionary()
        {
            Uri uri = new Uri(WinPath + "ApplicationWindowStyles.xaml", UriKind.Relative);
            return (ResourceDictionary)Application.LoadComponent(uri);
        }

        private static ResourceDictionary GetAccentDictionary()
        {
            Uri uri = new Uri(WinPath + ThemeFolder + "AccentColors.xaml", UriKind.Relative);
            return (ResourceDictionary)Application.LoadComponent(uri);
        }

        private static ResourceDictionary GetColorDictionary()
        {
            UITheme themeType = Personalization.Instance.Theme.CurrentValue;
            Uri uri = new Uri(WinPath + ThemeFolder + ThemeDictionary[themeType], UriKind.Relative);
            return (ResourceDictionary)Application.LoadComponent(uri);
        }

        private void OnThemeChanged(object sender, EventArgs e)
        {
            // The pick is stored and shown at once but not yet accepted; Cancel, discard or
            // closing without apply reverts it through acceptedThemeSetting.
            Personalization.Instance.UpdateTheme(SelectedTheme);
            ChangeTheme();
        }

        private void OnPreferenceChanged(object sender, EventArgs e)
        {
            // The device name box carries a validation rule; while it reports an error, Apply
            // stays disabled. Any edit also relabels the close button as Cancel.
            if (Validation.GetHasError(preferencesWindow.deviceName))
            {
                UpdateAllowApply(false);
            }
            else
            {
                UpdateAllowApply(true);
            }
            preferencesWindow.closeButton.Content = Strings.Cancel;
        }

        private void OnCloseOverride(object sender, EventArgs e)
        {
            // With pending changes the close is turned into a confirm-or-discard dialog instead of
            // closing directly.
            if (HasChanges)
            {
                ConfirmChanges();
                return;
            }

            preferencesWindow.Close();
        }

        private void OnCancelButtonClicked(object sender, EventArgs e)
        {
            RevertChangesAndClose();
        }

        private void RevertChangesAndClose()
        {
            // Only the theme needs undoing, because name and language edits take effect only
            // through CommitChanges.
            if (Personalization.Instance.Theme.CurrentValue != acceptedThemeSetting)
            {
                Personalization.Instance.UpdateTheme(acceptedThemeSetting);
                ChangeTheme();
            }

            preferencesWindow.Close();
        }

        private void ConfirmChanges()
        {
            // Strings come from the newly selected culture rather than the running one, so the
            // dialog reads in the language the user just picked.
            String changesMessage = GetLocalizedString(() => Strings.PreferencesWindowConfirmChangesRestartNotRequired);
            String changesMessageOk = GetLocalizedString(() => Strings.Apply);
            if (RequiresRestart)
            {
                changesMessage = string.Format("{0}\n\n{1}", GetLocalizedString(() => Strings.PreferencesWindowConfirmChangesRestartRequired), GetLocalizedString(() => Strings.DataLossWarning));
                changesMessageOk = GetLocalizedString(() => Strings.ApplyAndRestart);
            }
            String confirmChanges = GetLocalizedString(() => Strings.ConfirmChanges);
            String discardChanges = GetLocalizedString(() => Strings.Discard);

            // The OK button is labelled with the apply text and the Cancel button with discard, so
            // a Cancel result means discard.
            MessageBoxResult result = SkinnedMessageBox.Show(preferencesWindow, changesMessage, confirmChanges,
                                                              MessageBoxButton.OKCancel,
                                                              changesMessageOk,
                                                              discardChanges);

            // Returns activation to the owner window once the dialog has closed.
            preferencesWindow.Owner.Activate();

            if (result == MessageBoxResult.Cancel)
            {
                RevertChangesAndClose();
                return;
            }

            CommitChanges();
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            // Compares against the values captured when the window opened, so a theme changed and
            // then changed back is not reported.
            UITheme currentTheme = Personalization.Instance.Theme.CurrentValue;
            Language currentLanguage = Personalization.Instance.Language.CurrentValue;
            if (initialThemeSetting != currentTheme)
            {
                SfpAnalytics.Instance.UpdatedThemeSetting(currentTheme);
            }
            if (initialLanguageSetting != currentLanguage)
            {
                SfpAnalytics.Instance.UpdatedLanguageSetting(currentLanguage);
            }
            UnRegisterEvents();
            // Cleared after the handlers are detached so the next Show builds and wires a new
            // window.
            preferencesWindow = null;
        }

        /// <summary>
        /// Reads the resource key from the lambda's member name, e.g. () =&gt; Strings.Apply gives
        /// "Apply", and looks it up in SelectedCulture. The body must be a plain member access;
        /// anything else makes memberExpression null and throws.
        /// </summary>
        private string GetLocalizedString(Expression<Func<string>> expression)
        {
            MemberExpression memberExpression = expression.Body as MemberExpression;
            string resourceId = memberExpression.Member.Name;
            string unformattedString = Strings.ResourceManager.GetString(resourceId, SelectedCulture);
            return unformattedString;
        }

        private void OnApplyButtonClicked(object sender, EventArgs e)
        {
            // Disabled first so repeated clicks cannot start a second commit; every path that
            // stops short of committing re-enables it.
            UpdateAllowApply(false);

            if (RequiresRestart)
            {
                string applyWithRestart = GetLocalizedString(() => Strings.ApplyAndRestart);
                string cancel = GetLocalizedString(() => Strings.Cancel);
                string applyPreferencesHasUnsavedChanges = GetLocalizedString(() => Strings.AppRestartRequired);
                string restartWarningString = GetLocalizedString(() => Strings.PreferencesChangeRestartWarning);
                string dataLossWarningString = GetLocalizedString(() => Strings.DataLossWarning);
                string restartWarning = string.Format("{0}\n\n{1}", restartWarningString, dataLossWarningString);
                MessageBoxResult result = SkinnedMessageBox.Show(preferencesWindow,
                                                                      restartWarning,
                                                                      applyPreferencesHasUnsavedChanges,
                                                                      MessageBoxButton.OKCancel,
                                                                      applyWithRestart,
                                                                      cancel);

                if (result == MessageBoxResult.OK)
                {
                    // Accepting here means RevertChangesAndClose will not undo the theme if the
                    // window is later closed.
                    acceptedThemeSetting = SelectedTheme;
                }
                else
                {
                    UpdateAllowApply(true);
                    return;
                }
            }
            else
            {
                acceptedThemeSetting = SelectedTheme;
            }
            CommitChanges();
        }

        private void CommitChanges()
        {

            // Analytics reporting is written immediately, before the rename result is known.
            SfpAnalytics.Instance.ReportingEnabled = AnalyticsEnabled;

            if (preferencesWindow.deviceName.Text != deviceInformation.Name)
            {
                // The rename finishes in the name-configuration observer callbacks, which either
                // apply and close or re-enable Apply.
                nameConfiguration.UpdateName(preferencesWindow.deviceName.Text);
            }
            else
            {
                ApplyAppPreferencesAndClose(didChangeName: false);
            }
        }

        private void UnRegisterEvents()
        {
            foreach (IRegisterEventCommand registerEventCommand in registerEventCommands)
            {
                registerEventCommand.UnregisterEvent();
            }
        }

        private void ApplyAppPreferencesAndClose(bool didChangeName)
        {
            // RequiresRestart is read before the language is stored, because after UpdateLanguage
            // the language comparison would no longer show a difference.
            bool isRestartRequired = RequiresRestart || didChangeName;
            if (SelectedLanguage != Personalization.Instance.Language.CurrentValue)
            {
                // The app-wide culture is set before the new language is saved, and both happen
                // before the session is reopened.
                App.SetAppWideCulture(SelectedCulture);
                Personalization.Instance.UpdateLanguage(SelectedLanguage);
            }

            if (isRestartRequired)
            {
                reopenDeviceSession();
            }

            preferencesWindow.Close();
        }

        private IList<IRegisterEventCommand> CollectRegisterEventCommands()
        {
            // The theme selector gets two handlers, one marking the form edited and one applying
            // the theme live; Checked and Unchecked are both hooked because each toggle direction
            // raises its own event.
            return new List<IRegisterEventCommand>()
            {
                RegisterEventCommand.CreateSelectionChangedEventCommand(preferencesWindow.themeSelector, OnPreferenceChanged),
                RegisterEventCommand.CreateSelectionChangedEventCommand(preferencesWindow.themeSelector, OnThemeChanged),
                RegisterEventCommand.CreateClosedEventCommand(preferencesWindow, OnWindowClosed),
                RegisterEventCommand.CreateClickEventCommand(preferencesWindow.closeButton, OnCancelButtonClicked),
                RegisterEventCommand.CreateClickEventCommand(preferencesWindow.applyButton, OnApplyButtonClicked),
                RegisterEventCommand.CreateOnCloseOverrideCommand(preferencesWindow, OnCloseOverride),
                RegisterEventCommand.CreateSelectionChangedEventCommand(preferencesWindow.languageSelector, OnPreferenceChanged),
                RegisterEventCommand.CreateTextChangedEventCommand(preferencesWindow.deviceName, OnPreferenceChanged),
                RegisterEventCommand.CreateCheckedEventCommand(preferencesWindow.analyticsEnabledCheckBox, OnPreferenceChanged),
                RegisterEventCommand.CreateUncheckedEventCommand(preferencesWindow.analyticsEnabledCheckBox, OnPreferenceChanged)
            };
        }

        private void RegisterEvents()
        {
            foreach (IRegisterEventCommand registerEventCommand in registerEventCommands)
            {
                registerEventCommand.RegisterEvent();
            }
        }

        private void InitializeControls(bool deviceIsErrored)
        {
            preferencesWindow.deviceName.Text = deviceInformation.Name;
            // Renaming is blocked for simulated devices and for devices reported as errored.
            preferencesWindow.deviceName.IsEnabled = !deviceInformation.IsSimulated && !deviceIsErrored;

            preferencesWindow.themeSelector.ItemsSource = Personalization.Instance.Theme.SupportedEnumValuePairs;
            preferencesWindow.themeSelector.SelectedValue = Personalization.Instance.Theme.CurrentValue;

            // Offers only languages whose character set is installed, so the current language may
            // be missing from the list and leave nothing selected.
            var languages = LanguageUtility.NativeNameForLanguage.Where(kvp => LanguageUtility.IsCharacterSetForLanguageInstalled(kvp.Key));
            preferencesWindow.languageSelector.ItemsSource = languages;
            preferencesWindow.languageSelector.SelectedValue = Personalization.Instance.Language.CurrentValue;

            preferencesWindow.analyticsEnabledCheckBox.IsChecked = SfpAnalytics.Instance.ReportingEnabled;

            initialThemeSetting = Personalization.Instance.Theme.CurrentValue;
            initialLanguageSetting = Personalization.Instance.Language.CurrentValue;
        }

        private void UpdateAllowApply(bool allowApply)
        {
            // Apply is the only control toggled here; the close button stays enabled throughout.
            preferencesWindow.applyButton.IsEnabled = allowApply;
        }
    }
}
