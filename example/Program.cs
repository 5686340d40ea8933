/*
 * Drives one Host through a scripted run and prints what it sees. Send prints a simulation event
 * and broadcasts it on SimToPresEvents. SendPres broadcasts on PresEvents, where a handler prints
 * every broadcast, including events the processors raise in response. Each section builds its
 * inputs, sends events, and reads components back from the presentation twins, with Frame calls
 * where pending presentation events must go out. The local functions after the script build
 * blueprints and heat maps, validate objects and format events for printing.
 */
using System;
using System.Linq;
using System.Reflection;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Presentation;
using Carbon.Presentation.Data;
using Carbon.Presentation.Example;
using Carbon.Presentation.Tags;
using Carbon.Simulation;
using Carbon.Simulation.Data;

// The engine's part, once: validate data, start every processor, create entities from blueprints, send simulation
// events and print what the presentation made of them.
var host = new Host();
// A new owner id on each run, distinct from Host.LocalPlayer.
var enemy = Guid.NewGuid();
// Hooked before anything is sent, so every presentation event broadcast from here on is printed,
// whoever sends it.
host.PresEvents.Broadcasting += ev => Console.WriteLine($"    pres event: {Describe(ev)}");
void Send(object ev)
{
    Console.WriteLine($"  sim event: {Describe(ev)}");
    host.SimToPresEvents.BroadcastEvent(ev);
}
// Not printed here; the Broadcasting hook prints it.
void SendPres(object ev) => host.PresEvents.BroadcastEvent(ev);

Console.WriteLine("== Validation");
// One layout set per lifetime stage, both with empty layout arrays.
var layouts = new AbilityLayoutCollectionAttributes { ButtonLayoutCollection = new ButtonLayoutKeyedCollection
{
    new ButtonLayoutsForLifetimeStage { LifetimeStage = EntityLifetimeStage.Preroll, Layouts = new AbilityButtonLayoutAttributes[0] },
    new ButtonLayoutsForLifetimeStage { LifetimeStage = EntityLifetimeStage.Alive, Layouts = new AbilityButtonLayoutAttributes[0] },
} };
Report("ability layout collection", layouts);
// Both heat maps are bound to the same player-kill event. The second pairs that event with the
// ObjectiveHP type, so the two validation results can be compared.
Report("heat map PlayerKill bound to HeatMapPlayerKillEvent", HeatMap(HeatMapViewType.HeatMapPlayerKill, typeof(HeatMapPlayerKillEvent)));
Report("heat map ObjectiveHP bound to HeatMapPlayerKillEvent", HeatMap(HeatMapViewType.HeatMapObjectiveHP, typeof(HeatMapPlayerKillEvent)));

Console.WriteLine("== Processors");
// Started before any entity is spawned, so the handlers are attached when Spawn broadcasts its
// PreInit and initialization-complete events.
host.Start(host.CreateAllProcessors());
Console.WriteLine("  started " + string.Join(", ", host.Processors.Select(p => p.Name)));

Console.WriteLine("== Entities from blueprints");
// The same instance is later sent in InventoryTierChangedEvent and used as the key into
// TieredInventories.
var supplies = new InventoryAttributes { Name = "supplies" };
// Two tiered inventories: supplies with two tiers, and power with no tiers and its simulation
// processor disabled.
var tiers = new InventoryTiersCollectionAttributes { AttributesList =
{
    new InventoryTiersAttribute { InventoryAttributes = supplies, Tiers = new[] { new InventoryTierAttribute { Name = "tier 1" }, new InventoryTierAttribute { Name = "tier 2" } } },
    new InventoryTiersAttribute { InventoryAttributes = new InventoryAttributes { Name = "power" }, DisableSimProcessor = true },
} };
// The tier tech block has a null element, so TierTechViewInitializer receives null attributes.
var commanderBlueprint = Blueprint(1, "commander", (Host.kTierTechBlock, null), (Host.kInventoryTiersBlock, tiers));
// Host has no initializer for the tag config key, so that block only sits in the blueprint.
var unitBlueprint = Blueprint(2, "harvester", (Host.kEntityModeBlock, new EntityModeAttributes { EnableManually = true }),
    (Host.kHarvesterBlock, new HarvesterAttributes()), (Constants.StandardAttribute.TagConfig, new TagConfigAttributes()));
