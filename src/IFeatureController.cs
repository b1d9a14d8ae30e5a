using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Defines an interface for a feature controller.
    /// </summary>
    internal interface IFeatureController : IController 
    {
        /// <summary>
        /// Returns attribute actions for all settings in an instrument.
        /// </summary>
        AttributeActionList SettingsAttributeActionList { get;}

        /// <summary>
        /// Returns the event command list for all settings in an instrument.
        /// </summary>
        EventCommandList SettingsEventCommandList { get;}
            
        /// <summary>
        /// This method is called when the instrument has reported an AsynchronousError ATV, indicating
        /// a serious internal problem in the device.
        /// </summary>
        void OnError(IInstrument instrument);
        
        /// <summary>
        /// Returns a collection of controls to populate the Settings menu with.
        /// The controller does not place the controls in any panel. They should be in their
        /// default parentage before returning them.
        /// </summary>
        ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems ();
    }
}
