/*
 * Sets the horizontal ranges of the main time, frequency, XY and thumbnail axes from one
 * instrument calculation, and places the thumbnail cursors that mark the visible span.
 * UpdateThumbnailPanAndCursor calls UpdateHorizontalAxis, so both draw on the same computed
 * ranges.
 */
using System;
using System.Linq;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;
using NationalInstruments.SoftFrontPanel.Base;
using NationalInstruments.SoftFrontPanel.Base.Helper;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Controls.Numerics.Common;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.SoftFrontPanel.Properties;
using ModelStrings = NationalInstruments.SoftFrontPanel.Resources.SFP.Resources;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal sealed partial class MsoGraphFeatureController : FeatureController<IMsoInstrument>, IFeatureAttributeObserver, IMsoGraphController
    {
        #region Private methods


        /// <summary>
        /// Asks the instrument for every range, given the on-screen horizontal division count, then
        /// applies the time, frequency and thumbnail ranges unconditionally.
        /// </summary>
        private void UpdateHorizontalAxis(bool forceUpdateXYAxis = false)
        {
            double thumbnailStart;
            double thumbnailEnd;
            double start;
            double end;
            double frequencyStart;
            double frequencyEnd;
            double xyStart;
            double xyEnd;
            Instrument.CalculateGraphAxisRange(graticuleRenderer.HorizontalDivisionsOnScreen, out thumbnailStart, out thumbnailEnd, out start, out end, out frequencyStart, out frequencyEnd, out xyStart, out xyEnd);

            mainGraphTimeAxis.Range = new Range<double>(start, end);
            mainGraphFrequencyAxis.Range = new Range<double>(frequencyStart, frequencyEnd);
            thumbnailGraphTimeAxis.Range = new Range<double>(thumbnailStart, thumbnailEnd);

            // The XY range is held while a channel offset change or pan interaction is under way.
            // Because && binds tighter than ||, forceUpdateXYAxis alone is enough to apply it.
            if (forceUpdateXYAxis || !channelOffsetChangeInProgress && !panHelper.IsInInteraction)
            {
                mainGraphXyAxis.Range = new Range<double>(xyStart, xyEnd);
            }
        }

        private void UpdateThumbnailPanAndCursor()
        {
            double thumbnailStart;
            double thumbnailEnd;
            double start;
            double end;
            double frequencyStart;
            double frequencyEnd;
            double xyStart;
            double xyEnd;
            Instrument.CalculateGraphAxisRange(graticuleRenderer.HorizontalDivisionsOnScreen, out thumbnailStart, out thumbnailEnd, out start, out end, out frequencyStart, out frequencyEnd, out xyStart, out xyEnd);


            // The axes are updated through the shared method, while the locals computed above feed
            // the cursor ranges below.
            UpdateHorizontalAxis();

            View.ThumbnailCursor.HorizontalRange = new Range<double>(start, end);
            // The left dark band runs from 100 axis units before the thumbnail start, or from
            // start if that is earlier, up to start. For example, thumbnailStart 0 and start 20
            // give -100 to 20.
            View.ThumbnailLeftDarkCursor.HorizontalRange = new Range<double>(Math.Min(-100 + thumbnailStart, start), start);
            // The right band mirrors this past end. For example, end 80 and thumbnailEnd 100 give
            // 80 to 200.
            View.ThumbnailRightDarkCursor.HorizontalRange = new Range<double>(end, Math.Max(100 + thumbnailEnd, end));
        }

        #endregion
    }
}
