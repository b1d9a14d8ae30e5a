namespace NationalInstruments.SoftFrontPanel.Model
{
    /// <summary>
    /// Smart capture: watches the oscilloscope's signals and, when they change after staying the same for the
    /// required time, saves a screenshot and the data into the output folder.
    /// </summary>
    public partial interface ICaptureManager
    {
    }
}
