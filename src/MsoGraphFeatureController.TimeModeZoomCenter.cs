using System;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController
    {
        private abstract partial class TimeModeStrategy
        {
            /// <summary>Gets the division a new time per division zooms around: the trigger position while on screen, else the centre.</summary>
            internal double TimePerDivZoomCenterInDivisions
            {
                get
                {
                    double trigger = graphFeatureController.TriggerPositionInDivisions;
                    // Half the on-screen division count is the visible reach either side of
                    // centre. With 10 divisions, a trigger at -4 is kept and one at 6 falls back
                    // to 0.
                    return Math.Abs(trigger) <= graphFeatureController.graticuleRenderer.HorizontalDivisionsOnScreen / 2 ? trigger : 0;
                }
            }
        }
    }
}
