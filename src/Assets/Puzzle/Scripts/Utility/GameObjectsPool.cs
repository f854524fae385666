using UnityEngine;
using System.Collections.Generic;

namespace Assets.Puzzle.Scripts.Utility {
    /// <summary>
    /// GameObjects pool. New or re-stored GameObjects is just deactivated. When get from Pool GameObject it is activated.
    /// If Pool contains no GameObjects when Get expression instantiates new based on Prefab.
    /// </summary>
    public class GameObjectsPool
    {
        /// <summary>
        /// Reuses clones of one prefab. Objects in use form a doubly linked chain headed by
        /// _inUseRef, and idle objects sit on a stack.
        /// </summary>
        private readonly GameObject _prefab;
        private readonly Transform _parent;
        private int _idCounter;

        private readonly Stack<Storable> _storedInstances;
        private Storable _inUseRef;
        private int _inUseCounter;

        /// <summary>
        /// Count of stored GameObjects in Pool. (GameObjects which current not in use)
        /// </summary>
        public int StoredInstancesCount { get { return _storedInstances.Count; } }
        
        /// <summary>
        /// Count of GameObjects which has been obtained with Get expression and has not been returned back to the Pool.
        /// </summary>
        public int UsedInstancesCount { get { return _inUseCounter; } }

        /// <summary>
        /// GameObjects which currently stored in Pool, but not in use. 
        /// </summary>
        public IEnumerable<GameObject> StoredElements { get { return new StackToGameObjectEnumerable(_storedInstances); } }

        /// <summary>
        /// GameObjects in use, which currently leave outside Pool.
        /// </summary>
        public IEnumerable<GameObject> InUseElements { get { return new StorableChainToGameObjectEnumerable(_inUseRef); } }

        /// <summary>
        /// Create Pool.
        /// </summary>
        /// <param name="prefab"> Prefab which will be cloned in Instantiate when Get expression called if the amount of new instances is not enough. </param>
        /// <param name="parent"> This Object will be root Transform of all instances. </param>
        /// <param name="initialNumber"> Initial number of GameObjects in this Object. </param>
        public GameObjectsPool(GameObject prefab, Transform parent, int initialNumber = 0)
        {
            _storedInstances = new Stack<Storable>();
            _prefab = prefab.gameObject;
            _parent = parent;

            for (int i = 0; i < initialNumber; i++)
            {
                GameObject instance = Object.Instantiate(_prefab);
                instance.transform.SetParent(_parent);
                // The id is put into the clone name in place of "Clone", so each instance gets a
                // distinct name.
                instance.name = instance.name.Replace("Clone", _idCounter.ToString());
                instance.SetActive(false);

                // The hidden Storable links the instance back to this pool and caches its
                // IPoolableGameObject components.
                Storable storable = instance.AddComponent<Storable>();
                storable.hideFlags = HideFlags.HideInInspector;

                storable.Pool = this;
                // Poolable components are cached once here. Any added later are not called until
                // UpdatePoolableGameObjectInterfaces is run again.
                storable.UpdatePoolableGameObjectInterfaces();

                _storedInstances.Push(storable);

                _idCounter++;
            }
        }

        /// <summary>
        /// GameObjects Pool has list of methods that would be called at Get and Store expressions.
        /// Without this methods, Pool just switches activity of the GameObject.
        /// </summary>
        /// <returns> GameObject with GameObjectsPool.Storable interface on it. Activity of this GameObjects is true. </returns>
        public GameObject Get() {
            // Takes an idle instance, or creates one if none are stored. The instance becomes the
            // new head of the in-use chain, and Init runs on its poolable components before it is
            // activated.
            GameObject instance;
            Storable storable;
            if (_storedInstances.Count > 0)
            {
                storable = _storedInstances.Pop();
                instance = storable.gameObject;
            }
            else
            {
                instance = Object.Instantiate(_prefab);
                instance.transform.SetParent(_parent);
                instance.name = instance.name.Replace("Clone", _idCounter.ToString());

                storable = instance.AddComponent<Storable>();
                storable.hideFlags = HideFlags.HideInInspector;
                storable.Pool = this;
                storable.UpdatePoolableGameObjectInterfaces();
                _idCounter++;
            }

            //Определяем на какой объект будет ссылаться _inUseRef (какой будет major в цепочке IInUseGameObject)
            if (_inUseRef == null)
                _inUseRef = storable;
            else
            {
                // The new instance is pushed at the head. Store relies on the head having no
                // Previous and on every other link having one.
                storable.Next = _inUseRef;
                _inUseRef.Previous = storable;
                _inUseRef = storable;
            }


            _inUseCounter++;

            for (int i = 0; i < storable.PoolableGameObjects.Length; i++)
            {
                storable.PoolableGameObjects[i].Init(storable);
            }

            // Activation comes after Init, so components are set up before OnEnable runs.
            instance.SetActive(true);

            return instance;
        }

        /// <summary>
        /// Stores all GameObjects currently leaves outside Pool.
        /// </summary>
        public void StoreAll() {
            // Walks the chain from the head, deactivating and pushing each instance.
            while (_inUseRef != null)
            {
                _inUseRef.gameObject.SetActive(false);

                for (int i = 0; i < _inUseRef.PoolableGameObjects.Length; i++)
                {
                    _inUseRef.PoolableGameObjects[i].Deinit();
                }

                _storedInstances.Push(_inUseRef);

                // Next and Previous are not cleared here. Get overwrites Previous only on the old
                // head and leaves the new head's Previous as it was, so links from this walk can
                // remain on reused instances.
                _inUseRef = _inUseRef.Next;
            }
            _inUseCounter = 0;
        }

