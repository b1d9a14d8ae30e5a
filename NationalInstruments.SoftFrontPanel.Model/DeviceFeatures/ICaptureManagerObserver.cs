using System;

namespace NationalInstruments.SoftFrontPanel.Model
{
    public partial interface ICaptureManagerObserver
    {
        void OnCaptureDisabled(ICaptureManager captureManager);

        void OnCaptureStatusChanged(ICaptureManager captureManager, MsoCaptureStatus captureStatus);

        /// <summary>A capture is about to be written to <paramref name="captureDestination"/>; the observer may cancel it.</summary>
        void OnPrepareForCapture(ICaptureManager captureManager, MsoCaptureAction captureAction, string captureDestination, out bool cancelCapture);

        void OnCaptureCompleted(ICaptureManager captureManager, ICaptureInformation captureInformation, bool success, Exception exception);
    }
}
