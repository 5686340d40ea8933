// Stand-in for the game engine (not part of this project): entities, their component store, entity systems and the
// simulation-to-presentation entity map. Only the members the presentation code, the example and the tests call.
using System;
using System.Collections.Generic;
using Carbon.Core.Numerics.Q64;
using Carbon.Presentation;
using Carbon.Simulation;

namespace Carbon.Core.IO
{
    public readonly record struct UniqueComponentID<TComp, TWorld>(int Value)
    {
        public static readonly UniqueComponentID<TComp, TWorld> InvalidID = default;
    }
}

namespace Carbon.Core.Entities
{
    /// <summary>A link to another entity (owner, target entity).</summary>
    public sealed class EntityLink<T>
    {
        public Entity<T> Value;
    }

    public class Entity<T>
    {
        public static readonly Entity<T> None = null;

        private sealed class Slot<TComp> { public TComp Value; }

        private readonly Dictionary<Type, object> mComponents = new Dictionary<Type, object>();
        private readonly HashSet<Type> mDisabled = new HashSet<Type>();

        public Entity(Pres.ID id)
        {
            ID = id;
            RegisterComponent(new TransformComponent());
        }

        public Pres.ID ID { get; }
        public Pres.ID Id => ID;
        public Guid Guid { get; } = Guid.NewGuid();
        public bool IsAlive { get; set; } = true;
        public bool IsConfigured { get; set; } = true;
        public Guid AssignedOwner { get; set; }
        public EntityLink<T> Owner { get; } = new EntityLink<T>();
        public List<Entity<T>> Children { get; } = new List<Entity<T>>();
        public BlueprintDescriptor BlueprintDescriptor { get; set; } = new BlueprintDescriptor();
        public EntityBlueprint Blueprint { get; set; }
        public TransformComponent Transform => GetComponent<TransformComponent>();
        public ParentComponent Parent => GetComponent<ParentComponent>() ?? SetComponent(new ParentComponent());

        public EntityBlueprint GetSafeBlueprint() => Blueprint ?? EntityBlueprint.Empty;

        public TComp RegisterComponent<TComp>(TComp component)
        {
            mComponents[typeof(TComp)] = new Slot<TComp> { Value = component };
            return component;
        }

        public TComp SetComponent<TComp>(TComp component) => RegisterComponent(component);

        public bool Has<TComp>() => mComponents.ContainsKey(typeof(TComp));

        public TComp GetComponent<TComp>() where TComp : class => Has<TComp>() ? Get<TComp>() : null;

        public ref TComp Get<TComp>()
        {
            if (!mComponents.TryGetValue(typeof(TComp), out object slot))
                throw new KeyNotFoundException($"{typeof(TComp).Name} not found on entity {ID}");
            return ref ((Slot<TComp>)slot).Value;
        }

        public ref TComp GetOrCreate<TComp>()
        {
            if (!Has<TComp>())
                RegisterComponent(Activator.CreateInstance<TComp>());
            return ref Get<TComp>();
        }

        public void RemoveComponent<TComp>() => mComponents.Remove(typeof(TComp));
        public void EnableComponent<TComp>() => mDisabled.Remove(typeof(TComp));
        public void DisableComponent<TComp>() => mDisabled.Add(typeof(TComp));
        public bool IsComponentEnabled<TComp>() => Has<TComp>() && !mDisabled.Contains(typeof(TComp));

        public override string ToString() => $"{typeof(T).Name}#{ID}";
    }

    public sealed class EntityRecord<T>
    {
        public Entity<T> Entity;
    }

    public class EntitySystem<T>
    {
        private static int sNextId;
        private static int sNextComponentId;
        private readonly List<Entity<T>> mEntities = new List<Entity<T>>();

        public EntitySystem<T> EntityDatabase => this;

        /// <summary>Creates an entity with a new id, or, for a presentation twin, with its simulation entity's id.</summary>
        public Entity<T> CreateEntity(Pres.ID? id = null)
        {
            var entity = new Entity<T>(id ?? new Pres.ID(++sNextId));
            mEntities.Add(entity);
            return entity;
        }

        public void DestroyEntity(Entity<T> entity)
        {
            entity.IsAlive = false;
            mEntities.Remove(entity);
        }

