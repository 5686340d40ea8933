// Stand-in for the game engine (not part of this project): the simulation events the presentation processors
// handle, as plain classes with the fields their handlers read.
using System;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Presentation;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public enum EntityLifetimeStage { Invalid = -1, Preroll = 0, PreInit = 1, ConstructionCompleted = 2, Alive = 3, Dead = 4, All = 100 }

    public sealed class EntityLifetimeStageEvent<T> { public Pres.ID EntityId; public EntityLifetimeStage Stage; }
    public sealed class EntityInitializationCompleteEvent<T> { public Pres.ID EntityId; }
    public sealed class EntityRegistryModifiedEvent<T> { public EntityRegistry OwnerRegistry; public EntityRegistryOperation Operation; public int NewMemberCount; }
    public sealed class GroupEntityModeTransitionEvent { public Pres.ID GroupEntityId; }

    // Buffs
    public sealed class ImmediateBuffProcessedEvent { public Pres.ID TargetId; public int BuffType; public int IntensityPerBuff; public EntityBlueprint BuffBlueprint; }
    public sealed class BuffRequestsProcessedEvent { public Entity<Sim> OwnerEntity; }

    // Fog of war
    public sealed class FogOfWarComponentAttachedEvent { public Pres.ID EntityId; }
    public sealed class EntityIsMemorableEvent { public Pres.ID EntityId; public bool Memorable; }
    public sealed class SpotStateEvent { public Pres.ID EntityId; public SpotState SpotState; }

    public sealed class CommanderEntityPossessionEvent : SynchronousEvent<CommanderEntityPossessionEvent>
    {
        public Guid Owner { get; private set; }
        public Pres.ID OldCommander { get; private set; }
        public Pres.ID NewCommander { get; private set; }

        public static CommanderEntityPossessionEvent GetEvent(Guid owner, Pres.ID oldCommander, Pres.ID newCommander)
        {
            var ev = Reserve();
            (ev.Owner, ev.OldCommander, ev.NewCommander) = (owner, oldCommander, newCommander);
            return ev;
        }
    }

    // Harvesters
    public sealed class ResourceNodeComponentAttachedEvent { public Pres.ID HarvesterEntityId, ResourceNodeEntityId; }
    public sealed class ClosestDropOffUpdatedEvent { public Pres.ID HarvesterEntityId, DropOffEntityId; }
    public sealed class ResourceNodeTypeUpdatedEvent { public Pres.ID HarvesterEntityId, NodeEntityId, PrimaryResourceEntityId; }
    public sealed class CargoTypeUpdatedEvent { public Pres.ID HarvesterEntityId, ResourceEntityId; public int ContentType; }
    public sealed class HarvesterCurrentNodeUpdatedEvent { public Pres.ID HarvesterEntityId, NodeEntityId; public int NodeStateType, CurrentStateType; }

    // Hosts
    public sealed class HostComponentAttachedEvent { public Entity<Sim> Entity; }
    public sealed class OccupantStateChangedEvent<T> { public Pres.ID Host, Occupant; public bool OccupiedState; public int AssignmentProfile; }

    // Inventory tiers
    public sealed class InventoryTierChangedEvent { public Pres.ID EntityID; public InventoryAttributes InventoryAttributes; public InventoryTierStatus[] TierStates; public int HighestSatisfiedTierIndex; }

    // Objectives
    public sealed class PayloadModeState { }
    public sealed class UpdateGameModeStateEvent<T> { }
    public sealed class DisableGameModeStateEvent<T> { }
    public sealed class PayloadDestroyedEvent { public Pres.ID PayloadEntityId, ModeStateEntityId; }
    public sealed class PayloadDestinationReachedEvent { public Pres.ID PayloadEntityId, ModeStateEntityId; }
    public sealed class UpdateObjectiveEvent<T> { public Pres.ID ObjectiveId, ObjectiveOwnerId; }
    public sealed class RemoveObjectiveEvent<T> { public Pres.ID ObjectiveId; }
    public sealed class ShowUIBannerEvent<T> { public Pres.ID ObjectiveId; }
    public sealed class UpdateMissionTimerEvent<T> { public Pres.ID MissionTimerId; public float Time; }
    public sealed class UpdateMissionProgressEvent<T> { public Pres.ID ObjectiveId, ObjectiveOwnerId; }
    public sealed class ShowTalkingHeadEvent { public Entity<Sim> TalkingHead; public int EffectBehaviour; public bool Letterbox; }
    public sealed class HideTalkingHeadEvent { public Entity<Sim> TalkingHead; public int EffectBehaviour; }

    public sealed class HighlightAbilityEvent<T>
    {
        public Pres.ID GameModeEntity, OwnerEntity, ObjectiveEntity;
        public int SquadAbilityId, Type, ButtonPresetId;
        public string Label, Header, Description, BodyText;
    }

    // Stores
    public sealed class TransactionAppliedEvent { public Guid? EntityGuid; public EntityBlueprint ResourceBlueprint; public int ResourceAmount; }
    public sealed class InventoryActiveCapChangedEvent { public Guid? EntityGuid; public EntityBlueprint ResourceBlueprint; public float Fraction; }
    public sealed class InventoryMinimumAmountChangedEvent { public Guid? EntityGuid; public EntityBlueprint ResourceBlueprint; public float Fraction; }
    public sealed class InventoryTransactionHandlingModeChangedEvent { public Guid? EntityGuid; public TransactionHandlingMode HandlingMode; }
    public sealed class InventoryRegistrationEvent<T> { public Entity<T> Entity; public EntityBlueprint ResourceBlueprint; public float RegisteredFraction, RuntimeFraction; }
    public sealed class SetInventoryValueEvent { public Guid InventoryOwnerGuid, ChangedObjectGuid; public EntityBlueprint ResourceBlueprint; public int ResourceValue; public float Percentage; }

    // Suspension, tags, targets
    public sealed class EntitySuspensionStateChangedEvent<T> { public Entity<T> Entity; public bool IsSuspended; }
    public sealed class ApplyTagsModificationEvent { public Entity<Sim> Target; public string[] AddTags, RemoveTags; }
    public sealed class TargetsComponentAttachedEvent { public Entity<Sim> Entity; public int MaxTargets; public bool CyclicTargetAllocation; }
    public sealed class TargetNominationChangedEvent { public Entity<Sim> Source, Target; public bool Add; }
    public sealed class CasterFaceTargetEvent<T> { public Entity<T> Caster; public bool FaceTarget; }

    // Teams, tech, tiers, stats
    public sealed class CommanderJoinedTeamEvent<T> { public Entity<T> Team, Commander; }
    public sealed class TeamCreatedEvent<T> { public Entity<T> Team; public EntityBlueprint BlueprintAttributes; }
    public sealed class TechModifiedEvent<T> { public Entity<T> Commander; }
    public sealed class TierTechUpdatedEvent { public Entity<Sim> Commander; public long[] CumulativeUnlockTimes; }
    public sealed class SlotCommandersInitializedEvent { public System.Collections.Generic.List<Entity<Sim>> SlotInitializedCommanders = new(); }

    // Heat map event types (named by type only)
    public sealed class HeatMapEscortContainerEvent { }
    public sealed class HeatMapEscortWaypointEvent { }
    public sealed class HeatMapObjectiveContainerEvent { }
    public sealed class HeatMapObjectiveDetectionEvent { }
    public sealed class HeatMapObjectiveHPEvent { }
    public sealed class HeatMapObjectiveWaypointEvent { }
    public sealed class HeatMapPlayerDetectionEvent { }
    public sealed class HeatMapPlayerKillEvent { }
}
