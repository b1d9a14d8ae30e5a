/*
 * Base for one tab of a network configuration dialog. It wraps an INetworkConfiguration, reports
 * edits to its controller through a HasChanges flag and the Apply button, and acts as the
 * configuration's authentication observer. Subclasses supply the tab and the save, presentation,
 * dismissal and authentication-failure steps, which the internal wrappers call after resetting
 * shared state. While live status is needed, a one-second dispatcher timer asks the configuration
 * to query its connection status, and dismissing the dialog stops it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using NationalInstruments.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Core;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal abstract class NetworkConfigurationStrategy : IAuthenticationObserver
    {
        internal NetworkConfigurationStrategy(INetworkConfiguration configuration, INetworkConfigurationController controller, int numberOfDetails)
        {
            Controller = controller;

            // A null configuration leaves the strategy unsupported: the timer is never wired,
            // DetailSources and the observer stay unset, and IsSupported returns false.
            if (configuration != null)
            {
                queryConnectionStatusTimer.Interval = TimeSpan.FromSeconds(1.0);
                queryConnectionStatusTimer.Tick += HandleConnectionStatusTimerTick;

                Configuration = configuration;
                Configuration.AuthenticationObserver = this;
                
                // Creates numberOfDetails placeholder detail sources built from empty strings; for
                // example, 3 gives a list of three.
                DetailSources = Enumerable.Range(0, numberOfDetails).Select((int index) => new DetailsExpanderSource(string.Empty, string.Empty)).ToList();
            }
        }

        internal bool IsSupported
        {
            get { return Configuration != null; }
        }

        internal bool IsValid
        {
            get { return Configuration.IsValid; }
        }

        internal bool HasChanges { get; private set; }

        protected IList<DetailsExpanderSource> DetailSources { get; private set; }

        protected NetworkConfigurationWindow Window
        {
            get { return Controller.Window; }
        }

        protected INetworkConfigurationController Controller { get; private set; }

        protected INetworkConfiguration Configuration { get; private set; }
        
        internal abstract TabItem TabItem { get; }

        internal abstract void HandleSaveSettingsInternal();

        internal abstract void PrepareForPresentationInternal();

        internal abstract void HandleDialogDismissedInternal();

        internal abstract void InitializeAttributeHandlers(EventCommandList eventCommandList);

        internal abstract void HandleTabSelected();

        protected abstract void HandleAuthenticationCanceled(IAuthentication authentication);

        protected abstract void HandleAuthenticationError(IAuthentication authentication, string message);


        void IAuthenticationObserver.OnAuthenticate(IAuthentication authentication, IAuthenticationInformation information)
        {
            var authenticationController = new AuthenticationController(Window, information);
            authenticationController.PromptForAuthenticationCredentials();

            authentication.RetryAuthentication();
        }

        void IAuthenticationObserver.OnAuthenticationCanceled(IAuthentication authentication)
        {
            // A canceled authentication leaves the tab marked as changed, so the Apply button is
            // refreshed for another attempt. The status set next replaces the empty status that
            // MarkHasChanges just wrote, so the order of these two calls matters.
            MarkHasChanges();
            Controller.UpdateStatus(Strings.AuthenticationCanceled);

            HandleAuthenticationCanceled(authentication);
        }

        void IAuthenticationObserver.OnAuthenticationError(IAuthentication authentication, string message)
        {
            MarkHasChanges();
            Controller.UpdateStatus(Strings.AuthenticationCanceled);

            HandleAuthenticationError(authentication, message);
        }

        internal void HandleDialogDismissed()
        {
            // Polling stops before the subclass cleanup runs, so no further tick queries the
            // configuration once dismissal begins.
            StopConnectionStatusTimer();

            HandleDialogDismissedInternal();
        }

        internal void PrepareForPresentation()
        {
            // The flag is cleared before the subclass step, so a subclass that calls
            // MarkHasChanges during preparation still ends with changes flagged.
            HasChanges = false;

            PrepareForPresentationInternal();
        }

        internal void HandleSaveSettings()
        {
            HasChanges = false;

            HandleSaveSettingsInternal();
        }

        protected Visibility VisibilityFromAvailability(IAttribute attribute)
        {
            return attribute.Available ? Visibility.Visible : Visibility.Collapsed;
        }

        
        protected void MarkHasChanges()
        {
            HasChanges = true;

            Controller.UpdateApplyButton();
            Controller.UpdateStatus(string.Empty);
        }

        protected void MarkDoesNotHaveChanges()
        {
            HasChanges = false;
            Controller.UpdateApplyButton();
        }

        /// <summary>
        /// Does nothing while the timer is already running, so repeated calls neither restart the
        /// interval nor issue extra immediate queries. When queryImmediately is true, the first
        /// status query happens now instead of one second later.
        /// </summary>
        protected void StartConnectionStatusTimer(bool queryImmediately = true)
        {
            if (!queryConnectionStatusTimer.IsEnabled)
            {
                if (queryImmediately)
                {
                    Configuration.QueryConnectionStatus();
                }

                queryConnectionStatusTimer.Start();
            }
        }

        protected void StopConnectionStatusTimer()
        {
            queryConnectionStatusTimer.Stop();
        }

        private void HandleConnectionStatusTimerTick(object sender, EventArgs e)
        {
            Configuration.QueryConnectionStatus();
        }

        private readonly DispatcherTimer queryConnectionStatusTimer = new DispatcherTimer();
    }
}
