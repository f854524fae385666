using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Puzzle.Scripts.Utility
{
    /// <inheritdoc />
    /// <summary>
    /// Windows for all GameObjectsPool instances.
    /// Pools that already existing in PoolManager, will be added at Awake time.
    /// Pools that are going to be added then, will be instantiated when GameObject with PoolManager component appears on Scene.
    /// </summary>
    public class PoolManager : MonoBehaviour {
        /// <summary>
        /// Scene-level singleton holding named pools. The pools in _toInstantiate are created on
        /// first Init.
        /// </summary>
        private static PoolManager _poolManager;
        /// <summary>
        /// Per manager, like _pools, so a manager that wakes after the first is destroyed makes
        /// its own pools.
        /// </summary>
        private bool _initialized;

        [SerializeField]
        private PoolData[] _toInstantiate;

        private Dictionary<string, GameObjectsPool> _pools;

        #region Constructors

        /// <summary>
        /// If instance not found on scene - Constructor Create new GameObject with this script - GameObject did not DontDestroyOnLoad.
        /// </summary>
        public static PoolManager Instance
        {
            get
            {
                if (_poolManager != null)
                    return _poolManager;
                // Uses an existing scene instance if one is found, otherwise creates a new
                // GameObject. Adding the component runs Awake, which may already set _poolManager,
                // hence the ?? on the next line.
                PoolManager manager = FindObjectOfType<PoolManager>() ?? new GameObject(typeof(PoolManager) + "(Singleton)").AddComponent<PoolManager>();
                return (_poolManager ?? (_poolManager = manager)).Init();
            }
        }
        #endregion

        /// <summary>
        /// Get GameObjectsPool created in PoolManager.
        /// </summary>
        /// <param name="poolName"></param>
        /// <returns></returns>
        public GameObjectsPool this[string poolName]
        {
            get
            {
                // Returns null for an unknown name instead of throwing.
                return _pools.ContainsKey(poolName) ? _pools[poolName] : null;
            }
        }

        /// <summary>
        /// Add new Game Objects Pool.
        /// </summary>
        /// <param name="prefab"> Prefab which will be cloned in GameObjectsPool.Instantiate when GameObjectsPool.Get expression called if the amount of new instances is not enough.. </param>
        /// <param name="poolName"> Name of the Pool. </param>
        /// <param name="initalNumber"> Number of instances which will be initialized in new Pool after creation. </param>
        /// <param name="parent"> This Object will be root Transform of all instances from Pool. </param>
        /// <returns> Created Pool. </returns>
        public GameObjectsPool Add(GameObject prefab, string poolName, int initalNumber, Transform parent = null)
        {
            if (_pools.ContainsKey(poolName))
                return null;

            if (parent == null)
            {
                // Without a given parent, a container named after the pool is created under the
                // manager so its instances stay grouped.
                GameObject go = new GameObject(poolName + "(Container)");
                go.transform.parent = transform;
                parent = go.transform;
            }
            GameObjectsPool newPool = 
                new GameObjectsPool(prefab, parent, initalNumber < 0 ? 0 : initalNumber);
            _pools[poolName] = newPool;
            return newPool;
        }

        /// <summary>
        /// Remove Pool from PoolManager.
        /// </summary>
        /// <param name="pool"> Pool to remove. </param>
        /// <returns> True, if removed. </returns>
        public bool Remove(GameObjectsPool pool)
        {
            foreach (KeyValuePair<string, GameObjectsPool> pair in _pools)
            {
                if (pair.Value == pool)
                {
                    _pools.Remove(pair.Key);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Remove Pool from PoolManager.
        /// </summary>
        /// <param name="poolName"> Name of the Pool to remove. </param>
        /// <returns> Removed Pool. </returns>
        public GameObjectsPool Remove(string poolName)
        {
            if (_pools.ContainsKey(poolName))
            {
                GameObjectsPool pool = _pools[poolName];
                _pools.Remove(poolName);
                return pool;
            }
            return null;
        }

        /// <summary>
        /// Remove Pool from PoolManager and Destroy it.
        /// </summary>
        /// <param name="pool"> Pool to destroy. </param>
        /// <returns> True, if destroyed. </returns>
        public bool Destroy(GameObjectsPool pool)
        {
            // Only pools registered here are destroyed. An unknown pool is left alone and false is
            // returned.
            if (Remove(pool))
            {
                pool.DestroyAll();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Remove Pool from PoolManager and Destroy it.
        /// </summary>
        /// <param name="poolName"> Name of the pool to Destroy. </param>
        /// <returns> True, if Destroyed. </returns>
        public bool Destroy(string poolName)
        {
            GameObjectsPool pool = Remove(poolName);
            if (pool != null)
            {
                pool.DestroyAll();
                return true;
            }
            return false;
        }

        #region UnityMessageMethods
        /// <summary>
        /// The first manager to wake becomes the singleton. Any duplicate destroys its own
        /// GameObject, along with any children under it.
        /// </summary>
        private void Awake()
        {
            // Check whether the instance exists and whether it does not equals to actual
            if (_poolManager == null)
            {
                // if does not exist, instance receive link to this class
                _poolManager = Init();
            }
            else
            {
                // if static link exists, ignore and destroy GameObject
                Destroy(gameObject);
            }
        }
        #endregion

        /// <summary>
        /// Runs once per manager. Duplicate names in _toInstantiate are skipped with a warning, and
        /// the first entry wins.
        /// </summary>
        private PoolManager Init() {
            if (!_initialized) {
                _pools = new Dictionary<string, GameObjectsPool>();

                // Assumes _toInstantiate is not null. A component added in code has no serialized
                // array, so this would throw.
                for (int i = 0; i < _toInstantiate.Length; i++) {
                    PoolData data = _toInstantiate[i];

                    if (_pools.ContainsKey(data.Name))
                    {
                        Debug.LogWarning("PoolManager: can't instantiate '" + data.Name + "', a pool with this name already exist!");
                        continue;
                    }

                    Transform parent = data.Parent;

                    if (parent == null)
                    {
                        GameObject go = new GameObject(data.Name + "(Container)");
                        go.transform.parent = transform;
                        parent = go.transform;
                    }
                    // Unlike Add, a negative InitialNumber is passed on as it is; the
                    // constructor's loop then simply makes no instances.
                    GameObjectsPool pool = new GameObjectsPool(data.Prefab, parent, data.InitialNumber);
                    _pools[data.Name] = pool;
                }

                _initialized = true;
            }

            return this;
        }
    }

    /// <summary>
    /// Information to create new Pool in PoolManager at the beginning, when it awakes.
    /// </summary>
    [Serializable]
    public struct PoolData
    {
        public string Name;
        public GameObject Prefab;
        public int InitialNumber;
        public Transform Parent;
    }

    /// <summary>
    /// Contains the list of MonoBehaviour methods, that would be called at Pool.Get and Pool.Store expressions.
    /// </summary>
    public interface IPoolableGameObject {
        /// <summary>
        /// Init runs on Get before activation. Deinit runs on store after deactivation.
        /// </summary>
        void Init(IStorable storable);
        void Deinit();
    }

    /// <summary>
    /// Link which is attached to returnable Pool to Game Object. 
    /// </summary>
    public interface IStorable {
        void UpdatePoolableGameObjectInterfaces();

        /// <summary>
        /// Return GameObject back to Pool.
        /// </summary>
        void Store();
    }
}
