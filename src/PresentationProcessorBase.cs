/*
 * Defines the contract for presentation processors and a base class whose members do nothing by
 * default. A processor attaches handlers to the simulation-to-presentation and presentation event
 * receivers, is processed with the presentation entity system, an interpolant and a frame time,
 * and later removes its handlers. The base class receives the entity system and the pool manager
 * through IUse bindings and names itself after its runtime type.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using Carbon.Core.Services;

namespace Carbon.Presentation
{
    public interface IPresentationProcessor
    {
        string Name { get; }
        void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem);
        void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem);
        void Process(EntitySystem<Pres> entitySystem, float subframeInterpolant, float deltaTime);
    }
    public abstract class PresentationProcessorBase : ISetUp, IPresentationProcessor,
                                                      IUse<EntitySystem<Pres>>, IUse<PoolManager>
    {
        public string Name { get; private set; }
        protected EntitySystem<Pres>            mEntitySystem;
        protected PoolManager                   mComponentPools;

        void IUse<EntitySystem<Pres>>.Bind(EntitySystem<Pres> service)
        {
            mEntitySystem = service;
        }
        void IUse<EntitySystem<Pres>>.Unbind(EntitySystem<Pres> service)
        {
            mEntitySystem = null;
        }

        void IUse<PoolManager>.Bind(PoolManager service)
        {
            mComponentPools = service;
        }
        void IUse<PoolManager>.Unbind(PoolManager service)
        {
            mComponentPools = null;
        }

        public virtual void SetUp() { }
        public virtual void TearDown() { }
        public         PresentationProcessorBase()
        {
            // Name is the concrete type's name, e.g. a subclass FogProcessor reports
            // "FogProcessor".
            Name = GetType().Name;
        }

        /// <summary>
        /// The entity system arrives both as this parameter and as the bound mEntitySystem field.
        /// </summary>
        public virtual void Process(EntitySystem<Pres> entitySystem, float subframeInterpolant, float deltaTime) { }

        public virtual void AttachHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem) { }
        public virtual void RemoveHandlers(IEventReceiver simToPresEventSystem, IEventReceiver presEventSystem) { }
    }
}
