/*
 * Turns objective, payload, mission and talking-head events from the simulation into presentation
 * events. Services arrive through IUse Bind calls and are cleared by Unbind, so handlers that use
 * the entity map or the local commander need those bound while events arrive. AttachHandlers
 * subscribes twelve handlers on the sim-to-presentation receiver, and RemoveHandlers removes the
 * same twelve. Most handlers map simulation IDs through the entity map and call an
 * EventFactoryPres method. Mission progress is walked recursively down an objective's children, so
 * every child gets its update with the right parent ID before the objective's own progress event.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    /// <summary>
    /// Each IUse interface adds a Bind and Unbind pair that sets or clears one of the private
    /// fields.
    /// </summary>
    public sealed class ObjectiveStateProcessor : PresentationProcessorBase,
        IUse<ICommandScheduler>,
        IUse<EntityMap<Sim, Pres>>,
        IUse<IEventSystem>,
        IUse<LocalCommanderService>
    {
        #region Public Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(
            IEventReceiver simToPresEventSystem,
            IEventReceiver presEventSystem)
        {
            // Listeners go only on the sim-to-presentation receiver; presEventSystem is not used.
            simToPresEventSystem.AddListener<UpdateGameModeStateEvent<PayloadModeState>>(OnUpdatePayloadEvent);
            simToPresEventSystem.AddListener<DisableGameModeStateEvent<PayloadModeState>>(OnDisableUpdatePayloadEvent);
            simToPresEventSystem.AddListener<PayloadDestroyedEvent>(OnPayloadDestroyedEvent);
            simToPresEventSystem.AddListener<PayloadDestinationReachedEvent>(OnPayloadDestiationReachedEvent);
            simToPresEventSystem.AddListener<UpdateObjectiveEvent<Sim>>(OnUpdateObjectiveEvent);
            simToPresEventSystem.AddListener<RemoveObjectiveEvent<Sim>>(OnRemoveObjectiveEvent);
            simToPresEventSystem.AddListener<ShowUIBannerEvent<Sim>>(OnShowObjectiveBannerEvent);
            simToPresEventSystem.AddListener<UpdateMissionTimerEvent<Sim>>(OnUpdateMissionTimer);
            simToPresEventSystem.AddListener<UpdateMissionProgressEvent<Sim>>(OnUpdateMissionProgress);
            simToPresEventSystem.AddListener<ShowTalkingHeadEvent>(OnShowTalkingHeadEvent);
            simToPresEventSystem.AddListener<HideTalkingHeadEvent>(OnHideTalkingHeadEvent);
            simToPresEventSystem.AddListener<HighlightAbilityEvent<Sim>>(OnHighlightAbilityEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(
            IEventReceiver simToPresEventSystem,
            IEventReceiver presEventSystem)
        {
            // Must match AttachHandlers one for one, with the same handler methods.
            simToPresEventSystem.RemoveListener<UpdateGameModeStateEvent<PayloadModeState>>(OnUpdatePayloadEvent);
            simToPresEventSystem.RemoveListener<DisableGameModeStateEvent<PayloadModeState>>(OnDisableUpdatePayloadEvent);
            simToPresEventSystem.RemoveListener<PayloadDestroyedEvent>(OnPayloadDestroyedEvent);
            simToPresEventSystem.RemoveListener<PayloadDestinationReachedEvent>(OnPayloadDestiationReachedEvent);
            simToPresEventSystem.RemoveListener<UpdateObjectiveEvent<Sim>>(OnUpdateObjectiveEvent);
            simToPresEventSystem.RemoveListener<RemoveObjectiveEvent<Sim>>(OnRemoveObjectiveEvent);
            simToPresEventSystem.RemoveListener<ShowUIBannerEvent<Sim>>(OnShowObjectiveBannerEvent);
            simToPresEventSystem.RemoveListener<UpdateMissionTimerEvent<Sim>>(OnUpdateMissionTimer);
            simToPresEventSystem.RemoveListener<UpdateMissionProgressEvent<Sim>>(OnUpdateMissionProgress);
            simToPresEventSystem.RemoveListener<ShowTalkingHeadEvent>(OnShowTalkingHeadEvent);
            simToPresEventSystem.RemoveListener<HideTalkingHeadEvent>(OnHideTalkingHeadEvent);
            simToPresEventSystem.RemoveListener<HighlightAbilityEvent<Sim>>(OnHighlightAbilityEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
            // do nothing
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            // do nothing
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUpdatePayloadEvent(UpdateGameModeStateEvent<PayloadModeState> state)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDisableUpdatePayloadEvent(DisableGameModeStateEvent<PayloadModeState> state)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPayloadDestroyedEvent(PayloadDestroyedEvent ev)
        {
            // Only the payload is mapped; ModeStateEntityId is forwarded as received.
            var preseEntity = mEntityMap[ev.PayloadEntityId];
            EventFactoryPres.CreatePayloadDestroyedEvent(preseEntity.ID, ev.ModeStateEntityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPayloadDestiationReachedEvent(PayloadDestinationReachedEvent ev)
        {
            var preseEntity = mEntityMap[ev.PayloadEntityId];
            EventFactoryPres.CreatePayloadDestinationReachedEvent(preseEntity.ID, ev.ModeStateEntityId);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUpdateObjectiveEvent(UpdateObjectiveEvent<Sim> ev)
        {
            // Mission items are left alone here; every other UI type starts the progress walk,
            // with the event's owner ID as the fallback owner.
            var objective = mEntityMap[ev.ObjectiveId];

            if (objective.BlueprintDescriptor.UIType == BlueprintDescriptor.UITypes.MissionItem)
            {
                //mission item
            }
            else
            {
                //objective
                OnUpdateMissionProgress(objective, ev.ObjectiveOwnerId);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRemoveObjectiveEvent(RemoveObjectiveEvent<Sim> ev)
        {
            EventFactoryPres.CreateRemoveObjectiveEvent(mEntityMap[ev.ObjectiveId]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnShowObjectiveBannerEvent(ShowUIBannerEvent<Sim> ev)
        {
            EventFactoryPres.CreateShowUIBannerEvent(mEntityMap[ev.ObjectiveId]);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUpdateMissionTimer(UpdateMissionTimerEvent<Sim> ev)
        {
            var missionTimer = mEntityMap[ev.MissionTimerId];
            // The time is forwarded unchanged together with the mapped timer entity.
            EventFactoryPres.CreateUpdateMissionTimerEvent(missionTimer, ev.Time);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnUpdateMissionProgress(UpdateMissionProgressEvent<Sim> ev)
        {
            var objective = mEntityMap[ev.ObjectiveId];
            OnUpdateMissionProgress(objective, ev.ObjectiveOwnerId);
        }

        /// <summary>
        /// For MissionItem and PossionObjective the parent ID given to child updates is the owner's
        /// ID, taken from the objective's Owner if set and otherwise from the supplied owner ID.
        /// For other types it is the objective's own ID. The objective's progress event is raised
        /// last.
        /// </summary>
        private void OnUpdateMissionProgress(Entity<Pres> objective, Pres.ID objectiveOwnerId)
        {
            Pres.ID parentID;

            if ((objective.BlueprintDescriptor.UIType == BlueprintDescriptor.UITypes.MissionItem) ||
                (objective.BlueprintDescriptor.UIType == BlueprintDescriptor.UITypes.PossionObjective))
            {
                // With no Owner set, the owner ID passed in by the caller decides the parent.
                if (objective.Owner.Value == null)
                {
                    parentID = mEntityMap[objectiveOwnerId].ID;
                }
                else
                {
                    parentID = mEntityMap[objective.Owner.Value.ID].ID;
                }
            }
            else
            {
                parentID = objective.ID;
            }

            var objChildren = objective.Children;
            var numChildren = objChildren.Count;
            // For example, with children [MissionItem A, plain B], A recurses with this
            // objective's ID and raises its own events, B gets a child update carrying parentID,
            // and then this objective's progress event follows.
            for (var i = 0; i < numChildren; i++)
            {
                var uiType = objChildren[i].BlueprintDescriptor.UIType;
                if ((uiType == BlueprintDescriptor.UITypes.MissionItem) ||
                    (uiType == BlueprintDescriptor.UITypes.PossionObjective))
                {
                    // This objective's ID becomes the child's fallback owner if the child has no
                    // Owner set.
                    OnUpdateMissionProgress(objChildren[i], objective.ID);
                }
                else
                {
                    EventFactoryPres.CreateUpdateChildObjectiveEvent(
                        objChildren[i],
                        parentID);
                }
            }

            EventFactoryPres.CreateUpdateMissionProgressEvent(objective);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnShowTalkingHeadEvent(ShowTalkingHeadEvent ev)
        {
            // Owner.Value is read with no null check, so the talking head must have an owner that
            // appears in the map.
            var simOwner = mEntityMap[ev.TalkingHead.Owner.Value.ID];

            // The flag is true only when the owner's presentation entity is the local commander's,
            // which needs the LocalCommanderService to be bound.
            EventFactoryPres.CreateShowTalkingHeadEvent(
                mEntityMap[ev.TalkingHead.ID],
                simOwner == mLocalPlayer.GetLocalCommanderPresEntity(),
                ev.EffectBehaviour,
                ev.Letterbox);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHideTalkingHeadEvent(HideTalkingHeadEvent ev)
        {
            EventFactoryPres.CreateHideTalkingHeadEvent(mEntityMap[ev.TalkingHead.ID], ev.EffectBehaviour);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnHighlightAbilityEvent(HighlightAbilityEvent<Sim> ev)
        {
            // Only the objective entity is mapped; every other field, GameModeEntity and
            // OwnerEntity included, is forwarded as received.
            EventFactoryPres.CreateHighlightAbilityEvent(
                ev.GameModeEntity,
                ev.SquadAbilityId,
                ev.OwnerEntity,
                ev.Type,
                mEntityMap[ev.ObjectiveEntity],
                ev.Label,
                ev.ButtonPresetId,
                ev.Header,
                ev.Description,
                ev.BodyText);
        }

        #endregion

        #region Property "SimCommands"

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ICommandScheduler>.Bind(ICommandScheduler service)
        {
            mCommandScheduler = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<ICommandScheduler>.Unbind(ICommandScheduler service)
        {
            // Unbind clears the field whatever service is passed, and the same holds for the other
            // Unbind methods.
            mCommandScheduler = null;
        }

        #endregion

        #region Property "SimToPresEvents"

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            mPresentationEventSystem = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            mPresentationEventSystem = null;
        }

        #endregion

        #region Property "LocalPlayer"

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<LocalCommanderService>.Bind(LocalCommanderService service)
        {
            mLocalPlayer = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<LocalCommanderService>.Unbind(LocalCommanderService service)
        {
            mLocalPlayer = null;
        }

        #endregion

        #region Property "EntityMap"

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityMap<Sim, Pres>>.Bind(EntityMap<Sim, Pres> service)
        {
            // Every mapping handler indexes this field, so events must arrive only after Bind and
            // before Unbind.
            mEntityMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityMap<Sim, Pres>>.Unbind(EntityMap<Sim, Pres> service)
        {
            mEntityMap = null;
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Set only through the IUse Bind methods, and null before Bind and after Unbind.
        /// </summary>
        private EntityMap<Sim, Pres> mEntityMap;
        private IEventBroadcaster mPresentationEventSystem;
        private ICommandScheduler mCommandScheduler;
        private LocalCommanderService mLocalPlayer;

        #endregion
    }
}
