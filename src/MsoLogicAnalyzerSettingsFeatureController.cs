using NationalInstruments.SoftFrontPanel.Model;
using System.Windows;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Base for the logic analyzer feature controllers, which each supply a SettingsView and pass
    /// the instrument controller up to FeatureController.
    /// </summary>
    abstract class MsoLogicAnalyzerSettingsFeatureController : FeatureController<IMsoInstrument>
    {
        public MsoLogicAnalyzerSettingsFeatureController(InstrumentController<IMsoInstrument> controller) : base(controller)
        {
            
        }

        public abstract FrameworkElement SettingsView { get; }
    }
}