        /// <summary>
        /// Destroys all GameObjects in Pool (regardless whether they are in use or not).
        /// </summary>
        public void DestroyAll() {
            // Next is read before Destroy is called. Unity defers the actual destruction until the
            // end of the frame.
            while (_inUseRef != null)
            {
                GameObject go = _inUseRef.gameObject;

                _inUseRef = _inUseRef.Next;

                Object.Destroy(go);
            }

            _inUseCounter = 0;

            foreach (Storable storable in _storedInstances)
            {
                Object.Destroy(storable.gameObject);
            }
            _storedInstances.Clear();
            _inUseRef = null;
        }

        /// <summary>
        /// Called through IStorable.Store. Runs Deinit after deactivation and reparents the
        /// instance under the pool's container.
        /// </summary>
        private void Store(Storable storable){
            storable.gameObject.SetActive(false);

            for (int i = 0; i < storable.PoolableGameObjects.Length; i++)
            {
                storable.PoolableGameObjects[i].Deinit();
            }
            storable.transform.SetParent(_parent);

            //Освобождаем _inUseRef, меняем major в цепочке IInUseGameObject
            if (storable == _inUseRef)
            {
                // When removing the head, Previous on the new head must be cleared, because the
                // else branch below tells a head from the others by that link.
                _inUseRef = _inUseRef.Next;
                if (_inUseRef != null)
                    _inUseRef.Previous = null;
            }
            else
            {
                //Если this между first и last, то отсоединить его от цепочки в IInUseGameObject
                storable.Previous.Next = storable.Next;
                if (storable.Next != null)
                    storable.Next.Previous = storable.Previous;
            }

            // Calling this twice for one instance would push it twice and corrupt the count and
            // the chain.
            _inUseCounter--;
            _storedInstances.Push(storable);
        }

        /// <summary>
        /// Nested so that only this pool can unlink instances. It is the only way callers return
        /// objects, through IStorable.Store.
        /// </summary>
        private class Storable : MonoBehaviour, IStorable {
            [HideInInspector]
            public GameObjectsPool Pool;
            [HideInInspector]
            public Storable Next;
            [HideInInspector]
            public Storable Previous;

            [HideInInspector]
            public IPoolableGameObject[] PoolableGameObjects;

            public void UpdatePoolableGameObjectInterfaces() {
                PoolableGameObjects = 
                    gameObject.GetComponents<IPoolableGameObject>();
            }

            public void Store() {
                Pool.Store(this);
            }
        }

        /// <summary>
        /// Lazy view of the in-use chain, taken from the head at the moment InUseElements is read.
        /// </summary>
        private class StorableChainToGameObjectEnumerable : IEnumerable<GameObject>
        {
            private readonly Storable _storable;

            public StorableChainToGameObjectEnumerable(Storable storable) {
                _storable = storable;
            }

            public IEnumerator<GameObject> GetEnumerator() {
                return new StorableChainToGameObjectEnumerator(_storable);
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class StorableChainToGameObjectEnumerator : IEnumerator<GameObject>
        {
            private Storable _storable;
            private Storable _current;

            public StorableChainToGameObjectEnumerator(Storable storable) {
                _storable = storable;
            }

            public bool MoveNext() {
                // A null _current means before the start, so the first MoveNext yields the head.
                // Reset returns to that state.
                _current = _current == null ? _storable : _current.Next;
                return _current != null;
            }

            public void Reset() {
                _current = null;
            }

            public GameObject Current {
                get {
                    try {
                        return _current.gameObject;
                    }
                    catch (System.NullReferenceException e) {
                        Debug.LogError(e);
                        throw;
                    }
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }
            
            public void Dispose()
            {
                _current = null;
                _storable = null;
            }
        }

        /// <summary>
        /// Wraps the Stack enumerator. Changing the stack while iterating makes MoveNext throw, as
        /// Stack does.
        /// </summary>
        private class StackToGameObjectEnumerable : IEnumerable<GameObject>
        {
            private readonly Stack<Storable> _storables;

            public StackToGameObjectEnumerable(Stack<Storable> storable) {
                _storables = storable;
            }

            public IEnumerator<GameObject> GetEnumerator() {
                return new StackToGameObjectEnumerator(_storables.GetEnumerator());
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        private class StackToGameObjectEnumerator : IEnumerator<GameObject>
        {
            private readonly System.Collections.Generic.IEnumerator<Storable> 
                _storablesEnumerator;

            public StackToGameObjectEnumerator(
                System.Collections.Generic.IEnumerator<Storable> storablesEnumerator) {
                _storablesEnumerator = storablesEnumerator;
            }

            public bool MoveNext() {
                return _storablesEnumerator.MoveNext();
            }

            public void Reset() {
                _storablesEnumerator.Reset();
            }

            /// <summary>
            /// A null entry is reported as a NullReferenceException rather than returned.
            /// </summary>
            public GameObject Current {
                get {
                    if (_storablesEnumerator.Current != null)
                        return _storablesEnumerator.Current.gameObject;
                    throw new System.NullReferenceException();
                }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public void Dispose() {
                _storablesEnumerator.Dispose();
            }
        }
    }
}
