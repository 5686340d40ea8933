using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Services;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    /// <summary>
    /// Resolves the local commander's presentation entity.
    /// </summary>
    public class LocalCommanderService
        : IUse<EntityMap<Sim, Pres>>
    {
        private readonly ICommandScheduler mCommandScheduler;

        // This dependency is fundamentally leaking Sim into Pres
        // Ideally this mapping service would be base sim or a core service, potentially a shared presentation service. 
        private EntityMap<Sim, Pres> mEntityMapper;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LocalCommanderService(ICommandScheduler commandScheduler)
        {
            mCommandScheduler = commandScheduler;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Entity<Pres> GetLocalCommanderPresEntity()
        {
            var commanders = mCommandScheduler.SimEventBroadcaster.CommanderEntities;
            // The local commander is the one the local player owns; with none the lookup below fails.
            var localCommander = commanders.Find(commander => commander.AssignedOwner == mCommandScheduler.LocalPlayerGuid);

            // Needs the entity map to be bound first; after Unbind the field is null.
            return mEntityMapper.GetPresentationEntity(localCommander);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityMap<Sim, Pres>>.Bind(EntityMap<Sim, Pres> service)
        {
            mEntityMapper = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntityMap<Sim, Pres>>.Unbind(EntityMap<Sim, Pres> service)
        {
            mEntityMapper = null;
        }
    }
}
