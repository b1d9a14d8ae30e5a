using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>The frame around an instrument's view, with the buttons that maximize and restore it.</summary>
    internal interface IInstrumentContainerView
    {
        Button MaximizeButton { get; }

        Button RestoreButton { get; }
    }

    public partial class ViewContainer : IInstrumentContainerView
    {
        /// <summary>
        /// Explicit implementations expose the buttons only through the interface.
        /// </summary>
        Button IInstrumentContainerView.MaximizeButton => MaximizeButton;

        /// <summary>
        /// Like MaximizeButton, this is not visible on ViewContainer's own public surface.
        /// </summary>
        Button IInstrumentContainerView.RestoreButton => RestoreButton;
    }
}