// With no blocks, entities from this get only the components Spawn registers for every twin.
var plainBlueprint = Blueprint(3, "plain");
// The commander goes through SpawnCommander and belongs to the local player; the others belong to
// the enemy.
var commander = host.SpawnCommander(commanderBlueprint, Host.LocalPlayer);
var harvester = host.Spawn(unitBlueprint, enemy);
var scout = host.Spawn(plainBlueprint, enemy);
var node = host.Spawn(plainBlueprint, enemy);
Console.WriteLine($"  {harvester}: harvester view {harvester.GetComponent<HarvesterViewComponent>() != null}, mode view enabled {harvester.IsComponentEnabled<EntityModeViewComponent>()}");
Console.WriteLine($"  {commander}: tier unlock times [{string.Join(", ", commander.Get<TierTechMapPresComponent>().UnlockTimes)}], tier states for {string.Join(", ", commander.GetComponent<InventoryTiersStateCollectionComponent>().TieredInventories.Select(t => t.Attributes.InventoryAttributes))}");

Console.WriteLine("== Fog of war");
// The harvester goes into the commander's memory registry before any spot event, so the later
// printout concerns a remembered entity.
commander.GetComponent<FogOfWarComponent>().MemoryRegistry.Members.Add(harvester);
// The scout is spotted here and unspotted below, and its visibility and execution time are printed
// after each change.
SendPres(new SpotStateEvent { EntityId = scout.ID, SpotState = SpotState.Spotted });
Console.WriteLine($"  {scout}: transform visible {scout.Transform.IsVisible}, execution {scout.GetComponent<ExecutionTimeComponent>().ExecutionTime}");
SendPres(new SpotStateEvent { EntityId = commander.ID, SpotState = SpotState.Spotted });
SendPres(new SpotStateEvent { EntityId = harvester.ID, SpotState = SpotState.Spotted });
host.Frame(0.1f);
Console.WriteLine($"  {harvester} (remembered by the commander): view enabled {harvester.IsComponentEnabled<FogOfWarViewComponent>()}, sub-state {harvester.GetComponent<FogOfWarViewComponent>().CurrentSubState}");
SendPres(new SpotStateEvent { EntityId = scout.ID, SpotState = SpotState.Unspotted });
Console.WriteLine($"  {scout}: transform visible {scout.Transform.IsVisible}, execution {scout.GetComponent<ExecutionTimeComponent>().ExecutionTime}");
// Spectator mode is switched on and off, with a frame afterwards, so the scout's fog-of-war view
// can be compared before and after.
SendPres(ToggleSpectatorModeEvent.GetEvent(true));
Console.WriteLine($"  spectator: {scout} view enabled {scout.IsComponentEnabled<FogOfWarViewComponent>()}");
SendPres(ToggleSpectatorModeEvent.GetEvent(false));
host.Frame(0.1f);
Console.WriteLine($"  fog of war again: {scout} view enabled {scout.IsComponentEnabled<FogOfWarViewComponent>()}, {harvester} view enabled {harvester.IsComponentEnabled<FogOfWarViewComponent>()}");
Console.WriteLine($"  camera memory colours: {string.Join(", ", host.Camera.MemoryColors.Select(c => $"{c.Key}={c.Value}"))}");

Console.WriteLine("== Buffs");
// Buff type 1 at intensity 2 per buff, followed by the requests-processed event; the printout
// reads Intensities[1].
Send(new ImmediateBuffProcessedEvent { TargetId = harvester.ID, BuffType = 1, IntensityPerBuff = 2 });
Send(new BuffRequestsProcessedEvent());
Console.WriteLine($"  {harvester}: buff 1 intensity {harvester.GetComponent<BuffableComponent>().Intensities[1]}");

Console.WriteLine("== Entity modes");
var group = host.Spawn(plainBlueprint, enemy);
// The group's View mode slot holds the harvester. The transition event names only the group, and
// the harvester's mode view is printed.
group.RegisterComponent(new ViewComponent()).Entities[EntityMode.View] = harvester;
SendPres(new GroupEntityModeTransitionEvent { GroupEntityId = group.ID });
Console.WriteLine($"  {harvester}: mode view enabled {harvester.IsComponentEnabled<EntityModeViewComponent>()}");

