/*
 * Applies tag additions and removals from the simulation to presentation entities. On each tag
 * modification event it maps the target entity, finds the tag configuration among its signal's
 * attributes and lets TagHelper edit the entity's PresenceTagsComponent.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Presentation.Data;
using Carbon.Presentation.Tags;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public sealed class TagsProcessor : PresentationProcessorBase
    {
        private EntityMap<Sim, Pres> mEntityMap;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TagsProcessor(EntityMap<Sim, Pres> entityMap)
        {
            mEntityMap = entityMap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.ConnectHandler<ApplyTagsModificationEvent>(ApplyTagsModificationEventHandler);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.DisconnectHandler<ApplyTagsModificationEvent>(ApplyTagsModificationEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown() { }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyTagsModificationEventHandler(ApplyTagsModificationEvent ev)
        {
            // Stops when the target is unmapped or when the mapped entity is no longer valid in
            // the bound entity system.
            if (!mEntityMap.TryGetPresentationEntity(ev.Target, out var presEntity) || !mEntitySystem.IsValid(presEntity))
            {
                return;
            }

            // GetOrCreate makes sure a signal exists before its attributes are read. The tags
            // component is fetched with Get, so it must already be present.
            var sharedSignal = presEntity.GetOrCreate<PresentationSignal>();
            ref var tagsSharedComponent = ref presEntity.Get<PresenceTagsComponent>();
            
            TagConfigAttributes tagConfigAttributes =       sharedSignal.Attributes.GetBlockByAttributeFullName<TagConfigAttributes>(Constants.StandardAttribute.TagConfig);
            // Without a tag configuration block the event changes nothing. Otherwise the add and
            // remove lists go to TagHelper together, and the edits are written through the ref
            // into the stored tags component.
            if(tagConfigAttributes != null)
                TagHelper.ApplyTagModifications(ref tagsSharedComponent, tagConfigAttributes, ev.AddTags, ev.RemoveTags);
        }
    }
}
