/*
 * Data bundle for creating a presentation entity: a commander entity, a position with a
 * HasTransform flag beside it, and a parent entity exposed through IParentProvider<Pres>.
 */
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public struct PresCreationPayload: IParentProvider<Pres>
    {
        public Entity<Pres> CommanderEntity;
        public bool         HasTransform;
        public Vector3      Position;

        public Entity<Pres> ParentEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }
    }
}
