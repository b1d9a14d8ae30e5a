/*
 * Gathers the per-signal operations a digital graph needs: a name, a list of lines, visibility,
 * expansion state and a debug tag. It also builds a handle, a mixed plot and a data descriptor for
 * a signal, and collects the attribute actions and event commands that suit the signal's type for
 * a given handle.
 */
using System.Collections.Generic;
using System.Windows;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Rendering;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal interface IDigitalSignalGraphMethods
    {
        string NameForSignal(IMsoDigitalSignal signal);
        IEnumerable<string> LinesForSignal(IMsoDigitalSignal signal);
        Visibility VisibilityForSignal(IMsoDigitalSignal signal);
        bool SignalIsExpanded(IMsoDigitalSignal signal);
        string DebugTagForSignal(IMsoDigitalSignal signal);
        /// <summary>
        /// Takes the same three size values as CreateHandleForSignal, so an offset step and a
        /// handle can be computed from matching dimensions.
        /// </summary>
        double PlotOffsetStepForSignal(IMsoDigitalSignal signal, double digitalSignalHeight, double busLineHeight, double busLinePadding);
        Handle CreateHandleForSignal(IMsoDigitalSignal signal, double digitalSignalHeight, double busLineHeight, double busLinePadding, System.Windows.Media.Brush strokeColor);
        MixedPlot CreateMixedPlotForSignal(IMsoDigitalSignal signal, DigitalPlotRendererPair rendererPair, double groupPadding, string debugTag);
        /// <summary>
        /// Returns a plain object, so callers must know the concrete descriptor type before they
        /// can use it.
        /// </summary>
        object CreateDataDescriptorForSignal(IMsoDigitalSignal signal);
        AttributeActionList CollectTypeSpecificAttributeActionsForSignal(IMsoDigitalSignal signal, Handle handle);
        EventCommandList CollectTypeSpecificEventCommandsForSignal(IMsoDigitalSignal signal, Handle handle);
    }
}
