/*
 * Tracks target nominations on the presentation side. When the simulation attaches a targets
 * component, a matching PresentationTargetsComponent is created on the mapped entity, and later
 * nomination and facing events update it. The entity map arrives through IUse Bind rather than
 * through the constructor, so it must be bound before any of these events arrive.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Presentation.Data;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public sealed class TargetNominationStateProcessor : PresentationProcessorBase, IUse<EntityMap<Sim, Pres>>
    {
        /// <summary>
        /// Null before Bind and after Unbind; every handler dereferences it without a check.
        /// </summary>
        private EntityMap<Sim, Pres>                      mEntityMap;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityMap<Sim, Pres>>.Bind(EntityMap<Sim, Pres> service)
        {
            mEntityMap = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityMap<Sim, Pres>>.Unbind(EntityMap<Sim, Pres> service)
        {
            mEntityMap = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetNominationStateProcessor( ) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.ConnectHandler<TargetsComponentAttachedEvent>(OnTargetsComponentAttachedEvent);
            simToPresEventSystem.ConnectHandler<TargetNominationChangedEvent>(OnTargetNominationChangedEvent);
            simToPresEventSystem.ConnectHandler<CasterFaceTargetEvent<Sim>>(OnCasterFaceTargetEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.DisconnectHandler<TargetsComponentAttachedEvent>(OnTargetsComponentAttachedEvent);
            simToPresEventSystem.DisconnectHandler<TargetNominationChangedEvent>(OnTargetNominationChangedEvent);
            simToPresEventSystem.DisconnectHandler<CasterFaceTargetEvent<Sim>>(OnCasterFaceTargetEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()   {}
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()   { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTargetsComponentAttachedEvent(TargetsComponentAttachedEvent ev)
        {
            if (!mEntityMap.TryGetPresentationEntity(ev.Entity, out var presEntity))
                return;

            // GetOrCreate guarantees a slot, and then the whole component is replaced. A second
            // attach event for the same entity therefore resets any state held from before.
            ref var targetsComponent = ref presEntity.GetOrCreate<PresentationTargetsComponent>();
            targetsComponent = new PresentationTargetsComponent(ev.MaxTargets, ev.CyclicTargetAllocation);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnTargetNominationChangedEvent(TargetNominationChangedEvent ev)
        {
            // Both the source and the target must map to presentation entities; if either is
            // missing, the nomination is ignored.
            if (!mEntityMap.TryGetPresentationEntity(ev.Source, out var presSourceEntity))
                return;

            if (!mEntityMap.TryGetPresentationEntity(ev.Target, out var presTargetEntity))
                return;

            // Uses Get, so the source is expected to have received a PresentationTargetsComponent
            // from an earlier attach event.
            ref var targetsComponent = ref presSourceEntity.Get<PresentationTargetsComponent>();
            // The event's Add flag is handed to NominateTarget as it is; this handler does not
            // branch on it.
            targetsComponent.NominateTarget(presTargetEntity, ev.Add);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCasterFaceTargetEvent(CasterFaceTargetEvent<Sim> ev)
        {
            if (!mEntityMap.TryGetPresentationEntity(ev.Caster, out var presSourceEntity))
                return;

            // Only the caster needs a mapping here. The facing value from the event goes straight
            // to the component, which again must already exist.
            ref var targetsComponent = ref presSourceEntity.Get<PresentationTargetsComponent>();
            targetsComponent.SetFacing(ev.FaceTarget);
        }
    }
}
