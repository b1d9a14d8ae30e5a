/*
 * Shows a modal login dialog and moves credentials between it and an IAuthenticationInformation
 * model. Before showing, the model's reason and status are copied into the window. Pressing Return
 * in either input field, or clicking accept, writes the typed username and password back to the
 * model and marks the action Ok. The cancel button marks it Cancel. Each path sets DialogResult,
 * which closes the window and lets ShowDialog return.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed class AuthenticationController : IAuthenticationController
    {
        #region IAuthenticationController Implementation

        /// <summary>
        /// Blocks inside ShowDialog until AcceptCredentials or RejectCredentials sets DialogResult,
        /// or the window is closed another way; the model has been updated by the time this
        /// returns.
        /// </summary>
        void IAuthenticationController.PromptForAuthenticationCredentials()
        {
            PrepareDialog();
            window.ShowDialog();

            // unregister all events from our controls to prepare for a future reuse
            eventCommandList.Clear();
        }

        #endregion

        #region Construction Methods

        /// <summary>
        /// The window field is built by its initializer before this body runs, so Owner can be set
        /// here; handlers are added once per controller, not once per prompt.
        /// </summary>
        public AuthenticationController(Window windowOwner, IAuthenticationInformation authenticationInformation)
        {
            window.Owner = windowOwner;
            this.authenticationInformation = authenticationInformation;

            InitializeAttributeHandlers(eventCommandList);
        }

        /// <summary>
        /// Both text inputs share one key handler and both buttons share one click handler;
        /// OnButtonClick tells the buttons apart by reference.
        /// </summary>
        private void InitializeAttributeHandlers(EventCommandList eventCommandList)
        {
            eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(window.usernameTextBox, OnKeyDown));
            eventCommandList.Add(RegisterEventCommand.CreateKeyDownEventCommand(window.passwordBox, OnKeyDown));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(window.acceptButton, OnButtonClick));
            eventCommandList.Add(RegisterEventCommand.CreateClickEventCommand(window.cancelButton, OnButtonClick));
        }

        #endregion

        #region UI Event Handlers

        /// <summary>
        /// Only Return is marked handled, so every other key still reaches the text box and typing
        /// works normally.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return:
                    e.Handled = true;
                    AcceptCredentials();
                    break;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Any registered button other than acceptButton counts as cancel; only the two dialog
            // buttons are wired to this handler.
            var button = (System.Windows.Controls.Button)sender;
            if (button == window.acceptButton)
            {
                AcceptCredentials();
            }
            else
            {
                RejectCredentials();
            }
        }

        #endregion

        #region Private Methods

        private void AcceptCredentials()
        {
            // Credentials are written to the model only on accept, so cancelling leaves the stored
            // username and password unchanged.
            AttributeUtility.UpdateModelFromControl(authenticationInformation.Username, window.usernameTextBox);
            AttributeUtility.UpdateModelFromControl(authenticationInformation.Password, window.passwordBox);

            authenticationInformation.Action.CurrentValue = AuthenticationAction.Ok;
            // Setting DialogResult on a window shown with ShowDialog closes it, so this must come
            // after the model updates.
            window.DialogResult = true;
        }

        private void RejectCredentials()
        {
            authenticationInformation.Action.CurrentValue = AuthenticationAction.Cancel;
            window.DialogResult = false;
        }

        private void PrepareDialog()
        {
            // Update UI
            AttributeUtility.UpdateControlFromModel(window.authenticationReason, authenticationInformation.Reason);
            AttributeUtility.UpdateControlFromModel(window.authenticationStatus, authenticationInformation.Status);

            // Focus starts in the username field, so the user can type and press Return without
            // using the mouse.
            window.usernameTextBox.Focus();
        }

        #endregion

        #region Member Data

        private readonly IAuthenticationInformation authenticationInformation;

        /// <summary>
        /// One window instance per controller, reused for every prompt.
        /// </summary>
        private readonly AuthenticationWindow window = new AuthenticationWindow();

        private readonly EventCommandList eventCommandList = new EventCommandList(true);

        #endregion
    }

    internal partial class AuthenticationWindow : SettingsWindow, IComponentConnector
    {
        #region Construction Methods

        public AuthenticationWindow()
            : base(null) // Don't get the stylesheet - we don't want to style the popup
        {
            //
            // Required to initialize variables
            //
            InitializeComponent();
        }

        #endregion
    }
}
