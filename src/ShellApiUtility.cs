using System;
using System.IO;
using System.Windows.Threading;
using Microsoft.Win32;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Tells the application when the volume it runs from is removed and when the computer suspends or resumes.
    /// </summary>
    internal sealed class ShellApiUtility
    {
        private static readonly TimeSpan VolumeCheckInterval = TimeSpan.FromSeconds(1);

        private DispatcherTimer volumeTimer;
        private Dispatcher dispatcher;
        private IPowerManagementObserver powerManagementObserver;

        /// <summary>
        /// Starts watching <paramref name="applicationVolume"/> (if any) and the power state.
        /// </summary>
        /// <param name="applicationVolume">The volume the application runs from, or null.</param>
        /// <param name="onAppRemoval">Called once, on the UI thread, when the volume is gone.</param>
        /// <param name="observer">Told of suspend and resume, on the UI thread.</param>
        public void Register(DriveInfo applicationVolume, Action onAppRemoval, IPowerManagementObserver observer)
        {
            // Captures the dispatcher of the calling thread. Power events arrive on another thread
            // and are marshalled back to this dispatcher, so Register must be called on the UI
            // thread.
            dispatcher = Dispatcher.CurrentDispatcher;
            powerManagementObserver = observer;
            SystemEvents.PowerModeChanged += OnPowerModeChanged;

            if (applicationVolume != null)
            {
                volumeTimer = new DispatcherTimer { Interval = VolumeCheckInterval };
                volumeTimer.Tick += (sender, e) =>
                {
                    // The volume counts as removed when it is not ready or its root directory is
                    // gone. The check runs every second on the UI thread.
                    if (!applicationVolume.IsReady || !applicationVolume.RootDirectory.Exists)
                    {
                        // The timer stops before the callback, so onAppRemoval runs at most once.
                        volumeTimer.Stop();
                        onAppRemoval();
                    }
                };
                volumeTimer.Start();
            }
        }

        /// <summary>Stops watching.</summary>
        public void Unregister()
        {
            // SystemEvents is static and holds a reference to this instance until the handler is
            // removed.
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            if (volumeTimer != null)
            {
                volumeTimer.Stop();
                volumeTimer = null;
            }
            powerManagementObserver = null;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                // The null check makes a call that was queued before Unregister do nothing.
                dispatcher.BeginInvoke(new Action(() => powerManagementObserver?.OnSuspend()));
            }
            else if (e.Mode == PowerModes.Resume)
            {
                dispatcher.BeginInvoke(new Action(() => powerManagementObserver?.OnResume()));
            }
        }
    }
}
