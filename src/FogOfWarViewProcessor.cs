/*
 * Decides which presentation entities the local player sees under fog of war. Each entity gets a
 * FogOfWarViewComponent at PreInit, left disabled outside spectator mode. Spot-state events update
 * that component, the entity's transform visibility and its execution time. Each Process call
 * walks the local commander's memory registry, recomputes each entity's substate and broadcasts
 * visibility, show and hide events when it changes. In spectator mode every view component is
 * enabled and the per-frame pass is skipped. Leaving spectator mode re-obtains the commander,
 * broadcasts a possession event and disables all views.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Debugging;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class FogOfWarViewProcessor : PresentationProcessorBase
    {
        /// <summary>
        /// The three delegates are built once here. The ForEach calls in Process and in the
        /// spectator passes then reuse them instead of converting a method group on every call.
        /// </summary>
        private readonly Action<Entity<Pres>, Entity<Pres>> mShowOrHideEntityDelegate;
        private readonly Action<Entity<Pres>> mEnableSpectatorModeForEntityDelegate;
        private readonly Action<Entity<Pres>> mDisableSpectatorModeForEntityDelegate;
        private readonly EntityMap<Sim, Pres> mEntityMapper;
        private readonly IEventBroadcaster mPresentationEventSystem;
        private readonly ICommandScheduler mCommandScheduler;
        private readonly GameAttributes mGameAttributes;
        private readonly IFogOfWarCamera mFowCamera;

        /// <summary>
        /// Starts from the game attributes in SetUp and follows ToggleSpectatorModeEvent
        /// afterwards.
        /// </summary>
        private bool mSpectatorMode;
        /// <summary>
        /// Records whether Process has already run the enabling pass for the current spectator
        /// period.
        /// </summary>
        private bool mSpectatorEventsDispatched;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FogOfWarViewProcessor([NotNull] EntityMap<Sim, Pres> entityMapper,
                                     [NotNull] IEventBroadcaster presentationEventSystem,
                                     [NotNull] ICommandScheduler commandScheduler,
                                     [NotNull] GameAttributes gameAttributes,
                                     [NotNull] IFogOfWarCamera fowCamera)
        {
            mShowOrHideEntityDelegate = ShowOrHideEntity;
            mEnableSpectatorModeForEntityDelegate = EnableSpectatorModeForEntity;
            mDisableSpectatorModeForEntityDelegate = DisableSpectatorModeForEntity;
            mEntityMapper = entityMapper;
            mPresentationEventSystem = presentationEventSystem;
            mCommandScheduler = commandScheduler;
            mGameAttributes = gameAttributes;
            mFowCamera = fowCamera;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            presEventSystem.RegisterReceiver<FogOfWarComponentAttachedEvent>(OnFogOfWarComponentAttachedEvent);
            presEventSystem.RegisterReceiver<EntityIsMemorableEvent>(OnEntityIsMemorableEvent);
            presEventSystem.RegisterReceiver<SpotStateEvent>(OnSpotStateEvent);
            presEventSystem.RegisterReceiver<CommanderEntityPossessionEvent>(CommanderEntityPossessionEventHandler);
            presEventSystem.RegisterReceiver<EntityLifetimeStageEvent<Pres>>(EntityLifetimeStageEventHandler);
            presEventSystem.RegisterReceiver<EntityInitializationCompleteEvent<Pres>>(PresEntityInitializationCompleteEventHandler);
            presEventSystem.RegisterReceiver<ToggleSpectatorModeEvent>(ToggleSpectatorModeEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            presEventSystem.RemoveReceiver<FogOfWarComponentAttachedEvent>(OnFogOfWarComponentAttachedEvent);
            presEventSystem.RemoveReceiver<EntityIsMemorableEvent>(OnEntityIsMemorableEvent);
            presEventSystem.RemoveReceiver<SpotStateEvent>(OnSpotStateEvent);
            presEventSystem.RemoveReceiver<CommanderEntityPossessionEvent>(CommanderEntityPossessionEventHandler);
            presEventSystem.RemoveReceiver<EntityLifetimeStageEvent<Pres>>(EntityLifetimeStageEventHandler);
            presEventSystem.RemoveReceiver<EntityInitializationCompleteEvent<Pres>>(PresEntityInitializationCompleteEventHandler);
            presEventSystem.RemoveReceiver<ToggleSpectatorModeEvent>(ToggleSpectatorModeEventHandler);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
            // Clearing the dispatched flag means a game that starts in spectator mode gets its
            // enabling pass from the first Process call.
            mSpectatorMode = mGameAttributes.StartInSpectatorMode;
            mSpectatorEventsDispatched = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Process(EntitySystem<Pres> entitySystem, float subframeInterpolant, float deltaTime)
        {
            // In spectator mode the enabling pass runs once, on the first Process after the flag
            // was cleared, and every call returns before the commander pass.
            if (mSpectatorMode)
            {
                if (mSpectatorEventsDispatched == false)
                {
                    BroadcastSpectatorModeChanges();
                    mSpectatorEventsDispatched = true;
                }

                return;
            }

            // Without a commander for this device there is no registry to walk, so nothing is
            // shown or hidden this frame.
            Entity<Pres> commander = mCommandScheduler.GetCommanderEntityForThisDevice();
            
            if (commander == null)
            {
                return;
            }

            FogOfWarComponent commanderFOWComponent = commander.GetComponent<FogOfWarComponent>();
            CircleOfInfluenceComponent commanderSpotterComponent = commander.GetComponent<CircleOfInfluenceComponent>();

            // Both components are only asserted; the lines below read them without another null
            // check.
            Debugger.AssertTrue(commanderFOWComponent != null && commanderSpotterComponent != null, $"{nameof(FogOfWarComponent)} not found on Commander.");

            EntityRegistry commanderSpottedEntities;

            // Each CircleType, whether Spotter, Invalid or any other value, selects the
            // commander's memory registry.
            switch (commanderSpotterComponent.CircleType)
            {
                case CircleType.Spotter:
                case CircleType.Invalid:
                default:
                    commanderSpottedEntities = commanderFOWComponent.MemoryRegistry;
                    break;
            }

            // The registry hands the commander along with each entity; each entity is shown or
            // hidden by its own spot state.
            commanderSpottedEntities.ForEach(mShowOrHideEntityDelegate, commander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ToggleSpectatorModeEventHandler(ToggleSpectatorModeEvent ev)
        {
            mSpectatorMode = ev.SpectatorModeEnabled;
            // The flag is cleared in both directions. When enabling, the immediate pass below
            // leaves it false, so the next Process runs the enabling pass once more and then sets
            // it.
            mSpectatorEventsDispatched = false;

            if (mSpectatorMode == true)
            {
                BroadcastSpectatorModeChanges();
            }
            else
            {
                // The current commander is read before PresTryObtainCommanderEntity, so the
                // possession event can carry both the old and the new commander ids.
                Entity<Pres> oldCommander = mCommandScheduler.GetCommanderEntityForThisDevice();

                mCommandScheduler.PresTryObtainCommanderEntity();

                CommanderEntityPossessionEvent possessionEvent = CommanderEntityPossessionEvent.GetEvent(mCommandScheduler.LocalPlayerGuid, oldCommander.Id, mCommandScheduler.LocalPlayerCommanderEntity.Id);
                mPresentationEventSystem.BroadcastEvent(possessionEvent);

                // Views enabled for spectating are disabled again; the next pass re-enables those
                // in sight.
                mEntityMapper.ForEach(mDisableSpectatorModeForEntityDelegate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Pres> ev)
        {
            // Only the PreInit stage adds the component, so each entity gets its view component
            // when it is first set up.
            if (ev.Stage != EntityLifetimeStage.PreInit)
            {
                return;
            }

            Entity<Pres> entity = mEntityMapper[ev.EntityId];

            FogOfWarViewComponent viewComp = FogOfWarViewComponent.ReserveAndInitialize();
            entity.RegisterComponent(viewComp);

            // Outside spectator mode the view starts disabled. ShowOrHideEntity or a spectator
            // pass enables it later.
            if (mSpectatorMode == false)
            {
                entity.DisableComponent<FogOfWarViewComponent>();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PresEntityInitializationCompleteEventHandler(EntityInitializationCompleteEvent<Pres> ev)
        {
            Entity<Pres> presEntity = mEntityMapper[ev.EntityId];
            // This handler and OnFogOfWarComponentAttachedEvent run the same linking step. That
            // step does nothing until the entity is configured and has both fog-of-war components,
            // so whichever event arrives once those hold does the linking.
            ProcessInitializationCompleteForPresEntity(presEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnFogOfWarComponentAttachedEvent(FogOfWarComponentAttachedEvent ev)
        {
            Entity<Pres> presEntity = mEntityMapper[ev.EntityId];
            ProcessInitializationCompleteForPresEntity(presEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityIsMemorableEvent(EntityIsMemorableEvent ev)
        {
            Entity<Pres> entityToSet = mEntityMapper[ev.EntityId];

            if (entityToSet == null)
            {
                return;
            }

            // In spectator mode the memorable flag is not recorded; the entity's view component
            // stays enabled instead, as every view does for a spectator.
            if (mSpectatorMode == true)
            {
                entityToSet.EnableComponent<FogOfWarViewComponent>();
                return;
            }

            FogOfWarViewComponent entityToSetComponent = entityToSet.GetComponent<FogOfWarViewComponent>();

            if (entityToSetComponent == null)
            {
                return;
            }

            // Outside spectator mode only the flag is stored; visibility is not recomputed here.
            entityToSetComponent.SetMemorable(ev.Memorable);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnSpotStateEvent(SpotStateEvent ev)
        {
            Entity<Pres> entityToSet = mEntityMapper[ev.EntityId];

            if (entityToSet == null)
            {
                return;
            }

            SpotState prevSpotState = SpotState.Unspotted;

            FogOfWarViewComponent entityToSetComponent = entityToSet.GetComponent<FogOfWarViewComponent>();

            if (entityToSetComponent == null)
            {
                return;
            }

            // The old spot state is captured before it is overwritten, so UpdateEntityVisibility
            // can compare it with the new one.
            prevSpotState = entityToSetComponent.SpotState;
            entityToSetComponent.SetSpotState(ev.SpotState);

            UpdateEntityVisibility(entityToSet, prevSpotState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderEntityPossessionEventHandler(CommanderEntityPossessionEvent ev)
        {
            // Possession changes are ignored while spectating and for any player other than the
            // local one.
            if (mSpectatorMode == true || ev.Owner != mCommandScheduler.LocalPlayerGuid)
            {
                return;
            }

            Entity<Pres> oldCommander = mEntityMapper[ev.OldCommander];
            Entity<Pres> newCommander = mEntityMapper[ev.NewCommander];

            Debugger.AssertNotNull(newCommander, $"{nameof(newCommander)} is null.");

            FogOfWarComponent newCommanderFOWSimComponent = newCommander.GetComponent<FogOfWarComponent>();
            // The new commander's view component is reached through its simulation fog-of-war
            // component; the old commander's is read directly from the entity.
            FogOfWarViewComponent newCommanderFOWViewComponent = newCommanderFOWSimComponent.Graphics;
            FogOfWarViewComponent oldCommanderFOWViewComponent = oldCommander.GetComponent<FogOfWarViewComponent>();

            Debugger.AssertNotNull(newCommanderFOWViewComponent, $"{nameof(newCommanderFOWViewComponent)} is null.");
            Debugger.AssertNotNull(oldCommanderFOWViewComponent, $"{nameof(oldCommanderFOWViewComponent)} is null.");

            // The camera first gets both commanders' spot states as default memory colors, then
            // gets the old commander's state as changed.
            mFowCamera.SetMemoryColorDefault(newCommanderFOWViewComponent.SpotState);
            mFowCamera.SetMemoryColorDefault(oldCommanderFOWViewComponent.SpotState);
            mFowCamera.SetMemoryColorChanged(oldCommanderFOWViewComponent.SpotState);

            SpottedSubState prevSubState = newCommanderFOWViewComponent.CurrentSubState;
            // SetConfigurationAsPlayer returns the substate to compare with the new commander's
            // stored one. Only a difference triggers a visibility update, with the commander's
            // current spot state passed as the previous one.
            SpottedSubState newSubState = mFowCamera.SetConfigurationAsPlayer();

            if (newSubState != prevSubState)
            {
                UpdateEntityVisibility(newCommander, newCommanderFOWViewComponent.SpotState);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowOrHideEntity(Entity<Pres> presEntity, Entity<Pres> commanderForSpotStateReference)
        {
            // Entities not yet configured are left as they are until a later pass.
            if (presEntity.IsConfigured == false)
            {
                return;
            }

            if (mSpectatorMode == true)
            {
                presEntity.EnableComponent<FogOfWarViewComponent>();
                return;
            }

            // Entities owned by the local player have their fog-of-war view component disabled and
            // skip the substate work; only entities with other owners go through it.
            bool enableFowView = presEntity.AssignedOwner != mCommandScheduler.LocalPlayerGuid;

            if (enableFowView == false)
            {
                presEntity.DisableComponent<FogOfWarViewComponent>();
                return;
            }

            FogOfWarViewComponent fowViewComponent = presEntity.GetComponent<FogOfWarViewComponent>();

            Debugger.AssertNotNull(fowViewComponent, $"{nameof(fowViewComponent)} is null.");

            // The spot state is the entity's own, as its last SpotStateEvent set it.
            SpotState spotState = fowViewComponent.SpotState;
            fowViewComponent.SetSpotState(spotState); // This allows us to save the state used to determine if this view is visible.

            // Example: Spotted and not in stealth gives ShowView | ShowBuffs. If the stored
            // substate is None, that is a change, so the view is enabled, execution time goes to
            // full power and a ShowViewEvent is sent.
            SpottedSubState newSubState = DetermineSubState(spotState, fowViewComponent.EntityIsInStealthMode);

            bool visibilityChanged = fowViewComponent.CurrentSubState != newSubState;
                        
            // An unchanged substate broadcasts nothing and touches no component.
            if (visibilityChanged)
            {
                bool enableFowViewComponent = newSubState.HasFlag(SpottedSubState.ShowView);

                // A change to None does not disable the view component here; it only disables
                // execution time and sends HideViewEvent.
                if (enableFowViewComponent == true)
                {
                    presEntity.EnableComponent<FogOfWarViewComponent>();
                }

                // From and To spot states are both the entity's current state, so listeners should
                // rely on the substates for the transition.
                mPresentationEventSystem.BroadcastEvent(ViewVisibilityUpdatedEvent.GetEvent(presEntity, spotState, spotState, fowViewComponent.CurrentSubState, newSubState));
                // The visibility event above was built before this assignment, so its
                // from-substate is the old value.
                fowViewComponent.CurrentSubState = newSubState;

                ExecutionTimeComponent execComp = presEntity.GetComponent<ExecutionTimeComponent>();

                if (execComp != null)
                {
                    // None disables execution time; any substate with ShowView, whatever its buff
                    // flags, sets it back to full power.
                    if (newSubState == SpottedSubState.None)
                    {
                        execComp.SetExecutionTime(ExecutionTime.Disabled);
                    }
                    else if (enableFowViewComponent == true)
                    {
                        execComp.SetExecutionTime(ExecutionTime.FullPower);
                    }
                }

                // A substate with ShowView raises ShowViewEvent; None raises HideViewEvent.
                if (enableFowViewComponent == true)
                {
                    mPresentationEventSystem.BroadcastEvent(ShowViewEvent.GetEvent(presEntity, spotState, newSubState));
                }
                else
                {
                    mPresentationEventSystem.BroadcastEvent(HideViewEvent.GetEvent(presEntity));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateEntityVisibility(Entity<Pres> presEntity, SpotState prevSpotState)
        {
            // Entities without a view component are skipped.
            FogOfWarViewComponent fowComponent = presEntity.GetComponent<FogOfWarViewComponent>();

            if (fowComponent == null)
            {
                return;
            }

            // The component already holds the new spot state, so it serves as the to-state against
            // the previous one passed in.
            UpdateSpottedSubState(presEntity, fowComponent, prevSpotState, fowComponent.SpotState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSpottedSubState(Entity<Pres> presEntity, FogOfWarViewComponent fowView, SpotState prevSpotState, SpotState spotState)
        {
            SpottedSubState prevSubState = fowView.CurrentSubState;
            // The substate sent as the event's from-value is derived from the previous spot state
            // and the stealth flag, not read from the component.
            SpottedSubState subState = DetermineSubState(prevSpotState, fowView.EntityIsInStealthMode);

            // Here Revealed counts as not visible, like Unspotted. A move into either of them sets
            // None; otherwise a move out of either sets ShowView; Spotted to Spotted keeps the
            // stored substate.
            bool changedToNotVisible = spotState == SpotState.Unspotted || spotState == SpotState.Revealed;
            bool changedToVisible = prevSpotState == SpotState.Unspotted || prevSpotState == SpotState.Revealed;

            if (changedToNotVisible) // Not visible to Entity this Frame
            {
                fowView.CurrentSubState = SpottedSubState.None;
            }
            else if (changedToVisible) // Visible to Entity this Frame
            {
                fowView.CurrentSubState = SpottedSubState.ShowView;
            }

            mPresentationEventSystem.BroadcastEvent(ViewVisibilityUpdatedEvent.GetEvent(presEntity, prevSpotState, spotState, subState, fowView.CurrentSubState));

            // Substates carrying buff flags, such as ShowView | ShowBuffs left by
            // ShowOrHideEntity, end here after the event, leaving the transform and execution time
            // alone.
            if (fowView.CurrentSubState != SpottedSubState.None && fowView.CurrentSubState != SpottedSubState.ShowView)
            {
                return;
            }

            // Example: Unspotted to Spotted gives ShowView, a visible transform and full-power
            // execution. Spotted to Revealed gives None, a hidden transform and disabled
            // execution. With neither change flag set, visibility is reapplied but execution time
            // is not touched.
            fowView.EntityTransform.IsVisible = fowView.CurrentSubState == SpottedSubState.ShowView;

            ExecutionTimeComponent execComp = presEntity.GetComponent<ExecutionTimeComponent>();

            if (execComp != null && changedToNotVisible == true)
            {
                execComp.SetExecutionTime(ExecutionTime.Disabled);
            }
            else if (execComp != null && changedToVisible == true)
            {
                execComp.SetExecutionTime(ExecutionTime.FullPower);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SpottedSubState DetermineSubState(SpotState spotState, bool inStealthMode)
        {
            // Spotted shows the view with buffs unless the entity is in stealth, and Revealed
            // always hides buffs. Unspotted and any other value give None, so None is the only
            // result without ShowView.
            switch (spotState)
            {
                case SpotState.Spotted:
                    if (inStealthMode == true)
                    {
                        return SpottedSubState.ShowView | SpottedSubState.HideBuffs;
                    }
                    else
                    {
                        return SpottedSubState.ShowView | SpottedSubState.ShowBuffs;
                    }
                case SpotState.Revealed:
                    return SpottedSubState.ShowView | SpottedSubState.HideBuffs;
                case SpotState.Unspotted:
                default:
                    return SpottedSubState.None;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BroadcastSpectatorModeChanges()
        {
            // The commander is obtained before the enabling pass; every entity in the map then
            // gets its view component enabled.
            mCommandScheduler.PresTryObtainCommanderEntity();
            mEntityMapper.ForEach(mEnableSpectatorModeForEntityDelegate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DisableSpectatorModeForEntity(Entity<Pres> entity)
        {
            if (entity == null)
            {
                return;
            }

            entity.DisableComponent<FogOfWarViewComponent>();

            // The stored substate no longer matches the disabled view, so it is cleared.
            FogOfWarViewComponent fowViewComponent = entity.GetComponent<FogOfWarViewComponent>();

            if (fowViewComponent != null)
            {
                fowViewComponent.CurrentSubState = SpottedSubState.None;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnableSpectatorModeForEntity(Entity<Pres> entity)
        {
            if (entity == null)
            {
                return;
            }

            entity.EnableComponent<FogOfWarViewComponent>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessInitializationCompleteForPresEntity(Entity<Pres> presEntity)
        {
            // The step needs a configured entity whose simulation fog-of-war component has its
            // Graphics view component set. If any of these is missing, it returns with nothing
            // linked.
            if (presEntity.IsConfigured == false)
            {
                return;
            }

            FogOfWarComponent simFOWComponent = presEntity.GetComponent<FogOfWarComponent>();

            if (simFOWComponent == null)
            {
                return;
            }

            FogOfWarViewComponent commanderFOWComponent = simFOWComponent.Graphics;

            if (commanderFOWComponent == null)
            {
                return;
            }

            // Linking the transform lets UpdateSpottedSubState set IsVisible on it; the camera
            // then gets the entity's spot state as a default memory color.
            commanderFOWComponent.EntityTransform = presEntity.GetComponent<TransformComponent>();
            mFowCamera.SetMemoryColorDefault(commanderFOWComponent.SpotState);
        }
    }
}
