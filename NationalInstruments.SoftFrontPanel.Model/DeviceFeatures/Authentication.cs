/*
 * Runs jobs that may require a log-in on the device, keeping one pending job until the user either
 * logs in or cancels. Run either calls the job at once or stores it and prompts; the observer
 * shows the credentials and then calls Retry, which logs in and runs the job or prompts again.
 * Because Prompt resets the choice to Cancel, a prompt closed without choosing OK drops the job.
 */
using System;
using NationalInstruments.VirtualBench;

namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Runs the jobs of a device feature that need the device's credentials: asks the observer for them until
    /// the device accepts them or the user cancels.
    /// </summary>
    internal sealed class Authentication : IAuthenticationInformation
    {
        private readonly VirtualBenchDevice hardware;
        private readonly IAuthentication owner;
        /// <summary>
        /// The job waiting for a successful log-in; a second Run before it completes replaces it.
        /// </summary>
        private Action pending;

        public Authentication(VirtualBenchDevice hardware, IAuthentication owner, string reason)
        {
            this.hardware = hardware;
            this.owner = owner;
            // Read-only because it only explains to the user why credentials are needed.
            Reason = new StringAttribute(null, reason) { Access = AttributeAccess.ReadOnly };
            Action = new EnumAttribute<AuthenticationAction>(null, AuthenticationAction.Cancel,
                (AuthenticationAction.Ok, "OK"), (AuthenticationAction.Cancel, "Cancel"));
        }

        public IAuthenticationObserver Observer { get; set; }

        public StringAttribute Username { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute Password { get; } = new StringAttribute(null, string.Empty);

        public StringAttribute Reason { get; }

        public StringAttribute Status { get; } = new StringAttribute(null, string.Empty) { Access = AttributeAccess.ReadOnly };

        public EnumAttribute<AuthenticationAction> Action { get; }

        IStringAttribute IAuthenticationInformation.Username => Username;

        IStringAttribute IAuthenticationInformation.Password => Password;

        IStringAttribute IAuthenticationInformation.Reason => Reason;

        IStringAttribute IAuthenticationInformation.Status => Status;

        IEnumAttribute<AuthenticationAction> IAuthenticationInformation.Action => Action;

        /// <summary>Runs <paramref name="job"/> now if the device needs no log-in, else once the user has logged in.</summary>
        public void Run(Action job)
        {
            // On a device without log-in, the job runs synchronously inside Run and no observer is
            // called.
            if (!hardware.RequiresLogIn)
            {
                job();
                return;
            }
            pending = job;
            // Clears the message left over from an earlier failed attempt.
            Status.Update(string.Empty);
            Prompt();
        }

        public void Retry()
        {
            // Retry without a pending job, for example a second call after success or cancel, does
            // nothing.
            var job = pending;
            if (job == null)
            {
                return;
            }
            if (Action.CurrentValue != AuthenticationAction.Ok)
            {
                pending = null;
                Observer?.OnAuthenticationCanceled(owner);
                return;
            }
            bool accepted = hardware.LogIn(Username.CurrentValue, Password.CurrentValue);
            // The password is cleared after every attempt, whether or not it was accepted, but the
            // user name is kept for the next prompt.
            Password.Update(string.Empty);
            if (accepted)
            {
                // Cleared before the job runs, so the job may call Run again and set a new pending
                // job.
                pending = null;
                job();
            }
            else
            {
                Status.Update("The user name or password is incorrect.");
                Prompt();
            }
        }

        private void Prompt()
        {
            // Cancel is the default so that only an explicit OK leads to a log-in attempt.
            Action.Update(AuthenticationAction.Cancel);
            if (Observer == null)
            {
                // With no observer, Retry sees Cancel, drops the job, and tells no one.
                Retry();
            }
            else
            {
                Observer.OnAuthenticate(owner, this);
            }
        }
    }
}
