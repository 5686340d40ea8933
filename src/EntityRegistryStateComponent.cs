/*
 * Pooled component: ReserveAndInitialize fills a reserved instance, and OnPoolObjectReleased
 * resets it to 0 and None, so a reused instance starts from those values.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Presentation
{
    /// <summary>
    /// A registry's member count and the operation that produced it.
    /// </summary>
    public sealed class EntityRegistryStateComponent : PooledComponentBase<Pres, EntityRegistryStateComponent>
    {
        public int MemberCount;
        public EntityRegistryOperation Operation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityRegistryStateComponent ReserveAndInitialize(int memberCount, EntityRegistryOperation operation)
        {
            var ret = Reserve();
            ret.MemberCount = memberCount;
            ret.Operation = operation;
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            MemberCount = 0;
            Operation = EntityRegistryOperation.None;
        }
    }
}
