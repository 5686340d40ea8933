/*
 * Shared helpers for the tests: start the example host with all processors, collect factory events
 * as they are broadcast, and build blueprints from block-name and element pairs.
 */
using System.Collections.Generic;
using Carbon.Core.Events;
using Carbon.Presentation.Example;
using Carbon.Simulation;
using Xunit;

// Pools and the event factory's event system are static, as in the engine.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Carbon.Presentation.Tests
{
    /// <summary>Starts the example's host with every processor, as the example does.</summary>
    internal static class World
    {
        public static Host Start(bool spectator = false)
        {
            var host = new Host();
            // Set before Start so the processors see the spectator flag.
            host.GameAttributes.StartInSpectatorMode = spectator;
            host.Start(host.CreateAllProcessors());
            return host;
        }

        public static List<PresFactoryEvent> FactoryEvents(Host host)
        {
            var events = new List<PresFactoryEvent>();
            // The handler is never removed, so the list keeps filling for as long as the host
            // broadcasts.
            host.PresEvents.Broadcasting += ev => { if (ev is PresFactoryEvent factoryEvent) events.Add(factoryEvent); };
            return events;
        }

        public static EntityBlueprint Blueprint(params (string Block, EntityBlueprintElement Element)[] blocks)
        {
            var blueprint = new EntityBlueprint { Name = "test" };
            // A later pair with the same block name overwrites the earlier one.
            foreach (var (block, element) in blocks)
                blueprint.Blocks[block] = element;
            return blueprint;
        }
    }
}
