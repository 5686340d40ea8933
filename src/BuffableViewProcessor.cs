/*
 * Mirrors simulation buff changes onto presentation entities in batches. Every presentation entity
 * gets a BuffableComponent at its PreInit stage. Each ImmediateBuffProcessedEvent from the
 * simulation queues a pooled ModifyBuffRequest aimed at the mapped presentation entity. A later
 * BuffRequestsProcessedEvent applies every queued request to targets still alive, then releases
 * the requests and empties the queue. TearDown releases whatever is still queued, so requests go
 * back to their pool on either path.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class BuffableViewProcessor : PresentationProcessorBase
    {
        private IEventBroadcaster mEventBroadcaster;
        private EntityMap<Sim, Pres> mEntityMap;
        /// <summary>
        /// Requests queued since the last BuffRequestsProcessedEvent. This processor owns each one
        /// until it calls Release on it.
        /// </summary>
        private readonly Collection<ModifyBuffRequest<Pres>> mBuffRequests;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BuffableViewProcessor(IEventBroadcaster eventBroadcaster, EntityMap<Sim, Pres> entityMap)
        {
            mEventBroadcaster = eventBroadcaster;
            mEntityMap = entityMap;
            // Created once here and reused for every batch, since both the batch handler and
            // TearDown clear it rather than replace it.
            mBuffRequests = new Collection<ModifyBuffRequest<Pres>>(capacity: 64);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            presEventSystem.RegisterReceiver<EntityLifetimeStageEvent<Pres>>(OnEntityLifetimeStageEvent);
            simToPresEventSystem.RegisterReceiver<ImmediateBuffProcessedEvent>(OnImmediateBuffProcessedEvent);
            simToPresEventSystem.RegisterReceiver<BuffRequestsProcessedEvent>(OnBuffRequestsProcessedEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            presEventSystem.RemoveReceiver<EntityLifetimeStageEvent<Pres>>(OnEntityLifetimeStageEvent);
            simToPresEventSystem.RemoveReceiver<ImmediateBuffProcessedEvent>(OnImmediateBuffProcessedEvent);
            simToPresEventSystem.RemoveReceiver<BuffRequestsProcessedEvent>(OnBuffRequestsProcessedEvent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            // Requests whose BuffRequestsProcessedEvent never arrived are released here, so they
            // return to their pool before the queue is emptied.
            foreach(ModifyBuffRequest<Pres> request in mBuffRequests)
            {
                request.Release();
            }

            mBuffRequests.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Process(EntitySystem<Pres> entitySystem, float subframeInterpolant, float deltaTime) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEntityLifetimeStageEvent(EntityLifetimeStageEvent<Pres> ev)
        {
            // Only the PreInit stage adds the component; every other lifetime stage is ignored.
            if (ev.Stage != EntityLifetimeStage.PreInit)
            {
                return;
            }

            mEntityMap[ev.EntityId].RegisterComponent(BuffableComponent.ReserveAndInitialize());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnImmediateBuffProcessedEvent(ImmediateBuffProcessedEvent ev)
        {
            // The target is resolved from the simulation id now, when the event arrives. The buff
            // type, intensity and blueprint are copied into the request for the later batch.
            ModifyBuffRequest<Pres> request = ModifyBuffRequest<Pres>.ReserveAndInitialize(mEntityMap[ev.TargetId], ev.BuffType, ev.IntensityPerBuff, ev.BuffBlueprint);

            mBuffRequests.Add(request);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnBuffRequestsProcessedEvent(BuffRequestsProcessedEvent ev)
        {
            foreach(ModifyBuffRequest<Pres> request in mBuffRequests)
            {
                // A target that died between queuing and this event is skipped, but its request is
                // still released below.
                if (request.Target.IsAlive)
                {
                    // The same event owner entity is passed, together with this processor, for
                    // every request in the batch.
                    request.Target.GetComponent<BuffableComponent>().ModifyBuff(this, request.BuffType, request.IntensityPerBuff, request.BuffBlueprint, ev.OwnerEntity);
                }

                request.Release();
            }

            // Emptying after the loop leaves the queue ready for the next batch; the released
            // requests must not be touched again.
            mBuffRequests.Clear();
        }
    }
}