Console.WriteLine("== Registries");
EntityRegistry simRegistry = new EntityRegistry(), presRegistry = new EntityRegistry();
// Mapped before the event is sent. The state component is read from presRegistry, not from the
// registry named in the event.
host.EntityMap.MapRegistry(simRegistry, presRegistry);
// Goes out through SendPres even though it is the Sim variant of the event.
SendPres(new EntityRegistryModifiedEvent<Sim> { OwnerRegistry = simRegistry, Operation = EntityRegistryOperation.Added, NewMemberCount = 1 });
var registryState = presRegistry.GetComponent<EntityRegistryStateComponent>();
Console.WriteLine($"  presentation registry: {registryState.Operation}, {registryState.MemberCount} member(s)");

Console.WriteLine("== Harvesters");
// The node serves as resource node and primary resource, and the scout is named as the drop-off
// entity.
Send(new ResourceNodeComponentAttachedEvent { HarvesterEntityId = harvester.ID, ResourceNodeEntityId = node.ID });
Send(new ClosestDropOffUpdatedEvent { HarvesterEntityId = harvester.ID, DropOffEntityId = scout.ID });
Send(new ResourceNodeTypeUpdatedEvent { HarvesterEntityId = harvester.ID, NodeEntityId = node.ID, PrimaryResourceEntityId = node.ID });
Send(new CargoTypeUpdatedEvent { HarvesterEntityId = harvester.ID, ResourceEntityId = node.ID, ContentType = 2 });
Send(new HarvesterCurrentNodeUpdatedEvent { HarvesterEntityId = harvester.ID, NodeEntityId = node.ID, NodeStateType = 1, CurrentStateType = 3 });

Console.WriteLine("== Hosts and occupants");
// Profile 1 maps to bone 7. The occupancy events below use assignment profile 1, and the printout
// reads the scout's parent and attach bone.
var transport = host.Spawn(Blueprint(6, "transport", (Host.kHostBlock, new HostAttributes { OccupantBoneByProfile = { [1] = 7 } })), enemy);
// The transport's descriptor lists the Sim occupant-state event as its unoccupied event type.
transport.BlueprintDescriptor.Events[EventCategory.Group2EventCategory] = new EventsListenedFor { UnOccupiedEventType = EventTypeTable.GetEventTypeFromType(typeof(OccupantStateChangedEvent<Sim>)) };
transport.RegisterComponent(new TeleportTriggerComponent());
// A weapon on the scout lets its auto fire be read while it occupies the transport and after it
// leaves.
var weapons = scout.RegisterComponent(new WeaponListComponent());
weapons.WeaponComponents.Add(new WeaponListComponent.WeaponComponent());
Send(new HostComponentAttachedEvent { Entity = host.EntityMap[transport] });
Send(new OccupantStateChangedEvent<Sim> { Host = transport.ID, Occupant = scout.ID, OccupiedState = true, AssignmentProfile = 1 });
Console.WriteLine($"  {scout}: parent {scout.Parent.Value} on bone {scout.Parent.AttachBone}, auto fire {weapons.WeaponComponents[0].AutoFire}, teleport requests {transport.GetComponent<TeleportTriggerComponent>().Requests.Count}");
Send(new OccupantStateChangedEvent<Sim> { Host = transport.ID, Occupant = scout.ID, OccupiedState = false, AssignmentProfile = 1 });
Console.WriteLine($"  {scout}: auto fire {weapons.WeaponComponents[0].AutoFire}; queued unoccupied event dispatched next frame");
host.Frame(0.1f);

Console.WriteLine("== Inventory tiers");
// Two tier states, one per supplies tier; tier index 0 is reported as the highest satisfied.
Send(new InventoryTierChangedEvent { EntityID = commander.ID, InventoryAttributes = supplies, TierStates = new[] { InventoryTierStatus.Satisfied, InventoryTierStatus.Satisfiable }, HighestSatisfiedTierIndex = 0 });
var suppliesState = commander.GetComponent<InventoryTiersStateCollectionComponent>().TieredInventories[supplies];
Console.WriteLine($"  {commander}: highest satisfied {suppliesState.HighestSatisfiedTier}, next satisfiable {suppliesState.NextSatisfiableTier}");

