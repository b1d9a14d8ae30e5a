/*
 * Binds the first channel's data attribute of a loopback instrument to a single numeric text box
 * in its view, in both directions. The constructor registers the controller as the instrument's
 * state and attribute observer, and InitializeComponentsInternal caches the text box. The main
 * lists then map model changes to the box and box edits back to the model, and each edit also
 * schedules a hardware update.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using NationalInstruments.Controls;
using NationalInstruments.Controls.Primitives;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal class LoopbackInstrumentController : InstrumentController<ILoopbackInstrument>
    {
        private readonly LoopbackInstrumentView view = new LoopbackInstrumentView();

        public LoopbackInstrumentController(ILoopbackInstrument instrument)
            : base(instrument)
        {
            Instrument.StateObserver = this;
            Instrument.AttributeObserver = this;
        }

        public override InstrumentView InstrumentView
        {
            // Wraps the same single view instance in a new InstrumentView on every read.
            get { return new InstrumentView(view); }
        }

        public override Visibility MaximizeButtonVisibility
        {
            get { return Visibility.Visible; }
        }

        public override Visibility AdvancedSettingsMenuVisibility
        {
            get { return Visibility.Visible; }
        }

        private NumericTextBoxDouble LoopbackValue { get; set; }

        public override void InitializeComponentsInternal()
        {
            LoopbackValue = view.LoopbackValue;
        }

        protected override ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            return null;
        }

        protected override void CollectMainAttributesAndEventsLists(
            out AttributeActionList attributeActionList,
           
            out EventCommandList eventCommandList)
        {
            attributeActionList = new AttributeActionList();
            eventCommandList = new EventCommandList(false);

            // Only channel 0 is bound, so the instrument must expose at least one channel.
            var channel = Instrument.Channels[0];
            var dataAttribute = channel.Data;


            attributeActionList.Add(dataAttribute, () => AttributeUtility.UpdateControlFromModel(LoopbackValue, dataAttribute));
            
            // This passes the box held in LoopbackValue at the moment the list is built, so
            // InitializeComponentsInternal has to have run first; the lambda above instead reads
            // the property each time it is invoked.
            eventCommandList.Add(RegisterEventCommand.CreateValueChangedEventCommand(LoopbackValue, OnLoopbackValueChangedInternal));
        }


        private void OnLoopbackValueChangedInternal(object sender, NationalInstruments.Controls.ValueChangedEventArgs<double> e)
        {
            var channel = Instrument.Channels[0];
            var dataAttribute = channel.Data;
           
            // The model is written before the hardware update is scheduled.
            AttributeUtility.UpdateModelFromControl(dataAttribute, LoopbackValue);

            ScheduleHardwareUpdateAfterDelay();
        }
    }
}
