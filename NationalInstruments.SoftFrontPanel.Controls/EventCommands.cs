using System;
using System.Collections.Generic;

namespace NationalInstruments.SoftFrontPanel.Controls
{
    /// <summary>A command that subscribes a handler to an event and unsubscribes it again.</summary>
    public interface IRegisterEventCommand
    {
        void RegisterEvent();

        void UnregisterEvent();
    }

    /// <summary>Something whose event handlers can be switched off and on as a whole.</summary>
    public interface IEventRegistrar
    {
        void RegisterEvents();

        void UnregisterEvents();
    }

    /// <summary>Gives access to the main list of event commands of a controller.</summary>
    public interface IEventCollector
    {
        EventCommandList MainEventCommandList { get; }
    }

    /// <summary>
    /// A list of event commands and nested lists. While the list is registered, commands added to it
    /// are registered at once and commands removed or cleared from it are unregistered.
    /// </summary>
    public sealed class EventCommandList : IEventRegistrar, IRegisterEventCommand, System.Collections.IEnumerable
    {
        private readonly List<IRegisterEventCommand> commands = new List<IRegisterEventCommand>();

        /// <param name="eventsAreRegistered">Whether the list starts registered.</param>
        public EventCommandList(bool eventsAreRegistered = false)
        {
            EventsAreRegistered = eventsAreRegistered;
        }

        public bool EventsAreRegistered { get; private set; }

        /// <summary>Enumerates the commands (lets a list be written with a collection initializer).</summary>
        public System.Collections.IEnumerator GetEnumerator() => commands.GetEnumerator();

        public void Add(IRegisterEventCommand command)
        {
            if (command == null)
            {
                return;
            }
            commands.Add(command);
            if (EventsAreRegistered)
            {
                command.RegisterEvent();
            }
        }

        public void Add(IEnumerable<IRegisterEventCommand> commandsToAdd)
        {
            foreach (IRegisterEventCommand command in commandsToAdd)
            {
                Add(command);
            }
        }

        public void Remove(IRegisterEventCommand command)
        {
            if (command != null && commands.Remove(command) && EventsAreRegistered)
            {
                command.UnregisterEvent();
            }
        }

        public void Clear()
        {
            if (EventsAreRegistered)
            {
                commands.ForEach(command => command.UnregisterEvent());
            }
            commands.Clear();
        }

        public void RegisterEvents()
        {
            if (!EventsAreRegistered)
            {
                EventsAreRegistered = true;
                commands.ForEach(command => command.RegisterEvent());
            }
        }

        public void UnregisterEvents()
        {
            if (EventsAreRegistered)
            {
                EventsAreRegistered = false;
                commands.ForEach(command => command.UnregisterEvent());
            }
        }

        void IRegisterEventCommand.RegisterEvent()
        {
            RegisterEvents();
        }

        void IRegisterEventCommand.UnregisterEvent()
        {
            UnregisterEvents();
        }
    }

    /// <summary>
    /// Unregisters the events of a registrar for the lifetime of the gate, so that updating the UI from the
    /// model raises no UI events, and registers them again when disposed.
    /// </summary>
    public sealed class EventRegistrarGate : IDisposable
    {
        private IEventRegistrar registrar;

        public EventRegistrarGate(IEventRegistrar registrar)
        {
            // A list that is already unregistered (e.g. by an outer gate) stays as it is.
            var list = registrar as EventCommandList;
            if (registrar != null && (list == null || list.EventsAreRegistered))
            {
                this.registrar = registrar;
                registrar.UnregisterEvents();
            }
        }

        public void Dispose()
        {
            if (registrar != null)
            {
                registrar.RegisterEvents();
                registrar = null;
            }
        }
    }
}
