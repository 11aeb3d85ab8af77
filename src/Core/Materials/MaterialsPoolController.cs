/*
 * Creates and caches pools keyed by wrapper type and hands out a wrapper from them.
 * MaterialsPoolController asks PoolStorage for the cached sequence of T, falls back to
 * InstantiatePool when none exists, and returns the first pair's value. PoolStorage keeps every
 * pool in one concurrent dictionary as a non-generic IEnumerable and casts it back to the
 * keyed-pair sequence when read. Pool<T> holds wrappers in a string-keyed dictionary and creates
 * one with new T() the first time a key is requested.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Core.Materials
{
    public class MaterialsPoolController
    {
        PoolStorage poolConainer;

        public MaterialsPoolController(BaseMaterialWrapper[] supportedTMaterials)
        {
            poolConainer = new PoolStorage();
        }

        public T GetMaterial<T>()where T:BaseMaterialWrapper
        {
            // GetFromCache returns null when no entry exists, so ?? falls through to
            // InstantiatePool, which for RegularMaterialWrapper stores a pool with one wrapper
            // keyed "RegularMaterialWrapper".
            var poolTypes = poolConainer.GetFromCache<T>() ?? poolConainer.InstantiatePool<T>();

            // First() throws InvalidOperationException on an empty sequence, which can happen if
            // SetCache stored one.
            var value = poolTypes.First().Value;

            return value;
        }
    }



    public class PoolStorage
    {
        /// <summary>
        /// Values are stored untyped so pools of different T share one map; reads rely on each
        /// entry having been stored under typeof(T).
        /// </summary>
        readonly IDictionary<Type, IEnumerable> storage;

        public PoolStorage()
        {
            storage = new ConcurrentDictionary<Type, IEnumerable>();
        }

        public IEnumerable<KeyValuePair<string,T>> GetFromCache<T>() where T : BaseMaterialWrapper
        {
            var type = typeof(T);
            IEnumerable cached;
            // An entry of another shape makes the explicit cast throw InvalidCastException rather
            // than return null.
            return storage.TryGetValue(type, out cached) ? (IEnumerable<KeyValuePair<string,T>>)cached : null;
        }

        public void SetCache<T>(IEnumerable<KeyValuePair<string,T>> cache) where T : BaseMaterialWrapper
        {
            var type = typeof(T);
            // Indexer assignment replaces any existing pool for T instead of throwing on a
            // duplicate key.
            storage[type] = cache;
        }


        /// <summary>
        /// A pool is created only for RegularMaterialWrapper, holding one wrapper to start with.
        /// For any other T, storage[t] throws KeyNotFoundException unless a pool was stored earlier.
        /// </summary>
        public IEnumerable<KeyValuePair<string,T>> InstantiatePool<T>() where T:BaseMaterialWrapper
        {
            var t = typeof(T);
            if (t==typeof(RegularMaterialWrapper))
            {
                var pool = new Pool<RegularMaterialWrapper>();
                pool.Instantiate(t.Name);
                // T equals RegularMaterialWrapper in this branch, so the cast below back to T's
                // pair sequence succeeds.
                storage[t] = pool;
            }


            var res = storage[t];
            return (IEnumerable<KeyValuePair<string,T>>)res;

        }
    }

    public class Pool<T>:IEnumerable<KeyValuePair<string,T>> where T:BaseMaterialWrapper, new()
    {

        Dictionary<string, T> items;

        public Pool()
        {
            items = new Dictionary<string, T>();
        }

        /// <summary>
        /// LINQ's First() in GetMaterial goes through this interface implementation and gets typed
        /// pairs.
        /// </summary>
        IEnumerator<KeyValuePair<string, T>> IEnumerable<KeyValuePair<string, T>>.GetEnumerator()
        {
            return items.GetEnumerator();
        }

     

        /// <summary>
        /// A foreach over a Pool&lt;T&gt; variable binds to this public method, so its elements
        /// come out as object.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public T getItem(string key)
        {
            T streamComponent;
             // A missing key leaves the result as default(T), which is null for these reference
             // types.
             items.TryGetValue(key, out streamComponent);
            return streamComponent;
        }

        /// <summary>
        /// Repeated calls with the same key return the same instance; new T() runs only on the
        /// first call.
        /// </summary>
        public T Instantiate(string key)
        {
            if (!items.ContainsKey(key))
            {
                var val = new T();
                items.Add(key,val);
                
            }
            
            return getItem(key);
        }
    }


}