Console.WriteLine("== Objectives");
var objective = host.Spawn(plainBlueprint, Host.LocalPlayer);
var child = host.Spawn(plainBlueprint, Host.LocalPlayer);
var missionItem = host.Spawn(plainBlueprint, Host.LocalPlayer);
// The UI types are set after spawning, and the children are attached before the objective's update
// event is sent.
objective.BlueprintDescriptor.UIType = BlueprintDescriptor.UITypes.Objective;
missionItem.BlueprintDescriptor.UIType = BlueprintDescriptor.UITypes.MissionItem;
objective.Children.AddRange(new[] { child, missionItem });
Send(new UpdateObjectiveEvent<Sim> { ObjectiveId = objective.ID, ObjectiveOwnerId = commander.ID });
Send(new ShowUIBannerEvent<Sim> { ObjectiveId = objective.ID });
Send(new UpdateMissionTimerEvent<Sim> { MissionTimerId = objective.ID, Time = 90f });
// The talking head's simulation twin gets the commander's simulation twin as its owner.
var talkingHead = host.EntityMap[host.Spawn(plainBlueprint, Host.LocalPlayer)];
talkingHead.Owner.Value = host.EntityMap[commander];
Send(new ShowTalkingHeadEvent { TalkingHead = talkingHead, EffectBehaviour = 1, Letterbox = true });
Send(new PayloadDestroyedEvent { PayloadEntityId = child.ID, ModeStateEntityId = objective.ID });

Console.WriteLine("== Stores");
var gold = new EntityBlueprint { Id = 50, Name = "gold" };
// Capacity 10 for gold, keyed by the blueprint's Id of 50.
commander.RegisterComponent(new InventoryComponent { SimulationInventory = new SimulationInventory { Capacities = { [gold.Id] = 10 } } });
// The following events name the commander by its simulation twin's Guid.
var commanderGuid = host.EntityMap[commander].Guid;
Send(new InventoryRegistrationEvent<Sim> { Entity = host.EntityMap[commander], ResourceBlueprint = gold, RegisteredFraction = 1f, RuntimeFraction = 0.5f });
// Gold is printed after a transaction of 5, after the active cap changes to a fraction of 0.25,
// and after a set-value event of 8 at 0.8.
Send(new TransactionAppliedEvent { EntityGuid = commanderGuid, ResourceBlueprint = gold, ResourceAmount = 5 });
Console.WriteLine($"  {commander}: gold {commander.Get<InventoryComponent>().SimulationInventory[gold.Id]}");
Send(new InventoryActiveCapChangedEvent { EntityGuid = commanderGuid, ResourceBlueprint = gold, Fraction = 0.25f });
Console.WriteLine($"  {commander}: gold {commander.Get<InventoryComponent>().SimulationInventory[gold.Id]}");
var notifier = host.Spawn(plainBlueprint, Host.LocalPlayer);
Send(new SetInventoryValueEvent { InventoryOwnerGuid = commanderGuid, ChangedObjectGuid = host.EntityMap[notifier].Guid, ResourceBlueprint = gold, ResourceValue = 8, Percentage = 0.8f });
Console.WriteLine($"  {commander}: gold {commander.Get<InventoryComponent>().SimulationInventory[gold.Id]}");

Console.WriteLine("== Suspension, tags, targets");
Send(new EntitySuspensionStateChangedEvent<Sim> { Entity = host.EntityMap[harvester], IsSuspended = true });
Console.WriteLine($"  {harvester}: suspended {harvester.Get<SimSuspendedComponent>().IsSuspended}");
// TagHelper.ApplyTagModifications adds before it removes, so these lists through it give {armored,
// mechanical} minus {mechanical}, leaving armored.
Send(new ApplyTagsModificationEvent { Target = host.EntityMap[harvester], AddTags = new[] { "armored", "mechanical" }, RemoveTags = new[] { "mechanical" } });
Console.WriteLine($"  {harvester}: tags {string.Join(", ", harvester.Get<PresenceTagsComponent>().Tags)}");
// Under NominateTarget, a limit of 1 with cyclic allocation makes the second nomination replace
// the first, so [scout] becomes [node].
Send(new TargetsComponentAttachedEvent { Entity = host.EntityMap[harvester], MaxTargets = 1, CyclicTargetAllocation = true });
Send(new TargetNominationChangedEvent { Source = host.EntityMap[harvester], Target = host.EntityMap[scout], Add = true });
Send(new TargetNominationChangedEvent { Source = host.EntityMap[harvester], Target = host.EntityMap[node], Add = true });
Send(new CasterFaceTargetEvent<Sim> { Caster = host.EntityMap[harvester], FaceTarget = true });
var targets = harvester.Get<PresentationTargetsComponent>();
Console.WriteLine($"  {harvester}: targets {string.Join(", ", targets.Targets)}, facing {targets.FaceTarget}");

