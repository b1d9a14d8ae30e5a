/*
 * The states of smart capture that OnCaptureStatusChanged reports.
 */
namespace NationalInstruments.SoftFrontPanel.Model
{
    public enum MsoCaptureStatus
    {
        Undefined,
        Off,
        WaitingForTrigger,
        SignalIsDC,
        Searching,
        Complete
    }
}
