/*
 * Gives presentation entities their team identity. When the simulation creates a team, the team's
 * presentation entity gets the blueprint attributes on its signal and a TeamComponent holding its
 * own guid. When a commander joins, the commander's TeamComponent is pointed at that same guid.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Presentation.Data;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public sealed class TeamStateProcessor : PresentationProcessorBase
    {
        private readonly EntityMap<Sim, Pres> mEntityMapper;
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TeamStateProcessor(EntityMap<Sim, Pres> entityMap)
        {
            mEntityMapper = entityMap;
        }
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.ConnectHandler<CommanderJoinedTeamEvent<Sim>>(CommanderJoinedTeamEventHandler);
            simToPresEventSystem.ConnectHandler<TeamCreatedEvent<Sim>>(TeamCreatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            simToPresEventSystem.DisconnectHandler<CommanderJoinedTeamEvent<Sim>>(CommanderJoinedTeamEventHandler);
            simToPresEventSystem.DisconnectHandler<TeamCreatedEvent<Sim>>(TeamCreatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void SetUp() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void TearDown() { }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CommanderJoinedTeamEventHandler(CommanderJoinedTeamEvent<Sim> ev)
        {
            // Both the team and the commander must be mapped; otherwise the join is ignored.
            if (!mEntityMapper.TryGetPresentationEntity(ev.Team, out var teamEntity))
                return;

            if (!mEntityMapper.TryGetPresentationEntity(ev.Commander, out var commander))
                return;

            // Reads the team entity's Guid directly rather than its TeamComponent, so this works
            // even if the team's creation event has not been handled yet. The commander must
            // already carry a TeamComponent.
            commander.Get<TeamComponent>().TeamGuid = teamEntity.Guid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TeamCreatedEventHandler(TeamCreatedEvent<Sim> ev)
        {
            if (!mEntityMapper.TryGetPresentationEntity(ev.Team, out var teamEntity))
                return;

            teamEntity.Get<PresentationSignalComponent>().Signal.SetAttachment(ev.BlueprintAttributes);
            // GetOrCreate is used because the team entity may not have the component yet. Its
            // TeamGuid is set to its own Guid, which matches the value that joining commanders
            // receive.
            ref var teamData = ref teamEntity.GetOrCreate<TeamComponent>();
            teamData.TeamGuid = teamEntity.Guid;
        }

    }
}
