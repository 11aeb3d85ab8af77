using UnityEngine;

namespace CoreOfBastards.shitofshit.UnityUtils
{
    public static class HierarchyProvider
    {
        /// <summary>
        /// The scene object that holds module T, named after it; made when the scene has none.
        /// </summary>
        public static GameObject GetModuleGameObject<T>()
        {
            var name = typeof(T).Name;
            return GameObject.Find(name) ?? new GameObject(name);
        }
    }
}
