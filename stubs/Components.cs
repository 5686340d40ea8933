// Stand-in for the game engine (not part of this project): the engine's component types that the presentation
// processors read and write on presentation entities. Only the members the presentation code, the example and the
// tests call.
using System;
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Math;
using Carbon.Core.Numerics.Q64;
using Carbon.Presentation;

namespace Carbon.Simulation
{
    public sealed class Sim { }

    public enum SpotState { Unspotted, Revealed, Spotted }

    public abstract class FogOfWarComponentBase<TWorld, TComp> : PooledComponentBase<TWorld, TComp> where TComp : FogOfWarComponentBase<TWorld, TComp>, new()
    {
        public SpotState SpotState { get; private set; }
        public TransformComponent EntityTransform;
        public abstract bool EntityIsMemorable { get; }
        public abstract bool EntityIsInStealthMode { get; }

        public void SetSpotState(SpotState spotState) => SpotState = spotState;

        protected override void OnPoolObjectReleased()
        {
            SpotState = SpotState.Unspotted;
            EntityTransform = null;
        }
    }

    public abstract class HarvesterComponentBase<TWorld, TComp> : PooledComponentBase<TWorld, TComp> where TComp : HarvesterComponentBase<TWorld, TComp>, new() { }

    public interface IHostAttributes { }

    /// <summary>The blueprint block of a host: the bone an occupant attaches to, by assignment profile.</summary>
    public sealed class HostAttributes : EntityBlueprintElement, IHostAttributes
    {
        public readonly Dictionary<int, int> OccupantBoneByProfile = new Dictionary<int, int>();
    }

    public abstract class HostComponentBase<TWorld, TComp> : PooledComponentBase<TWorld, TComp> where TComp : HostComponentBase<TWorld, TComp>, new()
    {
        public IHostAttributes Attributes { get; set; }
    }

    public abstract class EntityModeComponentBase<TWorld, TComp> : PooledComponentBase<TWorld, TComp> where TComp : EntityModeComponentBase<TWorld, TComp>, new() { }

    /// <summary>The blueprint block of an entity's mode; says whether the mode view starts disabled.</summary>
    public sealed class EntityModeAttributes : EntityBlueprintElement
    {
        public bool EnableManually;
    }

    public static class EntityTransitionSetEntityModeComponent<TComp>
    {
        public static bool MustEnableManually(EntityBlueprintElement attributes) => attributes is EntityModeAttributes mode && mode.EnableManually;
    }

    public sealed class FogOfWarComponent
    {
        public FogOfWarViewComponent Graphics;
        public EntityRegistry MemoryRegistry = new EntityRegistry();
    }

    public enum CircleType { Invalid, Spotter }

    public sealed class CircleOfInfluenceComponent
    {
        public CircleType CircleType;
    }

    public enum ExecutionTime { FullPower, Disabled }

    public sealed class ExecutionTimeComponent
    {
        public ExecutionTime ExecutionTime { get; private set; }
        public void SetExecutionTime(ExecutionTime executionTime) => ExecutionTime = executionTime;
    }

    public enum EntityMode { View }

    public sealed class ViewComponent
    {
        public readonly Dictionary<EntityMode, Entity<Pres>> Entities = new Dictionary<EntityMode, Entity<Pres>>();
        public Entity<Pres> GetEntity(EntityMode mode) => Entities.TryGetValue(mode, out var entity) ? entity : null;
    }

    /// <summary>Keeps the summed intensity applied per buff type.</summary>
    public sealed class BuffableComponent : PooledComponentBase<Pres, BuffableComponent>
    {
        public readonly Dictionary<int, int> Intensities = new Dictionary<int, int>();

        public void ModifyBuff(object source, int buffType, int intensityPerBuff, EntityBlueprint buffBlueprint, Entity<Sim> owner)
        {
            Intensities.TryGetValue(buffType, out int current);
            Intensities[buffType] = current + intensityPerBuff;
        }

        protected override void OnPoolObjectReleased() => Intensities.Clear();
    }

