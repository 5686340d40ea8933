/*
 * Base class for presentation processors. It receives the entity system and the pool manager
 * through IUse Bind and Unbind, names itself after its runtime type, and offers empty virtual
 * hooks for per-frame processing, event handler wiring, set-up and tear-down. Subclasses override
 * only the hooks they need.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public abstract class PresentationProcessor : ISetUp, IUse<EntitySystem<Pres>>, IUse<PoolManager>
    {
        public string                   Name { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// This field is null until Bind runs and null again after Unbind, so subclasses should use
        /// it only between those two calls.
        /// </summary>
        protected EntitySystem<Pres> mEntitySystem;
        protected PoolManager        mComponentPools;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected PresentationProcessor()
        {
            // Each subclass reports its own class name, as with PresentationProcessorBase.
            Name = GetType().Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntitySystem<Pres>>.Bind(EntitySystem<Pres> service)
        {
            mEntitySystem = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<EntitySystem<Pres>>.Unbind(EntitySystem<Pres> service)
        {
            mEntitySystem = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolManager>.Bind(PoolManager service)
        {
            mComponentPools = service;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<PoolManager>.Unbind(PoolManager service)
        {
            mComponentPools = null;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Process(EntitySystem<Pres> entitySystem, float subframeInterpolant, float deltaTime)
        {
            
        }
        
        /// <summary>
        /// The default connects nothing. An override that connects handlers needs a matching
        /// RemoveHandlers override that disconnects the same handlers with the same delegates.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem)
        {
            
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void SetUp()
        {

        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void TearDown()
        {

        }
    }
}
