// Stand-in for the game engine (not part of this project): pooled events, the synchronous event system the
// processors subscribe to, event type references and the factory of data-driven presentation events. Only the
// members the presentation code, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;
using Carbon.Core.Entities;
using Carbon.Core.Processes;
using Carbon.Presentation;

namespace Carbon.Core.Processes
{
    public enum ProcessOrder { Default, First }
}

namespace Carbon.Core
{
    /// <summary>The reference of an event type: the binder (its assembly) and the type's full name.</summary>
    public sealed record EventTypeReference(string RefBinder, string RefType);

    public static class EventTypeTable
    {
        public static EventTypeReference GetEventTypeFromType(Type eventType) =>
            new EventTypeReference(eventType?.Assembly.GetName().Name ?? string.Empty, eventType?.FullName ?? string.Empty);
    }
}

namespace Carbon.Core.Events
{
    public interface IPooledEvent
    {
        void Release();
    }

    /// <summary>An event taken from a pool per event type and given back once dispatched.</summary>
    public abstract class SynchronousEvent<T> : IPooledEvent where T : SynchronousEvent<T>, new()
    {
        private static readonly Stack<T> sPool = new Stack<T>();

        public static T Reserve() => sPool.Count > 0 ? sPool.Pop() : new T();
        public static T Create() => Reserve();
        protected static TEvent GetPoolableInstance<TEvent>() where TEvent : SynchronousEvent<TEvent>, new() => SynchronousEvent<TEvent>.Reserve();

        public void Release()
        {
            OnEventReleased();
            sPool.Push((T)this);
        }

        protected virtual void OnEventReleased() { }
    }

    public interface IEventReceiver
    {
        void RegisterReceiver<T>(Action<T> handler, ProcessOrder order = ProcessOrder.Default);
        void RemoveReceiver<T>(Action<T> handler);
        void AddListener<T>(Action<T> handler);
        void RemoveListener<T>(Action<T> handler);
        void ConnectHandler<T>(Action<T> handler);
        void DisconnectHandler<T>(Action<T> handler);
    }

    public interface IEventBroadcaster
    {
        void BroadcastEvent<T>(T ev);
        void AddPendingEvent(PresEventData data);
    }

    public interface IEventSystem : IEventReceiver, IEventBroadcaster { }

    public interface IAsynchronousEventSystem : IEventSystem
    {
        void AddHandler<T>(Action<T> handler);
        void RemoveHandler<T>(Action<T> handler);
    }

    /// <summary>
    /// Dispatches each event synchronously to the handlers subscribed to its type, then releases pooled events.
    /// Every subscribe form is the same operation. Pending events wait for DispatchPendingEvents.
    /// </summary>
    public sealed class EventSystem : IAsynchronousEventSystem
    {
        private readonly Dictionary<Type, List<(Delegate Handler, Action<object> Invoke)>> mHandlers = new Dictionary<Type, List<(Delegate, Action<object>)>>();
        private readonly List<PresEventData> mPending = new List<PresEventData>();

        /// <summary>Called with every event before its handlers, for the host's log.</summary>
        public event Action<object> Broadcasting;

        public void RegisterReceiver<T>(Action<T> handler, ProcessOrder order = ProcessOrder.Default)
        {
            if (!mHandlers.TryGetValue(typeof(T), out var handlers))
                mHandlers[typeof(T)] = handlers = new List<(Delegate, Action<object>)>();
            handlers.Insert(order == ProcessOrder.First ? 0 : handlers.Count, (handler, ev => handler((T)ev)));
        }

        public void RemoveReceiver<T>(Action<T> handler)
        {
            if (mHandlers.TryGetValue(typeof(T), out var handlers) && handlers.FindIndex(h => h.Handler.Equals(handler)) is int index and >= 0)
                handlers.RemoveAt(index);
        }

        public void AddListener<T>(Action<T> handler) => RegisterReceiver(handler);
        public void RemoveListener<T>(Action<T> handler) => RemoveReceiver(handler);
        public void ConnectHandler<T>(Action<T> handler) => RegisterReceiver(handler);
        public void DisconnectHandler<T>(Action<T> handler) => RemoveReceiver(handler);
        public void AddHandler<T>(Action<T> handler) => RegisterReceiver(handler);
        public void RemoveHandler<T>(Action<T> handler) => RemoveReceiver(handler);

        public int HandlerCount => mHandlers.Values.Sum(handlers => handlers.Count);

        public void BroadcastEvent<T>(T ev)
        {
            Broadcasting?.Invoke(ev);
            if (mHandlers.TryGetValue(ev.GetType(), out var handlers))
            {
                foreach (var handler in handlers.ToArray())
                    handler.Invoke(ev);
            }
            (ev as IPooledEvent)?.Release();
        }

        public void AddPendingEvent(PresEventData data) => mPending.Add(data);

