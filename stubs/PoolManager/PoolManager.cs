// Stand-in for the PoolManager plug-in (PathologicalGames): named pools that spawn and despawn instances of prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    /// <summary>The registry of every live pool, by name.</summary>
    public static class PoolManager
    {
        public static readonly SpawnPoolsDict Pools = new SpawnPoolsDict();

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            Engine.ResetHooks.Add(() => Pools.Clear());
        }
    }

    public sealed class SpawnPoolsDict
    {
        private readonly Dictionary<string, SpawnPool> pools = new Dictionary<string, SpawnPool>();

        /// <summary>Throws KeyNotFoundException for a pool that does not exist, as a dictionary does.</summary>
        public SpawnPool this[string poolName]
        {
            get
            {
                Purge();
                return pools[poolName];
            }
        }

        public int Count
        {
            get
            {
                Purge();
                return pools.Count;
            }
        }

        public bool ContainsKey(string poolName)
        {
            Purge();
            return pools.ContainsKey(poolName);
        }

        public bool TryGetValue(string poolName, out SpawnPool spawnPool)
        {
            Purge();
            return pools.TryGetValue(poolName, out spawnPool);
        }

        /// <summary>Creates a pool on a new GameObject of that name.</summary>
        public SpawnPool Create(string poolName)
        {
            var go = new GameObject(poolName);
            var pool = go.AddComponent<SpawnPool>();
            pool.poolName = poolName;
            Add(pool);
            return pool;
        }

        /// <summary>Destroys the pool's GameObject (and the instances under it); returns whether the pool existed.</summary>
        public bool Destroy(string poolName)
        {
            if (!TryGetValue(poolName, out var pool)) return false;
            pools.Remove(poolName);
            UnityEngine.Object.Destroy(pool.gameObject);
            return true;
        }

        internal void Add(SpawnPool pool)
        {
            if (pools.TryGetValue(pool.poolName, out var existing) && existing != null && existing != pool)
                Debug.LogError("A pool with the name '" + pool.poolName + "' already exists.");
            else
                pools[pool.poolName] = pool;
        }

        internal void Remove(SpawnPool pool)
        {
            if (pool.poolName != null && pools.TryGetValue(pool.poolName, out var existing) && ReferenceEquals(existing, pool))
                pools.Remove(pool.poolName);
        }

        internal void Clear() => pools.Clear();

        private void Purge()
        {
            List<string> dead = null;
            foreach (var pair in pools)
                if (pair.Value == null) (dead ??= new List<string>()).Add(pair.Key);
            if (dead != null) foreach (var key in dead) pools.Remove(key);
        }
    }

    /// <summary>The pool settings of one prefab.</summary>
    public class PrefabPool
    {
        /// <summary>
        /// This stub's prefab pool has only the prefab and its preload count; PoolManager's
        /// PrefabPool also has settings for limiting and culling instances, which have no
        /// counterpart here, so pools grow without bound.
        /// </summary>
        public Transform prefab;
        public int preloadAmount = 1;

        public PrefabPool(Transform prefab)
        {
            this.prefab = prefab;
        }

        [NonSerialized] internal SpawnPool spawnPool;
        [NonSerialized] internal readonly List<Transform> spawned = new List<Transform>();
        [NonSerialized] internal readonly List<Transform> despawned = new List<Transform>();

        internal void Purge()
        {
            spawned.RemoveAll(t => t == null);
            despawned.RemoveAll(t => t == null);
        }
    }

    /// <summary>
    /// A named pool (a component on its own GameObject). Spawn reuses a despawned instance of the prefab or instantiates one,
    /// places it under the pool, activates it and sends it "OnSpawned" (with the pool as argument to receivers that take one);
    /// Despawn sends "OnDespawned" and deactivates it.
    /// </summary>
    public class SpawnPool : MonoBehaviour
    {
        public string poolName = "";

        [SerializeField] private bool keepAcrossLoads;

        [NonSerialized] private readonly List<PrefabPool> prefabPools = new List<PrefabPool>();

        /// <summary>Setting it keeps the pool's root object across scene loads.</summary>
        public bool dontDestroyOnLoad
        {
            get => keepAcrossLoads;
            set
            {
                keepAcrossLoads = value;
                if (value) DontDestroyOnLoad(gameObject);
            }
        }

        private void Awake()
        {
            if (string.IsNullOrEmpty(poolName)) poolName = gameObject.name;
            if (keepAcrossLoads) DontDestroyOnLoad(gameObject);
            PoolManager.Pools.Add(this);
        }

        private void OnDestroy()
        {
            PoolManager.Pools.Remove(this);
        }

        /// <summary>Adds a prefab pool and preloads its instances (inactive, under the pool). A prefab already pooled here is kept as it is.</summary>
        public void CreatePrefabPool(PrefabPool prefabPool)
        {
            if (prefabPool == null || prefabPool.prefab == null) return;
            if (GetPrefabPool(prefabPool.prefab) != null) return;
            prefabPool.spawnPool = this;
            prefabPools.Add(prefabPool);
            for (int i = prefabPool.despawned.Count + prefabPool.spawned.Count; i < prefabPool.preloadAmount; i++)
            {
                var instance = NewInstance(prefabPool, prefabPool.prefab.position, prefabPool.prefab.rotation);
                instance.gameObject.SetActive(false);
                prefabPool.despawned.Add(instance);
            }
        }

        private PrefabPool GetPrefabPool(Transform prefab)
        {
            foreach (var p in prefabPools)
                if (p.prefab == prefab) return p;
            return null;
        }

        private Transform NewInstance(PrefabPool prefabPool, Vector3 position, Quaternion rotation)
        {
            return (Transform)Instantiate(prefabPool.prefab, position, rotation, transform);
        }

        public Transform Spawn(GameObject prefab, Vector3 pos, Quaternion rot) => Spawn(prefab.transform, pos, rot);

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            var prefabPool = GetPrefabPool(prefab);
            if (prefabPool == null)
            {
                prefabPool = new PrefabPool(prefab) { preloadAmount = 0 };
                CreatePrefabPool(prefabPool);
            }
            prefabPool.Purge();

            Transform instance;
            if (prefabPool.despawned.Count > 0)
            {
                instance = prefabPool.despawned[0];
                prefabPool.despawned.RemoveAt(0);
                instance.SetParent(transform, true);
                instance.position = pos;
                instance.rotation = rot;
                instance.gameObject.SetActive(true);
            }
            else
            {
                instance = NewInstance(prefabPool, pos, rot);
            }
            prefabPool.spawned.Add(instance);
            instance.gameObject.SendMessage("OnSpawned", this, SendMessageOptions.DontRequireReceiver);
            return instance;
        }

        public bool IsSpawned(Transform instance)
        {
            if (instance == null) return false;
            foreach (var p in prefabPools)
                if (p.spawned.Contains(instance)) return true;
            return false;
        }

        public void Despawn(Transform instance)
        {
            PrefabPool owner = null;
            foreach (var p in prefabPools)
                if (p.spawned.Contains(instance)) owner = p;
            if (owner == null || instance == null)
            {
                Debug.LogError(poolName + ": " + (instance == null ? "null" : instance.name) + " was not spawned by this pool.");
                return;
            }
            owner.spawned.Remove(instance);
            owner.despawned.Add(instance);
            instance.gameObject.SendMessage("OnDespawned", this, SendMessageOptions.DontRequireReceiver);
            instance.gameObject.SetActive(false);
            instance.SetParent(transform, true);
        }

        /// <summary>Despawns after <paramref name="seconds"/> of game time (if it is still spawned then).</summary>
        public void Despawn(Transform instance, float seconds)
        {
            StartCoroutine(DespawnLater(instance, seconds));
        }

        private IEnumerator DespawnLater(Transform instance, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (IsSpawned(instance)) Despawn(instance);
        }
    }
}
