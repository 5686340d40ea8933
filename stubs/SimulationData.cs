// Stand-in for the game engine (not part of this project): blueprints and simulation data, requirements, player
// slots and stat updaters, the command scheduler, game attributes, and the fog-of-war camera (a renderer, here a
// plain stand-in that keeps what it is told). Only the members the presentation code, the example and the tests call.
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Presentation;
using Carbon.Simulation;

namespace Carbon.Simulation
{
    public abstract class EntityBlueprintElement : ObjectBase { }

    /// <summary>A blueprint: an id and its blocks, found by attribute full name.</summary>
    public sealed class EntityBlueprint
    {
        public static readonly EntityBlueprint Empty = new EntityBlueprint();

        public int Id;
        public string Name;
        public readonly Dictionary<string, EntityBlueprintElement> Blocks = new Dictionary<string, EntityBlueprintElement>();

        public T GetBlockByAttributeFullName<T>(string attributeFullName) where T : EntityBlueprintElement =>
            Blocks.TryGetValue(attributeFullName, out var block) ? block as T : null;

        public override string ToString() => Name ?? $"blueprint#{Id}";
    }

    public sealed class EventIdentifier
    {
        public EventTypeReference Reference = EventTypeTable.GetEventTypeFromType(null);
    }

    public abstract class HeatMapAttributesBase : ObjectBase
    {
        public EventIdentifier EventID { get; set; } = new EventIdentifier();
    }

    // Requirements
    public abstract class RequirementBase : ObjectBase
    {
        public abstract bool IsSatisfied(object subject, object commander);
    }

    public sealed class RequirementValidator<T> { }

    public sealed class RequirementContext<T>
    {
        public RequirementContext(Entity<T> subject, Entity<T> commander) { Subject = subject; Commander = commander; }
        public Entity<T> Subject { get; }
        public Entity<T> Commander { get; }
    }

    public static class RequirementHelper<T>
    {
        public static bool CheckRequirements(RequirementValidator<T> validator, RequirementContext<T> context, RequirementBase requirement, bool prerequisite, bool negativeOnly) =>
            requirement.IsSatisfied(context.Subject, context.Commander);
    }

    // Player slots and stats
    public sealed class PlayerSlotManager
    {
        public readonly List<Entity<Sim>> ControlEntities = new List<Entity<Sim>>();
        public int GetPlayerSlotByControlEntity(Entity<Sim> controlEntity) => ControlEntities.IndexOf(controlEntity);
    }

    public readonly record struct PerPlayerStatSample(int PlayerSlot, Real Value);

    public abstract class StatAttributesBase : ObjectBase
    {
        public bool RoundValue;
    }

    public sealed class WeightedEntityBlueprintEntry
    {
        public Real Weight;
    }

    public sealed class WeightedEntityBlueprintMap : Dictionary<EntityBlueprint, WeightedEntityBlueprintEntry> { }

    /// <summary>A bounded queue of samples; Enqueue refuses a sample once full.</summary>
    public sealed class StatSampleBuffer<TSample>
    {
        public int Capacity = 16;
        public readonly Queue<TSample> Samples = new Queue<TSample>();

        public bool Enqueue(TSample sample)
        {
            if (Samples.Count >= Capacity) return false;
            Samples.Enqueue(sample);
            return true;
        }
    }

    public abstract class StatUpdaterBase<TAttributes, TSample>
    {
        protected readonly TAttributes mAttributes;
        protected readonly StatSampleBuffer<TSample> mBuffer = new StatSampleBuffer<TSample>();

        protected StatUpdaterBase(TAttributes attributes) { mAttributes = attributes; }

        public abstract Real GetValue();
        public abstract bool IsDirty();
        public abstract Real GetValueForPlayer(int playerSlotIndex);
        protected abstract void OnProduceSamples();

        public void ProduceSamples() => OnProduceSamples();
    }