Console.WriteLine("== Teams, tech, tiers");
var team = host.Spawn(Blueprint(4, "team"), Host.LocalPlayer);
// The team's attributes come from a separate blueprint, so the printout shows which blueprint the
// team's signal carries.
Send(new TeamCreatedEvent<Sim> { Team = host.EntityMap[team], BlueprintAttributes = Blueprint(5, "team attributes") });
Send(new CommanderJoinedTeamEvent<Sim> { Team = host.EntityMap[team], Commander = host.EntityMap[commander] });
Console.WriteLine($"  {team}: signal attributes {team.Get<PresentationSignalComponent>().Signal.Attributes}, commander on the team {commander.Get<TeamComponent>().TeamGuid == team.Guid}");
Send(new TechModifiedEvent<Sim> { Commander = host.EntityMap[commander] });
// Cumulative unlock times for three tiers, read back from TierTechMapPresComponent.
Send(new TierTechUpdatedEvent { Commander = host.EntityMap[commander], CumulativeUnlockTimes = new long[] { 0, 0, 200_000 } });
Console.WriteLine($"  {commander}: tier unlock times [{string.Join(", ", commander.Get<TierTechMapPresComponent>().UnlockTimes)}]");

Console.WriteLine("== Shutdown");
// The count printed after Stop is what remains on both event systems once every processor has
// removed its handlers.
host.Frame(0.1f);
host.Stop();
Console.WriteLine($"  handlers left: {host.SimToPresEvents.HandlerCount + host.PresEvents.HandlerCount}");

// A repeated block key keeps the last element given.
EntityBlueprint Blueprint(int id, string name, params (string Block, EntityBlueprintElement Element)[] blocks)
{
    var blueprint = new EntityBlueprint { Id = id, Name = name };
    foreach (var (block, element) in blocks)
        blueprint.Blocks[block] = element;
    return blueprint;
}

// The event id comes from EventTypeTable for boundEvent, and the heat map goes into AttributeDb
// before validation. The printout shows whether IncreaseProvider is still set once it has been
// added.
HeatMapViewAttributes HeatMap(HeatMapViewType type, Type boundEvent)
{
    var heatMap = new HeatMapViewAttributes { HeatMapType = type, IncreaseProvider = new Reference<ValueProviderBase<int, Entity<Pres>>>() };
    heatMap.EventID.Reference = EventTypeTable.GetEventTypeFromType(boundEvent);
    host.AttributeDb.Add(heatMap);
    Console.WriteLine($"  loaded heat map {type}: increase provider {(heatMap.IncreaseProvider == null ? "none" : "set")}");
    return heatMap;
}

// Flattens the log entries of every validation result; an object with none is reported valid.
void Report(string what, object obj)
{
    var errors = host.Validation.Validate(obj).SelectMany(r => r.LogEntries).ToList();
    Console.WriteLine($"  {what}: {(errors.Count == 0 ? "valid" : "rejected: " + string.Join("; ", errors))}");
}

// Factory events print through their own ToString. Other generic names lose the arity suffix, so
// UpdateObjectiveEvent`1 over Sim prints as UpdateObjectiveEvent<Sim>. Properties declared on the
// type itself and all public instance fields are listed as name=value.
static string Describe(object ev)
{
    if (ev is PresFactoryEvent) return ev.ToString();
    Type type = ev.GetType();
    string name = type.IsGenericType ? $"{type.Name[..type.Name.IndexOf('`')]}<{string.Join(", ", type.GenericTypeArguments.Select(t => t.Name))}>" : type.Name;
    var members = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).Select(p => $"{p.Name}={Show(p.GetValue(ev))}")
        .Concat(type.GetFields(BindingFlags.Public | BindingFlags.Instance).Select(f => $"{f.Name}={Show(f.GetValue(ev))}"));
    return $"{name} {{ {string.Join(", ", members)} }}";
}

// Arrays print as their bracketed elements, and null prints as null.
static string Show(object value) => value is Array array ? $"[{string.Join(", ", array.Cast<object>())}]" : value?.ToString() ?? "null";
