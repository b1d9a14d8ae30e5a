/*
 * Combines any number of feature controllers so that callers can treat them as one. Each call or
 * property read is passed to every sub-controller in the order they were added through Add. List
 * results are merged into one fresh result. Menu items are merged into one flat list with
 * separators between the groups. The only shared state is the private sub-controller list, which
 * Add and Remove change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NationalInstruments.SoftFrontPanel.Controls;
using NationalInstruments.SoftFrontPanel.Model;
using System.Windows.Controls;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    internal class CompositeFeatureController : IFeatureController
    {
        /// <summary>
        /// Builds the merged menu by visiting sub-controllers in registration order. A Separator
        /// goes before a group only when earlier items exist, so there is never a leading or
        /// doubled separator. For example, if A returns two items, B returns null and C returns
        /// one, the result is a1, a2, Separator, c1.
        /// </summary>
        public ReadOnlyCollection<Control> CollectAdvancedSettingsMenuItems()
        {
            List<Control> items = new List<Control>();
            foreach (IFeatureController featureController in subControllers)
            {
                ReadOnlyCollection<Control> controllerItems = featureController.CollectAdvancedSettingsMenuItems();
                // Null and empty results are both skipped, so a controller with no advanced
                // settings adds neither items nor a separator.
                if (controllerItems != null && controllerItems.Count > 0)
                {
                    if (items.Count > 0)
                    {
                        items.Add(new Separator());
                    }
                    items.AddRange(controllerItems);
                }
            }
            return new ReadOnlyCollection<Control>(items);
        }

        /// <summary>
        /// Builds a new list on every read by passing each sub-controller's list, in order, to Add.
        /// The property is virtual so that derived composites can append their own actions after
        /// the children's.
        /// </summary>
        public virtual AttributeActionList MainAttributeActionList
        {
            get
            {
                AttributeActionList attributeActionList = new AttributeActionList();
                foreach (IFeatureController controller in subControllers)
                {
                    attributeActionList.Add(controller.MainAttributeActionList);
                }
                return attributeActionList;
            }
        }

        /// <summary>
        /// Builds a new list on every read, passing each sub-controller's command list to Add in
        /// registration order. Derived classes extend the result by overriding this property.
        /// </summary>
        public virtual EventCommandList MainEventCommandList
        {
            get
            {
                EventCommandList eventCommandList = new EventCommandList(false);
                foreach (IFeatureController controller in subControllers)
                {
                    eventCommandList.Add(controller.MainEventCommandList);
                }
                return eventCommandList;
            }
        }

        /// <summary>
        /// Same merge as MainAttributeActionList, but it uses each child's settings-level action
        /// list.
        /// </summary>
        public virtual AttributeActionList SettingsAttributeActionList
        {
            get
            {
                AttributeActionList attributeActionList = new AttributeActionList();
                foreach (IFeatureController controller in subControllers)
                {
                    attributeActionList.Add(controller.SettingsAttributeActionList);
                }
                return attributeActionList;
            }
        }

        /// <summary>
        /// Same merge as MainEventCommandList, but it uses each child's settings-level command
        /// list.
        /// </summary>
        public virtual EventCommandList SettingsEventCommandList
        {
            get
            {
                EventCommandList eventCommandList = new EventCommandList(false);
                foreach (IFeatureController controller in subControllers)
                {
                    eventCommandList.Add(controller.SettingsEventCommandList);
                }
                return eventCommandList;
            }
        }

        /// <summary>
        /// Forwards to every sub-controller in registration order. Only controllers added before
        /// this call are initialized.
        /// </summary>
        public void InitializeComponentsInternal()
        {
            foreach (IFeatureController controller in subControllers)
            {
                controller.InitializeComponentsInternal();
            }
        }

        public void InitializeHandlers()
        {
            foreach (IFeatureController controller in subControllers)
            {
                controller.InitializeHandlers();
            }
        }

        /// <summary>
        /// Passes the same instrument to every sub-controller in turn, so each one can react to the
        /// error.
        /// </summary>
        public void OnError(IInstrument instrument)
        {
            foreach (IFeatureController controller in subControllers)
            {
                controller.OnError(instrument);
            }
        }

        /// <summary>
        /// The List allows duplicates, so a controller added twice is visited twice by every
        /// forwarding member.
        /// </summary>
        internal void Add(IFeatureController featureController)
        {
            subControllers.Add(featureController);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and does nothing if the controller is
        /// absent.
        /// </summary>
        internal void Remove(IFeatureController featureController)
        {
            subControllers.Remove(featureController);
        }

        /// <summary>
        /// Insertion order here sets the order of menu groups, of merged lists and of every
        /// forwarded call.
        /// </summary>
        readonly IList<IFeatureController> subControllers = new List<IFeatureController>();
    }
}
