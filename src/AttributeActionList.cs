/*
 * Keeps an ordered list of callbacks for each observed model attribute and runs them.
 * NotifyAttributeObservers runs the callbacks of the attributes passed in, and ForceUpdateUI runs
 * every registered callback. Callbacks are registered and removed one at a time, or merged in and
 * taken out in bulk from another list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using NationalInstruments.SoftFrontPanel.Model;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    //
    // This class is purposely not generic. It would be tempting to allow for
    // the 'action' method to take a generic input argument. However, a single
    // attribute-to-list-of-methods mapping could have its methods being of
    // different types, thus violating that assumption and possibly breaking compatibility.
    //
    internal sealed class AttributeActionList
    {
        /// <summary>
        /// Only Add creates entries, and Remove drops an entry once its list empties, so any key
        /// present has at least one action. A list may hold the same action more than once.
        /// </summary>
        private readonly IDictionary<IAttribute, IList<Action>> observedAttributeActions = new Dictionary<IAttribute, IList<Action>>();

        /// <summary>
        /// Actions run in the order the attributes are passed in, and for each attribute in
        /// registration order. Attributes with no actions are skipped, and an attribute passed
        /// twice runs its actions twice.
        /// </summary>
        public void NotifyAttributeObservers(ReadOnlyCollection<IAttribute> attributes)
        {
            foreach (var attribute in attributes)
            {
                if (this.observedAttributeActions.ContainsKey(attribute))
                {
                    // Copy the list of Actions and execute them while iterating through
                    // the copied list. These actions can remove items from the actual
                    // list.

                    var list = this.observedAttributeActions[attribute].ToList();

                    foreach (var action in list)
                    {
                        action.Invoke();
                    }
                }
            }
        }

        /// <summary>
        /// The value lists are copied first, and each inner list is copied only when reached. An
        /// action that removes a registration from a list not yet reached therefore stops that
        /// registration from running in this pass.
        /// </summary>
        public void ForceUpdateUI()
        {
            var values = this.observedAttributeActions.Values.ToList();

            foreach (var actionList in values)
            {
                foreach (var action in actionList.ToList())
                {
                    action.Invoke();
                }
            }
        }

        public void Clear()
        {
            this.observedAttributeActions.Clear();
        }

        /// <summary>
        /// A null attribute is ignored. Adding an action that is already listed stores it again, so
        /// it then runs twice per notification and needs two Remove calls.
        /// </summary>
        public void Add(IAttribute attribute, Action action)
        {
            if (attribute == null)
            {
                return;
            }

            if (!this.observedAttributeActions.ContainsKey(attribute))
            {
                this.observedAttributeActions[attribute] = new List<Action>();
            }

            this.observedAttributeActions[attribute].Add(action);
        }

        /// <summary>
        /// Only the first equal delegate is removed. Delegates compare by target and method, so
        /// pass the same instance that was added.
        /// </summary>
        public void Remove(IAttribute attribute, Action action)
        {
            if (attribute == null || !this.observedAttributeActions.ContainsKey(attribute))
            {
                return;
            }

            var actions = this.observedAttributeActions[attribute];

            if (!actions.Contains(action))
            {
                return;
            }

            actions.Remove(action);
            if (actions.Count == 0)
            {
                this.observedAttributeActions.Remove(attribute);
            }
        }

        /// <summary>
        /// Merges by calling Add for every action in the other list, so actions registered in both
        /// lists end up stored twice.
        /// </summary>
        public void Add(AttributeActionList attributeActionList)
        {
            if (attributeActionList == null)
            {
                return;
            }

            foreach (var pair in attributeActionList.observedAttributeActions)
            {
                foreach (var action in pair.Value)
                {
                    this.Add(pair.Key, action);
                }
            }
        }

        /// <summary>
        /// Calls Remove once for each action in the other list, which undoes one merge; any key
        /// left with no actions is dropped.
        /// </summary>
        public void Remove(AttributeActionList attributeActionList)
        {
            if (attributeActionList == null)
            {
                return;
            }

            foreach (var pair in attributeActionList.observedAttributeActions)
            {
                foreach (var action in pair.Value)
                {
                    this.Remove(pair.Key, action);
                }
            }
        }
    }
}
