/*
 * Turns on the view entity of a group when the group's entity mode transitions. On each
 * GroupEntityModeTransitionEvent it resolves the group's presentation entity and finds its
 * View-mode entity through the ViewComponent. It then enables the ExecutionTimeComponent and
 * EntityModeViewComponent there, undoing the disabled start that EntityModeViewInitializer may
 * have set.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public sealed class EntityModeViewProcessor : PresentationProcessorBase
    {
        private readonly EntityMap<Sim, Pres> mEntityMapper;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityModeViewProcessor(EntityMap<Sim, Pres> entityMapper)
        {
            mEntityMapper = entityMapper;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            presEventSystem.RegisterReceiver<GroupEntityModeTransitionEvent>(GroupEntityModeTransitionEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            presEventSystem.RemoveReceiver<GroupEntityModeTransitionEvent>(GroupEntityModeTransitionEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GroupEntityModeTransitionEventHandler(GroupEntityModeTransitionEvent ev)
        {
            Entity<Pres> groupEntity = mEntityMapper[ev.GroupEntityId];

            // A missing or dead group ends the handler with nothing enabled.
            if (groupEntity == null || groupEntity.IsAlive == false)
            {
                return;
            }

            Entity<Pres> presView = groupEntity.GetComponent<ViewComponent>().GetEntity(EntityMode.View);

            // The view entity may be absent or already dead; in either case no component is
            // enabled.
            bool presViewExists = presView != null && presView.IsAlive;

            if (presViewExists)
            {
                presView.EnableComponent<ExecutionTimeComponent>();
                presView.EnableComponent<EntityModeViewComponent>();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp()
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown()
        {
            
        }
    }
}
