/*
 * Stands up both entity worlds and the links between them, then lets a caller run presentation
 * processors and spawn entities. The constructor builds the pieces in dependency order and fills
 * two tables: service objects, and initializers keyed by blueprint block name. Start gives each
 * processor the services matching its IUse interfaces through Bind, sets it up and attaches its
 * handlers, and Frame and Stop then drive and release the same Processors list. Spawn creates a
 * simulation entity and a presentation twin with the same id, maps them and runs the initializers
 * for the blueprint's blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Presentation.Tags;
using Carbon.Rendering;
using Carbon.Simulation;

namespace Carbon.Presentation.Example
{
    /// <summary>
    /// Does the game engine's part: creates the engine pieces, the processors with their services,
    /// drives them, creates presentation twins from blueprints and runs their initializers.
    /// </summary>
    public sealed class Host
    {
        /// <summary>
        /// Keys that Spawn matches against blueprint.Blocks; a block under any other key gets no
        /// initializer.
        /// </summary>
        public const string kEntityModeBlock = "entity_mode", kHarvesterBlock = "harvester", kHostBlock = "host", kInventoryTiersBlock = "inventory_tiers", kTierTechBlock = "tier_tech";

        /// <summary>
        /// Fixed owner handed to the command scheduler; entities spawned with it belong to the
        /// local player.
        /// </summary>
        public static readonly Guid LocalPlayer = new Guid("00000000-0000-0000-0000-000000000001");

        public readonly EntitySystem<Sim> SimSystem = new EntitySystem<Sim>();
        public readonly EntitySystem<Pres> PresSystem = new EntitySystem<Pres>();
        /// <summary>
        /// Spawn records each simulation and presentation pair here, and indexing it with a
        /// presentation entity gives the counterpart that SpawnCommander adds to the scheduler's
        /// and player slots' lists.
        /// </summary>
        public readonly EntityMap<Sim, Pres> EntityMap;
        /// <summary>
        /// Every started processor attaches handlers to this and to PresEvents, but Frame
        /// dispatches pending events only on PresEvents.
        /// </summary>
        public readonly EventSystem SimToPresEvents = new EventSystem();
        public readonly EventSystem PresEvents = new EventSystem();
        public readonly CommandScheduler Scheduler;
        public readonly GameAttributes GameAttributes = new GameAttributes();
        public readonly FogOfWarCamera Camera = new FogOfWarCamera();
        public readonly AttributeDatabase AttributeDb = new AttributeDatabase();
        public readonly ValidationService Validation;
        public readonly LocalCommanderService LocalCommander;
        public readonly PlayerSlotManager PlayerSlots = new PlayerSlotManager();
        public readonly List<IPresentationProcessor> Processors = new List<IPresentationProcessor>();

        /// <summary>
        /// Bind searches these in order, and the first one that is an instance of the requested
        /// type wins.
        /// </summary>
        private readonly object[] mServices;
        private readonly Dictionary<string, Action<Entity<Pres>, EntityBlueprintElement, EntityBlueprint>> mInitializers;

        public Host()
        {
            // The scheduler needs the map and the local commander needs the scheduler, so each is
            // built after what it takes.
            EntityMap = new EntityMap<Sim, Pres>(SimSystem);
            Scheduler = new CommandScheduler(EntityMap, LocalPlayer);
            LocalCommander = new LocalCommanderService(Scheduler);
            Validation = new ValidationService(AttributeDb);
            PresentationValidation.RegisterValidators(Validation);
            EventFactoryPres.EventSystem = PresEvents;

            // The pool manager and requirement validator are created once here, so every processor
            // that asks for one is handed the same object.
            mServices = new object[] { PresSystem, new PoolManager(), EntityMap, Scheduler, SimToPresEvents, LocalCommander, PlayerSlots, new RequirementValidator<Pres>() };
            Bind(LocalCommander, true);

            // Each entry receives the twin, the block's element and the whole blueprint. The host
            // entry casts the element to IHostAttributes, so a host block whose element does not
            // implement it throws InvalidCastException inside Spawn.
            mInitializers = new Dictionary<string, Action<Entity<Pres>, EntityBlueprintElement, EntityBlueprint>>
            {
                [kEntityModeBlock] = (entity, attributes, blueprint) =>
                {
                    // A pooled EntityModeViewComponent is registered before the entity is handed
                    // to the initializer.
                    entity.RegisterComponent(EntityModeViewComponent.Reserve());
                    EntityModeViewInitializer.Initializer(entity, attributes, blueprint);
                },
                [kHarvesterBlock] = HarvesterViewInitializer.Initializer,
                [kHostBlock] = (entity, attributes, blueprint) => entity.RegisterComponent(HostViewComponent.Reserve((IHostAttributes)attributes)),
                [kInventoryTiersBlock] = InventoryTiersStateCollectionInitializer.Initialize,
                [kTierTechBlock] = TierTechViewInitializer.Initializer,
            };
            InventoryTiersStateCollectionComponent.InitializeComponentID(PresSystem);
        }

        /// <summary>Every processor of the presentation layer, with its real constructor.</summary>
        public IPresentationProcessor[] CreateAllProcessors() => new IPresentationProcessor[]
        {
            new AnchorGridViewProcessor(),
            new BuffableViewProcessor(PresEvents, EntityMap),
            new EntityModeViewProcessor(EntityMap),
            new EntityRegistryStateProcessor(PresEvents, EntityMap),
            new FogOfWarViewProcessor(EntityMap, PresEvents, Scheduler, GameAttributes, Camera),
            new HarvestViewProcessor(EntityMap),
            new HostViewProcessor(EntityMap, PresEvents),
            new InventoryTiersStateProcessor(EntityMap),
            new MatchViewProcessor(),
            new ObjectiveStateProcessor(),
            new StoreViewProcessor(EntityMap, PresEvents),
            new SuspensionStateProcessor(PresEvents, EntityMap),
            new TagsProcessor(EntityMap),
            new TargetNominationStateProcessor(),
            new TeamStateProcessor(EntityMap),
            new TechTreeViewProcessor(EntityMap, PresEvents),
            new TierTechViewProcessor(EntityMap, PresEvents),
        };

        /// <summary>
        /// For each processor, services are bound before SetUp runs and handlers are attached after
        /// it. The cast throws InvalidCastException for a processor without ISetUp. Processors are
        /// kept in the order given, which is the order Frame runs them.
        /// </summary>
        public void Start(params IPresentationProcessor[] processors)
        {
            foreach (var processor in processors)
            {
                Bind(processor, true);
                ((ISetUp)processor).SetUp();
                processor.AttachHandlers(SimToPresEvents, PresEvents);
                Processors.Add(processor);
            }
        }

        /// <summary>
        /// Pending presentation events go out first, then each processor runs in start order over
        /// the whole PresSystem with the frame's delta time.
        /// </summary>
        public void Frame(float deltaTime)
        {
            PresEvents.DispatchPendingEvents();
            foreach (var processor in Processors)
                processor.Process(PresSystem, 1f, deltaTime);
        }

        /// <summary>
        /// Undoes Start's steps in reverse for each processor. Clearing the list means a later
        /// Frame runs nothing until Start is called again.
        /// </summary>
        public void Stop()
        {
            foreach (var processor in Processors)
            {
                processor.RemoveHandlers(SimToPresEvents, PresEvents);
                ((ISetUp)processor).TearDown();
                Bind(processor, false);
            }
            Processors.Clear();
        }

        /// <summary>
        /// Creates a simulation entity and its presentation twin from a blueprint, gives the twin the
        /// engine's components, runs the blueprint's initializers and broadcasts its lifetime stage.
        /// </summary>
        public Entity<Pres> Spawn(EntityBlueprint blueprint, Guid owner)
        {
            // The twin takes the simulation entity's ID, so both worlds share one id, and owner
            // and blueprint are set on both before they are mapped.
            Entity<Sim> simEntity = SimSystem.CreateEntity();
            Entity<Pres> presEntity = PresSystem.CreateEntity(simEntity.ID);
            simEntity.AssignedOwner = presEntity.AssignedOwner = owner;
            simEntity.Blueprint = presEntity.Blueprint = blueprint;
            EntityMap.Map(simEntity, presEntity);

            // One PresentationSignal object is registered on its own and also wrapped in
            // PresentationSignalComponent; it carries the blueprint as its Attributes.
            var signal = presEntity.RegisterComponent(new PresentationSignal());
            signal.SetAttachment(blueprint);
            presEntity.RegisterComponent(new PresentationSignalComponent { Signal = signal });
            // Every twin gets these whatever its blueprint holds, so tags, suspension, team and
            // execution time can be read on a plain entity too.
            presEntity.RegisterComponent(new PresenceTagsComponent());
            presEntity.RegisterComponent(new SimSuspendedComponent());
            presEntity.RegisterComponent(new TeamComponent());
            presEntity.RegisterComponent(new ExecutionTimeComponent());

            // Blocks run in the blueprint's enumeration order, and a block with no initializer is
            // skipped without error.
            foreach (var block in blueprint.Blocks)
            {
                if (mInitializers.TryGetValue(block.Key, out var initializer))
                    initializer(presEntity, block.Value, blueprint);
            }

            // PreInit is broadcast after the initializers, and FogOfWarComponent is registered
            // after that broadcast, so its Graphics takes whatever FogOfWarViewComponent is
            // present by then; initialization-complete comes last.
            PresEvents.BroadcastEvent(new EntityLifetimeStageEvent<Pres> { EntityId = presEntity.ID, Stage = EntityLifetimeStage.PreInit });
            presEntity.RegisterComponent(new FogOfWarComponent { Graphics = presEntity.GetComponent<FogOfWarViewComponent>() });
            PresEvents.BroadcastEvent(new EntityInitializationCompleteEvent<Pres> { EntityId = presEntity.ID });
            return presEntity;
        }

        /// <summary>Makes a spawned entity a commander: it spots, and the scheduler and player slots know it.</summary>
        public Entity<Pres> SpawnCommander(EntityBlueprint blueprint, Guid owner)
        {
            // Spawned first so the map holds the pair. Both lists get the simulation twin before
            // the scheduler tries to obtain a commander entity.
            Entity<Pres> commander = Spawn(blueprint, owner);
            commander.RegisterComponent(new CircleOfInfluenceComponent { CircleType = CircleType.Spotter });
            Scheduler.SimEventBroadcaster.CommanderEntities.Add(EntityMap[commander]);
            PlayerSlots.ControlEntities.Add(EntityMap[commander]);
            Scheduler.PresTryObtainCommanderEntity();
            return commander;
        }

        /// <summary>Hands each IUse service the processor (or service) declares to it, or takes it back.</summary>
        public void Bind(object target, bool bind)
        {
            // Keeps the constructed IUse<T> interfaces of the target's runtime type. For each one,
            // the first service that is a T goes to that interface's Bind or Unbind by reflection,
            // and an interface with no matching service is skipped. A processor implementing
            // IUse<PoolManager> and IUse<CommandScheduler> therefore gets two calls.
            foreach (Type use in target.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IUse<>)))
            {
                object service = mServices.FirstOrDefault(s => use.GenericTypeArguments[0].IsInstanceOfType(s));
                if (service != null)
                    use.GetMethod(bind ? nameof(IUse<object>.Bind) : nameof(IUse<object>.Unbind)).Invoke(target, new[] { service });
            }
        }
    }
}