    // Commanders and game settings
    public sealed class SimEventBroadcaster
    {
        public readonly List<Entity<Sim>> CommanderEntities = new List<Entity<Sim>>();
    }

    public interface ICommandScheduler
    {
        Guid LocalPlayerGuid { get; }
        Entity<Pres> LocalPlayerCommanderEntity { get; }
        SimEventBroadcaster SimEventBroadcaster { get; }
        Entity<Pres> GetCommanderEntityForThisDevice();
        bool PresTryObtainCommanderEntity();
    }

    /// <summary>The local player's scheduler: obtains the first known commander that the local player owns.</summary>
    public sealed class CommandScheduler : ICommandScheduler
    {
        private readonly EntityMap<Sim, Pres> mEntityMap;

        public CommandScheduler(EntityMap<Sim, Pres> entityMap, Guid localPlayerGuid)
        {
            mEntityMap = entityMap;
            LocalPlayerGuid = localPlayerGuid;
        }

        public Guid LocalPlayerGuid { get; }
        public Entity<Pres> LocalPlayerCommanderEntity { get; private set; }
        public SimEventBroadcaster SimEventBroadcaster { get; } = new SimEventBroadcaster();

        public Entity<Pres> GetCommanderEntityForThisDevice() => LocalPlayerCommanderEntity;

        public bool PresTryObtainCommanderEntity()
        {
            var commander = SimEventBroadcaster.CommanderEntities.Find(c => c.AssignedOwner == LocalPlayerGuid);
            LocalPlayerCommanderEntity = commander == null ? null : mEntityMap.GetPresentationEntity(commander);
            return LocalPlayerCommanderEntity != null;
        }
    }

    public sealed class GameAttributes
    {
        public bool StartInSpectatorMode;
    }
}

namespace Carbon.Simulation.Data
{
    public sealed class AbilityAttributes : ObjectBase { }
    public sealed class HarvesterAttributes : EntityBlueprintElement { }

    public sealed class InventoryAttributes
    {
        public string Name;
        public override string ToString() => Name;
    }

    public enum InventoryTierStatus { Locked, Satisfiable, Satisfied }

    public sealed class InventoryTierAttribute
    {
        public string Name;
        public override string ToString() => Name;
    }

    public sealed class InventoryTiersAttribute
    {
        public InventoryAttributes InventoryAttributes;
        public bool DisableSimProcessor;
        public InventoryTierAttribute[] Tiers = Array.Empty<InventoryTierAttribute>();

        public int TierCount => Tiers.Length;
        public InventoryTierAttribute this[int index] => Tiers[index];
    }

    public sealed class InventoryTiersCollectionAttributes : EntityBlueprintElement
    {
        public List<InventoryTiersAttribute> AttributesList = new List<InventoryTiersAttribute>();
        public bool DisableViewProcessor;
    }
}

namespace Carbon.Rendering
{
    /// <summary>
    /// Stand-in for the game's fog-of-war camera, a renderer: it keeps the memory colour it is told for each spot
    /// state and answers the sub-state of its player configuration.
    /// </summary>
    public sealed class FogOfWarCamera : IFogOfWarCamera
    {
        public enum MemoryColor { Default, Changed }

        public readonly Dictionary<SpotState, MemoryColor> MemoryColors = new Dictionary<SpotState, MemoryColor>();
        public SpottedSubState PlayerSubState = SpottedSubState.ShowView;
        public bool ConfiguredAsPlayer { get; private set; }

        public void ClearFogOfWarTexture() => MemoryColors.Clear();
        public void SetMemoryColorDefault(SpotState spotState) => MemoryColors[spotState] = MemoryColor.Default;
        public void SetMemoryColorChanged(SpotState spotState) => MemoryColors[spotState] = MemoryColor.Changed;

        public SpottedSubState SetConfigurationAsPlayer()
        {
            ConfiguredAsPlayer = true;
            return PlayerSubState;
        }
    }
}