    public sealed class ModifyBuffRequest<T> : PooledComponentBase<T, ModifyBuffRequest<T>>
    {
        public static int Outstanding;
        public Entity<T> Target;
        public int BuffType;
        public int IntensityPerBuff;
        public EntityBlueprint BuffBlueprint;

        public static ModifyBuffRequest<T> ReserveAndInitialize(Entity<T> target, int buffType, int intensityPerBuff, EntityBlueprint buffBlueprint)
        {
            var request = Reserve();
            (request.Target, request.BuffType, request.IntensityPerBuff, request.BuffBlueprint) = (target, buffType, intensityPerBuff, buffBlueprint);
            Outstanding++;
            return request;
        }

        protected override void OnPoolObjectReleased()
        {
            Target = null;
            Outstanding--;
        }
    }

    public sealed class BoxComponent
    {
        public Vector3 HalfExtent;
    }

    public sealed class TeleportTriggerComponent
    {
        public readonly List<Entity<Pres>> Requests = new List<Entity<Pres>>();
        public void RaiseTeleportRequest(Entity<Pres> entity) => Requests.Add(entity);
    }

    public enum TransactionHandlingMode { Normal, Blocked }

    /// <summary>Amounts per resource id, with the capacities the host gives, the minimums and the registered fractions.</summary>
    public sealed class SimulationInventory
    {
        private readonly Dictionary<int, int> mAmounts = new Dictionary<int, int>();
        public readonly Dictionary<int, int> Capacities = new Dictionary<int, int>();
        public readonly Dictionary<int, int> Minimums = new Dictionary<int, int>();
        public readonly Dictionary<int, (float Registered, float Runtime)> Registered = new Dictionary<int, (float, float)>();

        public int this[int resourceId]
        {
            get => mAmounts.TryGetValue(resourceId, out int amount) ? amount : 0;
            set => mAmounts[resourceId] = value;
        }

        public int GetCapacity(EntityBlueprint resource) => Capacities.TryGetValue(resource.Id, out int capacity) ? capacity : 0;
        public void SetMinimum(EntityBlueprint resource, int amount) => Minimums[resource.Id] = amount;
        public void Register(EntityBlueprint resource, float registeredFraction, float runtimeFraction) => Registered[resource.Id] = (registeredFraction, runtimeFraction);
    }

    public struct InventoryComponent
    {
        public SimulationInventory SimulationInventory;
        public TransactionHandlingMode HandlingMode;
    }

    public struct SimSuspendedComponent
    {
        public bool IsSuspended;
    }

    public struct TeamComponent
    {
        public Guid TeamGuid;
    }

    public sealed class Target<T>
    {
        public enum Type { Position, Entity }
        public Type TargetType;
        public EntityLink<T> Entity = new EntityLink<T>();
    }

    public enum EventCategory { Group2EventCategory }

    public sealed class EventsListenedFor
    {
        public Core.EventTypeReference UnOccupiedEventType;
    }

    public sealed class BlueprintDescriptor
    {
        public enum UITypes { None, Objective, MissionItem, PossionObjective }

        public UITypes UIType;
        public readonly Dictionary<EventCategory, EventsListenedFor> Events = new Dictionary<EventCategory, EventsListenedFor>();

        public int GetOccupantAttachBoneSocketId(int assignmentProfile, HostViewComponent host) =>
            host?.Attributes is HostAttributes attributes && attributes.OccupantBoneByProfile.TryGetValue(assignmentProfile, out int bone) ? bone : -1;
        public EventsListenedFor GetEventsListenedFor(EventCategory category) => Events.TryGetValue(category, out var events) ? events : null;
    }
}

namespace Carbon.Core.Math
{
    public struct Point2D
    {
        public float X, Y;
        public Point2D(float x, float y) { X = x; Y = y; }
        public static Point2D operator -(Point2D a, Point2D b) => new Point2D(a.X - b.X, a.Y - b.Y);
        public float Length => MathF.Sqrt(X * X + Y * Y);
    }
}
