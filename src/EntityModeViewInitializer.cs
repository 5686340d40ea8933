/*
 * Sets the starting state of an entity's EntityModeViewComponent from its blueprint attributes.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation;
using JetBrains.Annotations;

namespace Carbon.Presentation
{
    [UsedImplicitly]
    public static class EntityModeViewInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initializer(Entity<Pres> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            bool enableManually = EntityTransitionSetEntityModeComponent<EntityModeViewComponent>.MustEnableManually(attributes);

            // When the attributes require manual enabling, the component starts disabled;
            // otherwise it is left as registered. EntityModeViewProcessor enables it on a group
            // transition.
            if (enableManually == true)
            {
                entity.DisableComponent<EntityModeViewComponent>();
            }
        }
    }
}
