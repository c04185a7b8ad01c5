// Stand-in for the Unity engine (Unity.Entities, Unity.Collections, Unity.Mathematics,
// UnityEngine.Scripting): a small entity store, native container handles and a seeded generator.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities
{
    /// <summary>
    /// Unity's Entity also has a Version and compares by Index and Version together; here Index
    /// alone identifies an entity, and Null is index 0.
    /// </summary>
    public readonly record struct Entity(int Index)
    {
        public static readonly Entity Null = default;
    }

    public interface IComponentData
    {
    }

    public struct ComponentType
    {
        public Type m_Type;
        public bool m_Exclude;

        public static ComponentType ReadOnly<T>() where T : struct, IComponentData => new ComponentType { m_Type = typeof(T) };

        public static ComponentType Exclude<T>() where T : struct, IComponentData => new ComponentType { m_Type = typeof(T), m_Exclude = true };
    }

    public class EntityManager
    {
        private readonly Dictionary<Type, Dictionary<Entity, object>> m_Components = new();
        private int m_NextIndex = 1;

        private Dictionary<Entity, object> Store(Type type)
        {
            if (!m_Components.TryGetValue(type, out var store))
            {
                m_Components[type] = store = new Dictionary<Entity, object>();
            }
            return store;
        }

        public Entity CreateEntity() => new Entity(m_NextIndex++);

        public void AddComponentData<T>(Entity entity, T data) where T : struct, IComponentData => Store(typeof(T))[entity] = data;

        /// <summary>
        /// Unity's AddComponent leaves a value that is already there as it is; this stub always
        /// writes default(T) over it.
        /// </summary>
        public void AddComponent<T>(Entity entity) where T : struct, IComponentData => Store(typeof(T))[entity] = default(T);

        public void SetComponentData<T>(Entity entity, T data) where T : struct, IComponentData => Store(typeof(T))[entity] = data;

        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData => (T)Store(typeof(T))[entity];

        public bool HasComponent<T>(Entity entity) where T : struct, IComponentData => Store(typeof(T)).ContainsKey(entity);

        public void RemoveComponent<T>(Entity entity) where T : struct, IComponentData => Store(typeof(T)).Remove(entity);

        public EntityQuery CreateEntityQuery(params ComponentType[] componentTypes) => new EntityQuery(this, componentTypes);

        internal IEnumerable<Entity> Query(ComponentType[] types)
        {
            return Store(types.First(t => !t.m_Exclude).m_Type).Keys
                .Where(e => types.All(t => Store(t.m_Type).ContainsKey(e) != t.m_Exclude)).ToList();
        }
    }

    public class EntityQuery
    {
        private readonly EntityManager m_EntityManager;
        private readonly ComponentType[] m_Types;

        internal EntityQuery(EntityManager entityManager, ComponentType[] types)
        {
            m_EntityManager = entityManager;
            m_Types = types;
        }

        /// <summary>
        /// The allocator is ignored and Dispose does nothing, unlike Unity, where the array holds
        /// native memory that must be disposed.
        /// </summary>
        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(m_EntityManager.Query(m_Types).ToArray());

        public int CalculateEntityCount() => m_EntityManager.Query(m_Types).Count();

        public T GetSingleton<T>() where T : struct, IComponentData => m_EntityManager.GetComponentData<T>(m_EntityManager.Query(m_Types).Single());
    }

    public class World
    {
        private readonly Dictionary<Type, ComponentSystemBase> m_Systems = new();

        public EntityManager EntityManager { get; } = new EntityManager();

        public T GetOrCreateSystemManaged<T>() where T : ComponentSystemBase, new()
        {
            if (m_Systems.TryGetValue(typeof(T), out var system))
            {
                return (T)system;
            }
            T created = new T();
            m_Systems[typeof(T)] = created;
            created.Create(this);
            return created;
        }
    }

    public abstract class ComponentSystemBase
    {
        public World World { get; private set; }

        public EntityManager EntityManager => World.EntityManager;

        internal void Create(World world)
        {
            World = world;
            OnCreateForCompiler();
            OnCreate();
        }

        /// <summary>
        /// Unity's Update skips OnUpdate when the system is disabled or its required queries match
        /// nothing; this stub always calls it.
        /// </summary>
        public void Update() => OnUpdate();

        public EntityQuery GetEntityQuery(params ComponentType[] componentTypes) => EntityManager.CreateEntityQuery(componentTypes);

        protected virtual void OnCreateForCompiler()
        {
        }

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected abstract void OnUpdate();
    }

    public abstract class SystemBase : ComponentSystemBase
    {
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp, Persistent }

    public struct NativeArray<T> : IDisposable
    {
        private readonly T[] m_Items;

        public NativeArray(T[] items)
        {
            m_Items = items;
        }

        public int Length => m_Items.Length;

        public T this[int index] => m_Items[index];

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A handle: copies of it share one queue.
    /// </summary>
    public struct NativeQueue<T>
    {
        private readonly Queue<T> m_Queue;

        /// <summary>
        /// The allocator is ignored, and unlike Unity's NativeQueue, this one has no Dispose.
        /// </summary>
        public NativeQueue(Allocator allocator)
        {
            m_Queue = new Queue<T>();
        }

        public int Count => m_Queue.Count;

        public T Peek() => m_Queue.Peek();

        public T Dequeue() => m_Queue.Dequeue();

        public void Enqueue(T item) => m_Queue.Enqueue(item);

        public bool TryDequeue(out T item) => m_Queue.TryDequeue(out item);
    }
}

namespace Unity.Mathematics
{
    /// <summary>
    /// A seeded xorshift generator.
    /// </summary>
    public struct Random
    {
        private uint m_State;

        public Random(uint seed)
        {
            // Unity.Mathematics.Random rejects a zero seed through its checks; here zero is
            // swapped for a fixed nonzero state, since xorshift started at zero stays zero.
            m_State = seed == 0 ? 0x6E624EB7u : seed;
        }

        private uint NextUInt()
        {
            m_State ^= m_State << 13;
            m_State ^= m_State >> 17;
            m_State ^= m_State << 5;
            return m_State;
        }

        public float NextFloat() => (NextUInt() >> 8) * (1.0f / 16777216.0f);

        public float NextFloat(float max) => NextFloat() * max;

        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);

        public int NextInt(int max) => (int)(((ulong)NextUInt() * (ulong)max) >> 32);
    }

    public static class math
    {
        public static float min(float x, float y) => Math.Min(x, y);

        public static int min(int x, int y) => Math.Min(x, y);

        public static float max(float x, float y) => Math.Max(x, y);

        public static float log(float x) => MathF.Log(x);
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
    }
}