        public void DispatchPendingEvents()
        {
            var pending = mPending.ToArray();
            mPending.Clear();
            foreach (var data in pending)
                BroadcastEvent(data);
        }
    }

    public interface IEventTrigger<TEventID>
    {
        TEventID EventID { get; }
    }

    public sealed record EntitySimData(Pres.ID EntityId);
    public sealed record EntityHostedChangedData(Pres.ID EntityId, bool State, int AttachmentBone);
    public sealed record PresEventData(EventTypeReference EventType, object Data);

    /// <summary>A data-driven presentation event: which factory call raised it, with what it was given.</summary>
    public sealed record PresFactoryEvent(string Name, object[] Args)
    {
        public override string ToString() => $"{Name}({string.Join(", ", Args)})";
    }

    /// <summary>Raises data-driven presentation events on the event system the host hands it.</summary>
    public static class EventFactoryPres
    {
        public static IEventBroadcaster EventSystem;

        private static void Raise(string name, params object[] args) => EventSystem?.BroadcastEvent(new PresFactoryEvent(name, args));

        public static void CreateResourceNodeComponentAttachedEvent(Entity<Pres> harvester, Entity<Pres> node) => Raise(nameof(CreateResourceNodeComponentAttachedEvent), harvester, node);
        public static void CreateClosestDropOffUpdatedEvent(Entity<Pres> harvester, Entity<Pres> dropOff) => Raise(nameof(CreateClosestDropOffUpdatedEvent), harvester, dropOff);
        public static void CreateResourceNodeTypeUpdatedEvent(Entity<Pres> harvester, Entity<Pres> node, Pres.ID primaryResource) => Raise(nameof(CreateResourceNodeTypeUpdatedEvent), harvester, node, primaryResource);
        public static void CreateCargoTypeUpdatedEvent(Entity<Pres> harvester, Pres.ID resource, int contentType) => Raise(nameof(CreateCargoTypeUpdatedEvent), harvester, resource, contentType);
        public static void CreateHarvesterCurrenNodeUpdatedEvent(Entity<Pres> harvester, Entity<Pres> node, int nodeState, int currentState) => Raise(nameof(CreateHarvesterCurrenNodeUpdatedEvent), harvester, node, nodeState, currentState);
        public static void CreateHostComponentAttachedEvent(Entity<Pres> host) => Raise(nameof(CreateHostComponentAttachedEvent), host);
        public static void CreatePayloadDestroyedEvent(Pres.ID payload, Pres.ID modeState) => Raise(nameof(CreatePayloadDestroyedEvent), payload, modeState);
        public static void CreatePayloadDestinationReachedEvent(Pres.ID payload, Pres.ID modeState) => Raise(nameof(CreatePayloadDestinationReachedEvent), payload, modeState);
        public static void CreateRemoveObjectiveEvent(Entity<Pres> objective) => Raise(nameof(CreateRemoveObjectiveEvent), objective);
        public static void CreateShowUIBannerEvent(Entity<Pres> objective) => Raise(nameof(CreateShowUIBannerEvent), objective);
        public static void CreateUpdateMissionTimerEvent(Entity<Pres> missionTimer, float time) => Raise(nameof(CreateUpdateMissionTimerEvent), missionTimer, time);
        public static void CreateUpdateChildObjectiveEvent(Entity<Pres> child, Pres.ID parent) => Raise(nameof(CreateUpdateChildObjectiveEvent), child, parent);
        public static void CreateUpdateMissionProgressEvent(Entity<Pres> objective) => Raise(nameof(CreateUpdateMissionProgressEvent), objective);
        public static void CreateShowTalkingHeadEvent(Entity<Pres> talkingHead, bool isLocalCommander, int effectBehaviour, bool letterbox) => Raise(nameof(CreateShowTalkingHeadEvent), talkingHead, isLocalCommander, effectBehaviour, letterbox);
        public static void CreateHideTalkingHeadEvent(Entity<Pres> talkingHead, int effectBehaviour) => Raise(nameof(CreateHideTalkingHeadEvent), talkingHead, effectBehaviour);
        public static void CreateHighlightAbilityEvent(Pres.ID gameMode, int squadAbilityId, Pres.ID owner, int type, Entity<Pres> objective, string label, int buttonPresetId, string header, string description, string bodyText) =>
            Raise(nameof(CreateHighlightAbilityEvent), gameMode, squadAbilityId, owner, type, objective, label, buttonPresetId, header, description, bodyText);

        public static EntitySimData CreateEntitySimData(Pres.ID entity) => new EntitySimData(entity);
        public static EntityHostedChangedData CreateEntityHostedChangedData(Pres.ID entity, bool state, int attachmentBone) => new EntityHostedChangedData(entity, state, attachmentBone);
        public static PresEventData CreatePresEventData(EventTypeReference eventType, object data) => new PresEventData(eventType, data);
    }
}
