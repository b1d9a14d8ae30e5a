/*
 * Pairs a cursor pan type with a distance so that CursorUtility can build pan candidates and pick
 * the closest one; CreatePanInformation gives None candidates a NaN distance.
 */
namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    #region Support For Picking Correct Candidate for Cursor Pan
    
    // Encapsulates a pan type and a corresponding distance value.
    internal sealed class CursorPanInformation
    {
        internal CursorPanInformation(CursorPanType panType, double distance)
        {
            this.PanType = panType;
            this.Distance = distance;
        }

        internal CursorPanType PanType { get; private set; }

        internal double Distance { get; private set; }
    }
    #endregion
}
