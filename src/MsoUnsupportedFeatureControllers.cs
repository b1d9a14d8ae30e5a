/*
 * Supplies a logic-analyzer settings sub-controller that only displays a message text in its own
 * view. Its lists are empty, its component initialization does nothing, and it offers no advanced
 * menu items. The parent controller creates two of these, for Buses and DigitalSettings, each with
 * its own message.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    #region Logic Analyzer

    internal sealed class MsoLogicAnalyzerUnsupportedSettingsFeatureController : MsoLogicAnalyzerSettingsFeatureController
    {
        #region Fields

        /// <summary>
        /// Each instance owns its own view, so the two message tabs never share a control.
        /// </summary>
        private readonly MsoLogicAnalyzerUnsupportedSettingsView view = new MsoLogicAnalyzerUnsupportedSettingsView();

        #endregion

        #region Construction

        public MsoLogicAnalyzerUnsupportedSettingsFeatureController(InstrumentController<IMsoInstrument> controller, string message)
            : base(controller)
        {
            // The message is fixed at construction and has no binding that updates it later.
            view.MessageTextBlock.Text = message;
        }

        #endregion

        #region Properties

        public override FrameworkElement SettingsView
        {
            get { return view; }
        }

        #endregion

        #region Overrides

        public override void InitializeComponentsInternal()
        {
            // Nothing to do.
        }

        public override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            // Null here means no advanced menu items.
            return null;
        }

        protected override void CollectMainAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            // Fresh empty lists are returned rather than null, since both out parameters must be
            // assigned before the method returns.
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList();
        }

        protected override void CollectSettingsAttributesAndEventsLists(out AttributeActionList attributeActionList, out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList();
        }

        #endregion
    }

    #endregion
}