        public bool IsValid(Entity<T> entity) => entity != null && entity.IsAlive && mEntities.Contains(entity);

        public EntityRecord<T> GetEntityByGuid(Guid guid) => new EntityRecord<T> { Entity = mEntities.Find(e => e.Guid == guid) };

        public Core.IO.UniqueComponentID<TComp, T> CreateUniqueComponentID<TComp>() => new Core.IO.UniqueComponentID<TComp, T>(++sNextComponentId);
    }

    public readonly record struct EntityRegistryID(int Value);

    public enum EntityRegistryOperation { None, Added, Removed, Cleared }

    /// <summary>A set of presentation entities that can itself carry components.</summary>
    public sealed class EntityRegistry
    {
        private static int sNextId;
        private readonly Dictionary<Type, object> mComponents = new Dictionary<Type, object>();

        public EntityRegistryID Id { get; } = new EntityRegistryID(++sNextId);
        public List<Entity<Pres>> Members { get; } = new List<Entity<Pres>>();

        public void RegisterComponent<TComp>(TComp component) => mComponents[typeof(TComp)] = component;
        public TComp GetComponent<TComp>() where TComp : class => mComponents.TryGetValue(typeof(TComp), out object c) ? (TComp)c : null;

        public void ForEach(Action<Entity<Pres>, Entity<Pres>> action, Entity<Pres> arg)
        {
            foreach (var member in Members.ToArray())
                action(member, arg);
        }
    }

    public class EntityMap<TSim, TPres>
    {
        private readonly Dictionary<Pres.ID, (Entity<TSim> Sim, Entity<TPres> Pres)> mById = new Dictionary<Pres.ID, (Entity<TSim>, Entity<TPres>)>();
        private readonly Dictionary<EntityRegistryID, EntityRegistry> mRegistries = new Dictionary<EntityRegistryID, EntityRegistry>();

        public EntityMap(EntitySystem<TSim> simulation) { Simulation = simulation; }

        public EntitySystem<TSim> Simulation { get; }

        public void Map(Entity<TSim> simEntity, Entity<TPres> presEntity) => mById[simEntity.ID] = (simEntity, presEntity);
        public void MapRegistry(EntityRegistry simRegistry, EntityRegistry presRegistry) => mRegistries[simRegistry.Id] = presRegistry;

        public Entity<TPres> this[Pres.ID id] => mById.TryGetValue(id, out var pair) ? pair.Pres : null;
        public Entity<TSim> this[Entity<TPres> presEntity] => presEntity != null && mById.TryGetValue(presEntity.ID, out var pair) ? pair.Sim : null;
        public EntityRegistry this[EntityRegistryID id] => mRegistries.TryGetValue(id, out var registry) ? registry : null;

        public bool ContainsKey(Pres.ID id) => mById.ContainsKey(id);

        public Entity<TPres> GetPresentationEntity(Entity<TSim> simEntity) => this[simEntity.ID];

        public bool TryGetPresentationEntity(Entity<TSim> simEntity, out Entity<TPres> presEntity)
        {
            presEntity = simEntity == null ? null : this[simEntity.ID];
            return presEntity != null;
        }

        public void ForEach(Action<Entity<TPres>> action)
        {
            foreach (var pair in new List<(Entity<TSim>, Entity<TPres> Pres)>(mById.Values))
                action(pair.Pres);
        }
    }

    public interface IParentProvider<T>
    {
        Entity<T> ParentEntity { get; }
    }

    /// <summary>Component base with a pool per component type.</summary>
    public abstract class ComponentBase<TWorld, TComp> where TComp : ComponentBase<TWorld, TComp>, new()
    {
        private static readonly Stack<TComp> sPool = new Stack<TComp>();

        public static TComp Reserve() => sPool.Count > 0 ? sPool.Pop() : new TComp();
        public static TComp ReserveAndInitialize() => Reserve();

        public void Release()
        {
            OnPoolObjectReleased();
            sPool.Push((TComp)this);
        }

        protected virtual void OnPoolObjectReleased() { }
    }

    public abstract class PooledComponentBase<TWorld, TComp> : ComponentBase<TWorld, TComp> where TComp : PooledComponentBase<TWorld, TComp>, new()
    {
    }

    public sealed class TransformComponent
    {
        public bool IsVisible = true;
        public Vector3 Position;
    }
}
